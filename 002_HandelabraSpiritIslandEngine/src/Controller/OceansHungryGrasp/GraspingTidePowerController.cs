using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller.OceansHungryGrasp
{
    /// <summary>
    /// Generates 2 fear in the target land, then defends it by 4. The fear is always resolved
    /// before the defend action.
    /// </summary>
    public class GraspingTidePowerController : PowerController 
	{
        public GraspingTidePowerController(GameController gameController, BaseController powerOwner, Model.Power power)
            : base(gameController, powerOwner, power) { }

        public override System.Collections.IEnumerator UsePower(BaseController source, PowerTargetController target, Dictionary<ElementType, int> elementsInUse)
        {
            var targetLand = target as LandController;

            var coroutine = GameController.GenerateFear(source, 2, targetLand);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            var defend = GameController.DefendLand(source, targetLand, 4);
            coroutine = GameController.DoAction(defend);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
        }
    }
}
