/*
 * Offers the owner two options on the targeted land: gain a Major Power when Dahan are present, or
 * generate 2 fear when invaders are present. Each response tests its land condition again before
 * acting. The Major Power path reveals cards from the Major deck and collects the outcome in a
 * list. If the card forgotten during that gain is this power's own card, the owner gains energy
 * equal to the Dahan count. When that energy covers the gained card's cost, the owner gets an
 * exclusive choice between playing the card at once and continuing.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.BringerOfDreamsAndNightmares
{
	public class CallOnMidnightsDreamsPowerController : PowerController
	{

		public CallOnMidnightsDreamsPowerController(GameController gameController, BaseController powerOwner, Power power) : base(gameController, powerOwner, power)
		{
		}

		public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
		{
			LandController targetLand = target as LandController;

            List<Effect> effects = new List<Effect>
            {
                new Effect(
                    this.GameController,
                    "Gain a Major Power", 
                    () => MajorPowerResponse(source, targetLand),
                    () => targetLand.HasDahan
                ),
                new Effect(
                    this.GameController,
                    "2 {Fear}", 
                    () => GainFearResponse(source, targetLand),
                    () => targetLand.HasInvaders()
                ),
            };

            IEnumerator usePowerRoutine = GameController.ActivateSelectEffect(
                source,
				OwnerSpiritController,
				effects);
            GameController.ExhaustCoroutine(usePowerRoutine);
            yield return GameController.StartCoroutine(usePowerRoutine);
        }

        private IEnumerator GainFearResponse(BaseController source, LandController targetLand)
        {
            // The response tests for invaders itself, separately from the option's condition
            // lambda.
            if (targetLand.HasInvaders())
            {
                IEnumerator fearRoutine = GameController.GenerateFear(source, 2, targetLand);
                GameController.ExhaustCoroutine(fearRoutine);
                yield return GameController.StartCoroutine(fearRoutine);
            }
        }

        private IEnumerator MajorPowerResponse(BaseController source, LandController targetLand)
        {
            if (targetLand.HasDahan)
            {
                // RevealPowerCardsAndSelectOneToGain fills storedResults; FirstOrDefault below
                // turns an empty list into null.
                List<GainPowerCardAction> storedResults = new List<GainPowerCardAction>();

                IEnumerator revealPowersRoutine = GameController.RevealPowerCardsAndSelectOneToGain(
                    source,
                    GameController.MajorPowerDeck,
                    OwnerSpiritController,
                    null,
                    true,
                    true,
                    false,
                    storedResults);
                GameController.ExhaustCoroutine(revealPowersRoutine);
                yield return GameController.StartCoroutine(revealPowersRoutine);
                GainPowerCardAction maybeResult = storedResults.FirstOrDefault();
                // The bonus applies only when the forgotten card is the one running this power; a
                // gain with no forgotten card, or with a different card forgotten, ends the
                // response here.
                if (maybeResult != null &&
                    maybeResult.PowerCardForgotten != null &&
                    maybeResult.PowerCardForgotten.PowerController == this)
                {
                    PowerCardController gainedPowerCard = maybeResult.PowerCardBeingGained;
                    // Energy equals the Dahan in the land at this moment, so 2 Dahan give 2
                    // energy; GainEnergy builds the action and DoAction runs it.
                    GainEnergyAction gainEnergy = GameController.GainEnergy(
                        source, 
                        OwnerSpiritController,
                        targetLand.NumberOfDahan);
                    revealPowersRoutine = GameController.DoAction(gainEnergy);
                    GameController.ExhaustCoroutine(revealPowersRoutine);
                    yield return GameController.StartCoroutine(revealPowersRoutine);
                    // Example: with 4 energy after the gain, a card costing 3 passes this check
                    // and may be played; a card costing 5 gets no offer.
                    if (OwnerSpiritController.Energy >= gainedPowerCard.EnergyCost)
                    {
                        List<Activation> powerPlay = new List<Activation>();
                        PlayPowerCardActivation playActivation = GameController.CreatePlayPowerCardActivation(
                            this, OwnerSpiritController, gainedPowerCard);
                        powerPlay.Add(playActivation);
                        // The continue activation sits beside the play activation in one exclusive
                        // set, so the owner can decline playing the card.
                        powerPlay.Add(GameController.CreateContinueActivation(this, ContinueReason.FinishedPlayingPowerCards));
                        revealPowersRoutine = GameController.ActivateExclusive(this, powerPlay);
                        GameController.ExhaustCoroutine(revealPowersRoutine);
                        yield return GameController.StartCoroutine(revealPowersRoutine);
                    }
                }
            }
        }
	}
}
