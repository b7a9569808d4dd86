/*
 * Picks simulated player clicks for a game's waiting activations. Next orders the activations and
 * asks Choose about each in turn. Choose switches on the activation's type and builds the info
 * array the view's Intent would carry for it, or returns null to skip it. Weight and Prefer make
 * choices lean toward Invaders. Every random pick draws from the one Random passed in, so the same
 * seed and the same sequence of offers give the same clicks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.Host
{
    /// <summary>
    /// Stands in for a player's clicks: picks, among the choices an activation offers, the info
    /// the view's Intent hands to it. Holds no game rule.
    /// </summary>
    public static class Clicks
    {
        /// <summary>
        /// Returns the Intent info for this activation, or null for no click on it now.
        /// </summary>
        private static object[] Choose(Activation activation, Random random)
        {
            // Each case returns the info shape its activation type expects. A type not listed
            // falls through to an empty array, which still counts as a click.
            switch (activation)
            {
                case StartOfGameActivation _:
                case ScenarioActivation _:
                case ContinueActivation _:
                    return new object[0];
                case PlayPowerCardActivation _:
                    // A power card is clicked only while its activation is enabled; unplaying is
                    // never clicked.
                    return activation.IsEnabled ? new object[0] : null;
                case UnplayPowerCardActivation _:
                    return null;
                case UsePowerActivation upa:
                {
                    var targets = upa.PowerTargetChoices.Where(t => upa.CanPowerTargetBeChosen(t)).ToList();
                    // Only targets the activation accepts are offered, and the second info entry
                    // is left null; with no acceptable target the activation is skipped.
                    return targets.Any() ? new object[] { Prefer(targets, random), null } : null;
                }
                case ChooseElementsActivation cea:
                {
                    var allowed = cea.AllowedElements.ToList();
                    // Without a stated number, one element is chosen. When repeats are barred each
                    // pick leaves the pool, so the loop stops early once the pool is empty, e.g. 3
                    // wanted from 2 allowed gives 2.
                    int count = cea.NumberOfElementsToChoose ?? 1;
                    var chosen = new List<ElementType>();
                    for (int i = 0; i < count && allowed.Any(); i++)
                    {
                        ElementType element = Pick(allowed, random);
                        chosen.Add(element);
                        if (!cea.AllowRepeatElements)
                            allowed.Remove(element);
                    }
                    return new object[] { chosen };
                }
                case DealDamageActivation dda:
                {
                    var split = new Dictionary<DamageTargetController, int>();
                    int remaining = dda.DamageRemaining;
                    // Shuffling first keeps ties random; then heavier targets come first, and
                    // among equals the lowest current health. Each target gets enough damage to
                    // bring its health to zero, at least 1, until the damage runs out: 5 damage on
                    // targets of health 2 and 4 gives 2 and 3.
                    foreach (DamageTargetController target in Shuffle(dda.DamageTargets, random).OrderByDescending(Weight).ThenBy(t => t.GetCurrentHealth(dda.IsDamagePretend)))
                    {
                        int damage = Math.Min(remaining, Math.Max(target.GetCurrentHealth(dda.IsDamagePretend), 1));
                        // Once the remaining damage is 0, later targets get nothing and stay out
                        // of the split.
                        if (damage <= 0)
                            break;
                        split[target] = damage;
                        remaining -= damage;
                    }
                    return new object[] { split };
                }
                case GatherPiecesActivation gpa:
                {
                    int count = Count(gpa.PieceChoices.Count(), gpa.MinNumberOfPiecesToGather, gpa.MaxNumberOfPiecesToGather, random);
                    // A random count between the limits, taking the heaviest pieces first.
                    return Shuffle(gpa.PieceChoices, random).OrderByDescending(Weight).Take(count).ToArray();
                }
                case SelectPiecesActivation spsa:
                {
                    int count = Count(spsa.PieceChoices.Count(), spsa.MinNumberOfPieces, spsa.MaxNumberOfPieces, random);
                    // Unlike gathering, this ignores weight and takes a random count of shuffled
                    // pieces.
                    return Shuffle(spsa.PieceChoices, random).Take(count).ToArray();
                }
                case PushPiecesActivation ppa:
                {
                    var destinations = ppa.PushDestinationChoices.ToList();
                    var push = new Dictionary<PieceController, LocationController>();
                    // With no destination the push map stays empty, so nothing is pushed.
                    if (destinations.Any())
                    {
                        int count = Count(ppa.PieceChoices.Count(), ppa.MinNumberOfPiecesToPush, ppa.MaxNumberOfPiecesToPush, random);
                        foreach (PieceController piece in Shuffle(ppa.PieceChoices, random).OrderByDescending(Weight).Take(count))
                        {
                            // Each piece gets its own random destination, so pushed pieces may
                            // split up.
                            push[piece] = Pick(destinations, random);
                        }
                    }
                    return new object[] { push };
                }
                case MovePresenceActivation mpa:
                {
                    // The choices are refreshed before they are read.
                    mpa.UpdateChoices();
                    if (!mpa.PresenceChoices.Any() || !mpa.DestinationChoices.Any())
                        return null;
                    // Presence from the tracks first, so growth adds rather than moves.
                    var presence = mpa.PresenceChoices.Where(p => !p.IsOnIsland).ToList();
                    return new object[] { Pick(presence.Any() ? presence : mpa.PresenceChoices, random), Pick(mpa.DestinationChoices, random) };
                }
                case SelectCardActivation sca:
                    return Selection(sca.GetChoices(), sca.IsOptional, random);
                case SelectEffectActivation sea:
                    return Selection(sea.GetChoices(), sea.IsOptional, random);
                case SelectGrowthGroupActivation sgg:
                    return Selection(sgg.GetChoices(), sgg.IsOptional, random);
                case SelectLocationActivation sla:
                    return Selection(sla.GetChoices(), sla.IsOptional, random);
                case SelectPieceActivation spa:
                    return Selection(spa.GetChoices(), spa.IsOptional, random);
                case SelectSpiritActivation ssa:
                    return Selection(ssa.GetChoices(), ssa.IsOptional, random);
            }
            return new object[0];
        }

        /// <summary>
        /// Picks which of the waiting activations to click and its info: a required choice first,
        /// then any other but Continue, and Continue last. Null when none has a click.
        /// </summary>
        public static Tuple<Activation, object[]> Next(IEnumerable<Activation> waiting, Random random)
        {
            // Required choices sort before optional ones and Continue, and ties go by
            // InstanceNumber. The first activation whose info is not null wins, so a skipped
            // required choice lets an optional one through.
            var ordered = waiting.OrderBy(a => a is ContinueActivation ? 2 : a.IsOptional ? 1 : 0).ThenBy(a => a.InstanceNumber);
            foreach (Activation activation in ordered)
            {
                object[] info = Choose(activation, random);
                if (info != null)
                    return Tuple.Create(activation, info);
            }
            return null;
        }

        private static object[] Selection<T>(IEnumerable<T> choices, bool isOptional, Random random) where T : class
        {
            var list = choices.ToList();
            // An optional selection is declined with a null choice now and then, and always when
            // there is nothing to pick.
            bool decline = !list.Any() || (isOptional && random.Next(5) == 0);
            return new object[] { decline ? null : Prefer(list, random) };
        }

        /// <summary>
        /// How much a player would rather click this choice: lands and pieces with Invaders first,
        /// Towns and Cities before Explorers, lands with blight last. Everything else weighs the same.
        /// </summary>
        private static int Weight(object choice)
        {
            if (choice is LandController land)
                return land.NumberOfInvaders + land.NumberOfTownsAndCities - (land.HasBlight ? 100 : 0);
            if (choice is PieceController piece)
                return piece.IsInvader ? (piece.IsExplorer ? 1 : 2) : 0;
            return 0;
        }

        private static T Prefer<T>(IEnumerable<T> items, Random random)
        {
            var list = items.ToList();
            // Max needs at least one item; both callers pass a non-empty list.
            int best = list.Max(i => Weight(i));
            return Pick(list.Where(i => Weight(i) == best), random);
        }

        private static int Count(int available, int? min, int? max, Random random)
        {
            // Upper is the available count capped by max. Lower is min (1 when absent, never below
            // 0) capped by upper. The +1 is needed because Random.Next excludes its upper bound: 4
            // available, no min and max 2 gives 1 or 2, and 0 available gives 0.
            int upper = Math.Min(available, max ?? available);
            int lower = Math.Min(upper, Math.Max(min ?? 1, 0));
            return random.Next(lower, upper + 1);
        }

        private static T Pick<T>(IEnumerable<T> items, Random random)
        {
            // An IList is indexed directly; any other sequence is copied into a list first.
            var list = items as IList<T> ?? items.ToList();
            return list[random.Next(list.Count)];
        }

        private static List<T> Shuffle<T>(IEnumerable<T> items, Random random)
        {
            // OrderBy computes each key once, so one random number per item gives a shuffle.
            return items.OrderBy(i => random.Next()).ToList();
        }
    }
}
