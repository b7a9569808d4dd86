/*
 * Uses the card-movement animation of MoveCardsActionView unchanged for advancing invader cards.
 */
namespace Handelabra.SpiritIsland.View
{
    public class AdvanceInvaderCardsActionView : MoveCardsActionView
    {
    }
}
