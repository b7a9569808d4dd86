/*
 * Turns pieces in the target land into Explorers, lets those Explorers damage the other Invaders
 * when enough elements are in use, then pushes the Explorers out. The replacement steps run in the
 * order City, Town, Dahan, each letting the owning spirit pick one matching piece. Because all
 * three produce Explorers, any Explorers they add count in the damage step and are pushed at the
 * end. Each coroutine is yielded before the next check, so every check reads the land as earlier
 * steps left it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class DissolveTheBondsOfKinshipPowerController : PowerController
    {
        public DissolveTheBondsOfKinshipPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power)
        {
            
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;

            if (targetLand.HasCities)
            {
                // The predicate limits the choice to this land's Cities, the 1 caps it at one
                // piece, and the chosen City becomes 2 Explorers.
                var coroutine = GameController.SelectPiecesAndDoAction(this, (p) => targetLand.Cities.Contains(p), (b, p) => GameController.DoAction(GameController.ReplacePieces(b, p, IslandPieceType.Explorer, 2)), SelectPieceReason.ReplacePiece, null, 1, OwnerSpiritController.ToEnumerable(), false, false, null, "{City}");
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

            if (targetLand.HasTowns)
            {
                // Same single-piece selection for a Town, which becomes 1 Explorer.
                var coroutine = GameController.SelectPiecesAndDoAction(this, (p) => targetLand.Towns.Contains(p), (b, p) => GameController.DoAction(GameController.ReplacePieces(b, p, IslandPieceType.Explorer, 1)), SelectPieceReason.ReplacePiece, null, 1, OwnerSpiritController.ToEnumerable(), false, false, null, "{Town}");
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

            if (targetLand.HasDahan)
            {
                var coroutine = GameController.SelectPiecesAndDoAction(this, (p) => targetLand.Dahan.Contains(p), (b, p) => GameController.DoAction(GameController.ReplacePieces(b, p, IslandPieceType.Explorer, 1)), SelectPieceReason.ReplacePiece, null, 1, OwnerSpiritController.ToEnumerable(), false, false, null, "{Dahan}");
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

            var fire = OwnerSpiritController.GetNumberOfElements(ElementType.Fire, elementsInUse);
            var water = OwnerSpiritController.GetNumberOfElements(ElementType.Water, elementsInUse);
            var animal = OwnerSpiritController.GetNumberOfElements(ElementType.Animal, elementsInUse);

            // All three thresholds must hold at once, for example 2 Fire, 2 Water and 3 Animal; 3
            // Fire with 2 Animal is not enough.
            if (fire >= 2 && water >= 2 && animal >= 3)
            {
                var damage = new Dictionary<DamageTargetController, int>();
                // Explorer damage is the total to spread, while the Town and City total sets how
                // many Explorers are preassigned 1 damage below.
                var explorerDamage = targetLand.Explorers.Sum(i => i.DamageToDeal);
                var townAndCityDamage = targetLand.Towns.Sum(i => i.DamageToDeal) + targetLand.Cities.Sum(i => i.DamageToDeal);
                var explorers = targetLand.Explorers.ToList();

                // Each pass takes the first remaining Explorer, gives it 1 damage and removes it
                // from the list, so no key is added twice; with a Town and City total of 3 and 2
                // Explorers, both get 1 and the loop stops after the second.
                for (var i = 0; i < townAndCityDamage; i++)
                {
                    var item = explorers.First();
                    damage.Add(item, 1);
                    explorers.Remove(item);
                    if (!explorers.Any())
                        break;
                }

                var coroutine = GameController.DistributeDamage(this, targetLand.Invaders, explorerDamage.Value, null, null, targetLand.Towns.Union(targetLand.Cities), false, null, damage);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }

            if (targetLand.NumberOfExplorers > 0)
            {
                var coroutine = GameController.ActivatePushPiecesToDifferentLands(this, targetLand, IslandPieceType.Explorer, false);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);
            }
        }

    }
}
