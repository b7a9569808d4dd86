/*
 * Adds nothing to GameActionView; the animation for built pieces is in AddIslandPiecesActionView.
 */
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class BuildActionView : GameActionView
    {

    }
}
