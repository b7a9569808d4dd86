/*
 * Makes a terror level card the game's current one, then moves that card out of the game through a
 * nested move-card action.
 */
using System.Collections;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
	public class SetTerrorLevelCardAction : GameAction
	{
		public TerrorLevelCardController TerrorLevelCardBeingSet { get; private set; }

		public SetTerrorLevelCardAction(GameController gameController, BaseController source, TerrorLevelCardController terrorLevelCard) : base(gameController, source)
		{
			TerrorLevelCardBeingSet = terrorLevelCard;
		}

		public override IEnumerator DoActionCoroutine()
		{
			// The game's terror level is set before the card moves, so the move runs with the new
			// level already in place.
			Game.SetTerrorLevelCard(TerrorLevelCardBeingSet.TerrorLevelCard);

			var moveCardAction = GameController.MoveCard(this, TerrorLevelCardBeingSet, GameController.OutOfGame, MoveCardReason.SettingTerrorLevel);
			var moveCardCoroutine = GameController.DoAction(moveCardAction);
			GameController.ExhaustCoroutine(moveCardCoroutine);
			yield return GameController.StartCoroutine(moveCardCoroutine);
		}

		public override string ToFriendlyString(bool pastTense = true)
		{
			return $"Terror level is now {TerrorLevelCardBeingSet.Title}!";
		}
	}
}
