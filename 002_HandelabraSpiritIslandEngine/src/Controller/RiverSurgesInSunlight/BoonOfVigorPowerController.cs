using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller.RiverSurgesInSunlight
{

    // +1 (c) for yourself
    // +x (c) for other where x is the number of power cards played by the target spirit this round
    public class BoonOfVigorPowerController : PowerController
    {
        public BoonOfVigorPowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power)
        {
        }

        public override IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            SpiritController spirit = target as SpiritController;
            int energy;
            // if targeting inself
            if (spirit == OwnerSpiritController)
            {
                // Targeting yourself always gives exactly 1 energy, no matter how many cards you
                // played.
                energy = 1;
            }
            else
            {
                // get power cards played by spirit
                energy = GameController.GetPowerCardsPlayedThisTurn(spirit).Count();
            }
            // For another spirit, the energy equals the number of power cards it played this turn.
            // With none played, a gain of 0 is still issued.
            GainEnergyAction gainEnergy = GameController.GainEnergy(source, spirit, energy, false, false);
            IEnumerator switchCoroutine = GameController.DoAction(gainEnergy);
            GameController.ExhaustCoroutine(switchCoroutine);
            yield return GameController.StartCoroutine(switchCoroutine);
        }
    }
}
