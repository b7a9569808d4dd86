/*
 * Destroys Explorers and Towns in lands that also hold Towns or Cities, with each terror level
 * passing ratios to DestroyPieces. DestroyPieces first picks Explorers from lands that have
 * Explorers plus a Town or City. It then optionally picks Towns from lands that have a City. All
 * picks go into one list, which is destroyed by a single DestroyPieces action. Level 1 takes one
 * Explorer per Town; level 2 takes one per Town plus two per City; level 3 takes every Explorer
 * plus one Town per City.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.FearCards
{
    public class ScapegoatsFearCardController : FearCardController
    {
        public ScapegoatsFearCardController(GameController gameController, FearCard fearCard)
            : base(gameController, fearCard)
        {

        }

        public override IEnumerator TerrorLevel1Effect(BaseController source)
        {
            IEnumerator enumerator = DestroyPieces(source, 1, null, null);
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }

        public override IEnumerator TerrorLevel2Effect(BaseController source)
        {
            IEnumerator enumerator = DestroyPieces(source, 1, 2, null);
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }

        public override IEnumerator TerrorLevel3Effect(BaseController source)
        {
            IEnumerator enumerator = DestroyPieces(source, null, null, 1);
            GameController.ExhaustCoroutine(enumerator);
            yield return GameController.StartCoroutine(enumerator);
            yield break;
        }

        /// <summary>
        /// A null ratio turns off that part of the rule. When both Explorer ratios are null, every
        /// Explorer in the candidate lands is destroyed.
        /// </summary>
        private IEnumerator DestroyPieces(BaseController source, int? explorerPerTown, int? explorerPerCity, int? townPerCity)
        {
            // Lands must hold an Explorer and at least one Town or City. This list feeds only the
            // Explorer step.
            List<LandController> lands = FindLandControllers((LandController l) => l.HasExplorers && (l.HasTowns || l.HasCities)).ToList();
            List<IslandPieceController> piecesToDestroy = new List<IslandPieceController>();
            if (!explorerPerTown.HasValue && !explorerPerCity.HasValue)
            {
                piecesToDestroy.AddRange(lands.SelectMany((LandController l) => l.Explorers));
            }
            else
            {
                // At most one ratio is null here. If only the City ratio is set, lands without a
                // City are dropped; if only the Town ratio is set, lands without a Town are
                // dropped. When both are set, no land is removed.
                if (!explorerPerTown.HasValue)
                {
                    lands.RemoveAll((LandController l) => !l.HasCities);
                }
                if (!explorerPerCity.HasValue)
                {
                    lands.RemoveAll((LandController l) => !l.HasTowns);
                }
                foreach (LandController land in lands)
                {
                    int numberOfExplorers = 0;
                    if (explorerPerTown.HasValue)
                    {
                        // Math.Min caps the count at the Explorers present: 2 Towns and 1 Explorer
                        // give 1.
                        numberOfExplorers = Math.Min(land.NumberOfTowns * (int)explorerPerTown, land.NumberOfExplorers);
                    }
                    if (explorerPerCity.HasValue)
                    {
                        // The City share is added to the Town share and capped again. Example at
                        // level 2 with 1 Town, 1 City and 5 Explorers: min(1 * 1, 5) = 1, then
                        // min(1 + 1 * 2, 5) = 3 Explorers are taken.
                        numberOfExplorers = Math.Min(numberOfExplorers + land.NumberOfCities * (int)explorerPerCity, land.NumberOfExplorers);
                    }
                    // Take selects the first Explorers in the land's order; no player chooses
                    // which ones go.
                    IEnumerable<IslandPieceController> explorers = land.Explorers.Take(numberOfExplorers);
                    piecesToDestroy.AddRange(explorers);
                }
            }
            // The Town step searches the lands again on its own, so it covers lands with Towns and
            // Cities even when they have no Explorers.
            if (townPerCity.HasValue)
            {
                List<LandController> landsWithTownsAndCities = FindLandControllers((LandController l) => l.HasTowns && l.HasCities).ToList();
                foreach (LandController land in landsWithTownsAndCities)
                {
                    // Example: with 2 Cities, 3 Towns and a ratio of 1, min(2 * 1, 3) = 2 Towns
                    // are taken.
                    int numberOfTowns = Math.Min(land.NumberOfCities * (int)townPerCity, land.NumberOfTowns);
                    IEnumerable<IslandPieceController> towns = land.Towns.Take(numberOfTowns);
                    piecesToDestroy.AddRange(towns);
                }
            }
            // An empty list skips the action entirely, so no destroy is performed when nothing
            // qualifies.
            if (piecesToDestroy.Any())
            {
                DestroyPiecesAction action = GameController.DestroyPieces(source, piecesToDestroy);
                IEnumerator enumerator = GameController.DoAction(action, true, true, false);
                GameController.ExhaustCoroutine(enumerator);
                yield return GameController.StartCoroutine(enumerator);
            }
            yield break;
        }
    }
}
