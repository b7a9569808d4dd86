/*
 * Applies tiered effects to the target land, with each tier nested inside the one below it. With
 * at least 2 Moon and 1 Fire, it gathers one explorer. With at least 3 Moon and 2 Fire, it also
 * destroys up to two explorers and generates one fear per explorer destroyed. With at least 4
 * Moon, 3 Fire and 2 Air, it then distributes 3 damage in the land and generates fear for the
 * pieces that damage destroys. Below the first threshold, nothing happens.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller.ShadowsFlickerLikeFlame
{
    public class DarknessSwallowsTheUnwaryPowerController : PowerController
    {
        public DarknessSwallowsTheUnwaryPowerController(GameController gameController, BaseController powerOwner, Power power) : base(gameController, powerOwner, power)
        { }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            // Element counts come from the owning spirit, evaluated against the elements in use
            // for this play.
            int moon = OwnerSpiritController.GetNumberOfElements(ElementType.Moon, elementsInUse);
            int fire = OwnerSpiritController.GetNumberOfElements(ElementType.Fire, elementsInUse);
            int air = OwnerSpiritController.GetNumberOfElements(ElementType.Air, elementsInUse);
            LandController targetLand = target as LandController;

            if (moon >= 2 && fire >= 1)
            {
                // Gathers a single explorer into the target land; the two 1 arguments bound how
                // many are gathered.
                IEnumerator gainExplorer = GameController.ActivateGather(source, OwnerSpiritController, target as LandController, (IslandPieceController p) => p.IsExplorer, 1, 1, storedResults: null);
                GameController.ExhaustCoroutine(gainExplorer);
                yield return GameController.StartCoroutine(gainExplorer);

                if (moon >= 3 && fire >= 2)
                {
                    // Cast is lazy, so the check below reads the land's explorers when the
                    // selection runs, after the gather has finished.
                    IEnumerable<PieceController> explorers = targetLand.Explorers.Cast<PieceController>();

                    List<DestroyPiecesAction> storedResults = new List<DestroyPiecesAction>();

                    // Each destroy is wrapped so its action is recorded in storedResults, and the
                    // fear below counts those recorded actions; for example, destroying two
                    // explorers records two actions and gives 2 fear.
                    System.Func<BaseController, PieceController, IEnumerator> destroyAction = (bc, pc) =>
                    {
                        DestroyPiecesAction destroy = GameController.DestroyPiece(bc, pc);
                        storedResults.Add(destroy);
                        return GameController.DoAction(destroy);
                    };

                    IEnumerator destroyExplorer = GameController.SelectPiecesAndDoAction(source,
                        (PieceController p) => explorers.Contains(p),
                        destroyAction,
                        SelectPieceReason.DestroyPiece,
                        numberOfPieces: 2,
                        criteriaDescription: "{Explorer}");
                    GameController.ExhaustCoroutine(destroyExplorer);
                    yield return GameController.StartCoroutine(destroyExplorer);

                    // If no explorer was destroyed, no fear coroutine is started.
                    if (storedResults.Any())
                    {
                        IEnumerator generateFear = GameController.GenerateFear(source, storedResults.Count(), targetLand);
                        GameController.ExhaustCoroutine(generateFear);
                        yield return GameController.StartCoroutine(generateFear);
                    }

                    if (moon >= 4 && fire >= 3 && air >= 2)
                    {
                        List<DealDamageAction> storedDamage = new List<DealDamageAction>();

                        // The 3 damage may be spread over any piece in the land, since the
                        // predicate accepts every piece.
                        IEnumerator distributeDamage = GameController.DistributeDamage(source, this.ToEnumerable(), 3, targetLand, (IslandPieceController p) => true, storedResults: storedDamage);
                        GameController.ExhaustCoroutine(distributeDamage);
                        yield return GameController.StartCoroutine(distributeDamage);

                        // Only the destruction attached to the first recorded damage action is
                        // counted; if nothing was damaged or that action destroyed nothing, no
                        // fear follows.
                        if (storedDamage.Any() && storedDamage.First().DestroyPiecesAction != null)
                        {
                            DestroyPiecesAction dpa = storedDamage.First().DestroyPiecesAction;

                            if (dpa.PiecesBeingDestroyed.Any())
                            {
                                IEnumerator generateFear = GameController.GenerateFear(source, dpa.PiecesBeingDestroyed.Count(), targetLand);
                                GameController.ExhaustCoroutine(generateFear);
                                yield return GameController.StartCoroutine(generateFear);
                            }
                        }
                    }
                }
            }

            yield return null;
        }
    }
}
