/*
 * Runs a spirit's unique action on a set of pieces as a coroutine. The action hands itself and the
 * pieces to the spirit controller, which does the actual work. It takes either many sources or
 * one; the single-source constructor wraps that one into a sequence. The spirit also supplies the
 * text that describes the action.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class SpiritUniqueAction : GameAction
    {
        public SpiritController SpiritWithAction { get; protected set; }
        /// <summary>
        /// Passed unchanged to PerformSpiritUniqueAction; ToString copes with a null set.
        /// </summary>
        public IEnumerable<PieceController> PiecesToAffect { get; protected set; }

        public override bool ShouldUseCoroutines
        {
            get
            {
                return true;
            }
        }

        public SpiritUniqueAction(GameController gameController, IEnumerable<BaseController> sources, SpiritController spiritWithAction, IEnumerable<PieceController> piecesToAffect)
            : base(gameController, sources)
        {
            SpiritWithAction = spiritWithAction;
            PiecesToAffect = piecesToAffect;
        }

        public SpiritUniqueAction(GameController gameController, BaseController source, SpiritController spiritWithAction, IEnumerable<PieceController> piecesToAffect)
            : this(gameController, source.ToEnumerable(), spiritWithAction, piecesToAffect)
        {
        }

        public override IEnumerator DoActionCoroutine()
        {
            // Passes this action along with the pieces, so the spirit controller can refer back to
            // it.
            var coroutine = SpiritWithAction.PerformSpiritUniqueAction(this, PiecesToAffect);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }

        public override string ToString()
        {
            return $"[{GetType().Name}: Source={SourceModel}, {nameof(SpiritWithAction)}={SpiritWithAction}, {nameof(PiecesToAffect)}=[{PiecesToAffect?.Select(p => p.Title).ToCommaList()}]";
        }

        public override string ToFriendlyString(bool past)
        {
            // Reads as the spirit's title followed by the spirit's own description of its unique
            // action.
            return $"{SpiritWithAction.Title} {SpiritWithAction.SpiritUniqueActionDescription}.";
        }
    }
}
