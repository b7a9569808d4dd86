/*
 * A town piece view that adds nothing to the base piece view behavior.
 */
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{

    public class TownView : PieceView
    {
    }
}
