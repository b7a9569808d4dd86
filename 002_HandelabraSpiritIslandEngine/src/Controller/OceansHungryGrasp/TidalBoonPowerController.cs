/*
 * Targets a spirit, which first gains 2 energy. Then a selection is offered among the lands
 * holding that spirit's presence and a town or Dahan, and in each chosen land a town and then
 * Dahan are pushed. During the Dahan push only, a temporary trigger watches for Dahan being moved
 * into an ocean land where the owner has presence. It offers to move each such Dahan to a coastal
 * land instead. Saved Dahan are taken out of the move, and a move left with no pieces is
 * cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller.OceansHungryGrasp
{
    public class TidalBoonPowerController : PowerController 
	{
        public TidalBoonPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power) { }


        public override System.Collections.IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetSpirit = target as SpiritController;

            // GainEnergy only builds the action. The energy is granted when DoAction's coroutine
            // runs.
            var gain = GameController.GainEnergy(source, targetSpirit, 2);
            var coroutine = GameController.DoAction(gain);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // With range 0, only lands holding the target spirit's presence are returned, and the
            // filter keeps those with a town or Dahan. ToList fixes the set before the selection
            // filter reads it.
            var spiritLands = 
                GameController
                .GetLandsWithinRangeOfSpiritsPresence
                (this, 
                    targetSpirit, 
                    0, 
                    (l) => (l.HasTowns || l.HasDahan)
                ).ToList<LocationController>();

            // With no such land, the selection is skipped.
            if (spiritLands.Any()) 
            {
                // No count is passed, so how many lands are picked follows
                // SelectLocationsAndDoAction's defaults. Each chosen location is converted with
                // ToLand before pushing.
                coroutine = GameController.SelectLocationsAndDoAction
                    (
                        source, 
                        (l) => spiritLands.Contains(l),
                        (bc, l) => PushLandsAndDahan(bc,targetSpirit, l.ToLand()),
                        SelectLocationReason.Push,
                        criteriaDescription: "lands"
                    );
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

        }

        /// <summary>
        /// Pushes in one land on behalf of the target spirit, always towns first and then Dahan.
        /// The redirect trigger exists only around the Dahan push, so the town push is never
        /// intercepted.
        /// </summary>
        private System.Collections.IEnumerator PushLandsAndDahan(BaseController source, SpiritController targetSpirit, LandController l)
        {
            // null and 1 are passed for the town push, where the Dahan push below passes null and
            // 2.
            var activatePush = GameController.ActivatePush(source, targetSpirit, l, (p) => p.IsTown, null, 1);
            GameController.ExhaustCoroutine(activatePush);
            yield return GameController.StartCoroutine(activatePush);

            // The condition checks presence of OwnerSpiritController, not of the target spirit. It
            // fires Before the move, so the response can still shrink or cancel the move.
            var tempTrigger = AddTrigger((MovePiecesAction mp) => mp.PieceMovements.Any(p => p.Item1.IsDahan && p.Item3.IsLand && p.Item3.ToLand().IsOcean && p.Item3.ToLand().PresenceOfSpirit(OwnerSpiritController, false, true) > 0), 
                (MovePiecesAction a) => MaybeMoveInsteadResponse(source, a), 
                TriggerTiming.Before, 
                TriggerPriority.Standard);

            activatePush = GameController.ActivatePush(source, targetSpirit, l, (p) => p.IsDahan, null, 2);
            GameController.ExhaustCoroutine(activatePush);
            yield return GameController.StartCoroutine(activatePush);

            // Removing the trigger here keeps moves made after this push from being intercepted.
            RemoveTrigger(tempTrigger);
        }

        /// <summary>
        /// Runs before the move resolves and asks, once per drowning Dahan, whether to send it to a
        /// coastal land instead.
        /// </summary>
        private System.Collections.IEnumerator MaybeMoveInsteadResponse(BaseController source, MovePiecesAction mp)
        {
            // This is the same test as the trigger condition. It is a deferred query, so each
            // Count() and ElementAt(i) in the loop below re-runs it over mp.PieceMovements.
            var dahanDrowning = mp.PieceMovements.Where(pm => pm.Item1.IsDahan && pm.Item3.IsLand && pm.Item3.ToLand().IsOcean && pm.Item3.ToLand().PresenceOfSpirit(OwnerSpiritController, false, true) > 0).Select(pm => pm.Item1);

            List<PieceController> savedDahan = new List<PieceController>();

            // Find Coastal Lands
            List<LocationController> coastalLands = FindLandControllers((l) => l.IsCoastal(this)).Cast<LocationController>().ToList();

            for(var i =0; i < dahanDrowning.Count(); i++)
            {
                var dahan = dahanDrowning.ElementAt(i);

                List<SelectLocationActivation> storedResults = new List<SelectLocationActivation>();
                // Each Dahan gets its own selection among the coastal lands, with that Dahan
                // passed as the piece involved and the loop index passed as text. Choosing a land
                // moves the Dahan there at once through MovePiece.
                System.Collections.IEnumerator coroutine = GameController.SelectLocationsAndDoAction(source,
                    (l) => coastalLands.Contains(l),
                    (bc, l) => GameController.DoAction(GameController.MovePiece(bc, dahan, l)),
                    SelectLocationReason.MovePieceToLand,
                    storedResults,
                    1,
                    null,
                    true,
                    false,
                    GenericObjectExtensions.ToEnumerable<PieceController>(dahan),
                    false,
                    false,
                    null,
                    "coastal lands",
                    $"{i}",
                    false,
                    null);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);

                // A Dahan counts as saved only if a location was actually selected. Otherwise it
                // stays in the pending move.
                if (DidSelectLocation(storedResults))
                {
                    savedDahan.Add(dahan);
                }
            }

            if (savedDahan.Any())
            {
                // Saved Dahan have already been moved, so they are taken out of the pending move
                // instead of being moved a second time.
                mp.RemovePiecesFromMove(savedDahan);
            }

            // If every piece in the move was saved, nothing is left to move, and the whole move is
            // cancelled.
            if(!mp.PieceMovements.Any())
            {
                var cancel = GameController.CancelAction(source, mp);
                var coroutine = GameController.DoAction(cancel);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }
    }
}
