/*
 * Offers the owning spirit a choice between two Effects on the target land and runs the chosen one
 * through ActivateSelectEffect. Each Effect pairs a label with a lambda that creates the coroutine
 * performing it and a condition lambda. The conditions are whether the land has Invaders for the 2
 * damage and whether it has Blight for the Blight removal. RemoveBlightResponse wraps the removal
 * as an action and runs it through DoAction.
 */
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.PowerCards
{
    public class VoraciousGrowthPowerController : PowerController
    {
        public VoraciousGrowthPowerController(GameController gameController, BaseController powerOwner, Power power)
            : base(gameController, powerOwner, power)
        {

        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;
            var effectList = new List<Effect>();

            // The damage coroutine is not created here; creating it is deferred until this lambda
            // is invoked.
            effectList.Add(new Effect(
                this.GameController, 
                "2 Damage", 
                () => this.GameController.DistributeDamage(source, this.ToEnumerable<DamageSource>(), 2, targetLand), 
                () => targetLand.HasInvaders()));

            effectList.Add(new Effect(
                this.GameController,
                "Remove 1 {Blight}",
                () => this.RemoveBlightResponse(source, targetLand),
                () => targetLand.HasBlight));

            // Both Effects are passed together, and the choice and the running of the chosen
            // lambda happen inside ActivateSelectEffect.
            var selectCoroutine = this.GameController.ActivateSelectEffect(source, this.OwnerSpiritController, effectList);
            this.GameController.ExhaustCoroutine(selectCoroutine);
            yield return this.GameController.StartCoroutine(selectCoroutine);
        }

        private IEnumerator RemoveBlightResponse(BaseController source, LandController land)
        {
            // RemoveBlight returns an action object, and DoAction turns it into the coroutine that
            // is run.
            var getBlight = this.GameController.RemoveBlight(source, land, 1);
            var coroutine = this.GameController.DoAction(getBlight);
            this.GameController.ExhaustCoroutine(coroutine);
            yield return this.GameController.StartCoroutine(coroutine);
        }
    }
}
