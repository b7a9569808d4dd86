/*
 * Declares a power-card play view that adds nothing to GameActionView.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class PlayPowerCardActionView : GameActionView
    {
    }
}
