/*
 * Changes the maximum health of a set of island pieces and then destroys any piece left at zero
 * health or less. DoAction applies the change to each piece at once. AfterAction runs because
 * ShouldCallAfterAction is true: it collects every piece whose current health is now zero or below
 * and destroys them together in one nested action. That action is kept in the DestroyPiecesAction
 * property so it can be inspected afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class ModifyMaxHealthAction : GameAction
    {
        /// <summary>
        /// Stored as the given sequence and enumerated again in DoAction, AfterAction and both text
        /// methods, so it must not change between those calls.
        /// </summary>
        public IEnumerable<IslandPieceController> PiecesToModify { get; private set; }
        public int HealthModifier { get; private set; }
        /// <summary>
        /// Stays null unless AfterAction finds at least one piece to destroy.
        /// </summary>
        public DestroyPiecesAction DestroyPiecesAction { get; private set; }

        public override bool ShouldUseCoroutines
        {
            get
            {
                return false;
            }
        }

        public override bool ShouldCallAfterAction
        {
            get
            {
                return true;
            }
        }

        public ModifyMaxHealthAction(GameController gameController, BaseController source, IEnumerable<IslandPieceController> piecesToModify, int healthModifier)
            : base(gameController, source)
        {
            PiecesToModify = piecesToModify;
            HealthModifier = healthModifier;
        }

        public override void DoAction()
        {
            foreach(var piece in PiecesToModify)
            {
                piece.ModifyMaxHealth(HealthModifier);
            }
        }

        public override IEnumerator AfterAction()
        {
            var piecesToDestroy = new List<IslandPieceController>();
            foreach(var piece in PiecesToModify)
            {
                // Current health decides, not the maximum, and zero counts as destroyed along with
                // negative values.
                if(piece.CurrentHealth <= 0)
                {
                    piecesToDestroy.Add(piece);
                }
            }

            if(piecesToDestroy.Any())
            {
                DestroyPiecesAction = GameController.DestroyPieces(this, piecesToDestroy);
                var coroutine = GameController.DoAction(DestroyPiecesAction, true, true);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

            yield break;
        }

        public override string ToString()
        {
            return $"[{GetType().Name}: {nameof(PiecesToModify)}:=[{PiecesToModify?.Select(d => d.Identifier).ToCommaList()}] {nameof(HealthModifier)}={HealthModifier}]";
        }

        public override string ToFriendlyString(bool past)
        {
            var names = new List<string>();
            if(!PiecesToModify.Any())
            {
                // With an empty set, a warning sentence takes the place of the piece list, and the
                // modifier still follows it.
                names.Add("There are no pieces to modify the health of!");
            }
            foreach(var piece in PiecesToModify)
            {
                names.Add(piece.Identifier);
            }
            return $"Modifying max health of {names.ToCommaList()} by {HealthModifier}";
        }
    }
}
