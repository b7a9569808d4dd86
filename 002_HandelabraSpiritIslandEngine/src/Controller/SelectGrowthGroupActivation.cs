/*
 * Offers a spirit's usable growth groups as a single selection, chosen by that spirit. The base
 * selection coroutine runs first. Once it has finished, an optional caller-supplied response runs
 * with this activation, where SelectedGrowthGroup exposes the base's Selected value.
 */
using System.Collections;
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class SelectGrowthGroupActivation : SelectionActivation<GrowthGroupController>
    {
        public SpiritController SpiritController { get; private set; }

        public IEnumerable<GrowthGroupController> GrowthGroupChoices { get { return this.Choices; } }

        public GrowthGroupController SelectedGrowthGroup { get { return this.Selected; } }

        public override string ActivationString
        {
            get { return "GrowthGroup-" + this.SpiritController.Identifier + "-"; }
        }

        public Func<SelectGrowthGroupActivation, IEnumerator> Response { get; private set; }

        /// <summary>
        /// The choices are read from UsableGrowthGroupControllers once, at construction.
        /// </summary>
        public SelectGrowthGroupActivation(GameController gameController, BaseController source, SpiritController spiritController, Func<SelectGrowthGroupActivation, IEnumerator> response) : base(gameController, source, new SpiritController[] { spiritController }, spiritController.UsableGrowthGroupControllers, false, false, 1, null, 1, false, false)
        {
            this.SpiritController = spiritController;
            this.Response = response;
        }

        public override IEnumerator DoActivation()
        {
            IEnumerator coroutine = base.DoActivation();
            this.GameController.ExhaustCoroutine(coroutine);
            yield return this.GameController.StartCoroutine(coroutine);

            // Runs only after the base selection coroutine has finished, and is skipped when no
            // response was given.
            if (this.Response != null) {
                coroutine = this.Response(this);
                this.GameController.ExhaustCoroutine(coroutine);
                yield return this.GameController.StartCoroutine(coroutine);
            }
        }

        public override string ToFriendlyString()
        {
            // Before a selection it is just "<spirit>'s Growth"; afterward it appends the chosen
            // group's growth option titles.
            string selected = (this.SelectedGrowthGroup == null) ? "" : " [Selected: " + this.SelectedGrowthGroup.GrowthOptionControllers.Select(g => g.Title).ToCommaList() + "]";
            return this.SpiritController.ShortTitle + "'s Growth" + selected;
        }
    }
}
