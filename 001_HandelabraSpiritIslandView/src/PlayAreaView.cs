/*
 * A LocationView subclass with no members of its own, so it behaves exactly like LocationView.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Handelabra.SpiritIsland.Engine;
using DG.Tweening;

namespace Handelabra.SpiritIsland.View
{
    public class PlayAreaView : LocationView
    {
    }
}
