/*
 * Maps an engine Activation to the ActivationView component on this same GameObject that presents
 * it, and gives that view the GameViewController it needs before returning it. The type tests run
 * in a fixed order and the first match wins, so if one activation class derives from another, the
 * more derived test must come first. When nothing matches, or the matching component is absent, an
 * error is logged, the editor is paused and null is returned to the caller.
 */
using UnityEngine;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.View
{
	public class ActivationViewFactory : MonoBehaviour
	{
		public ActivationView GetViewForActivation(Activation activation, GameViewController viewController)
		{
			ActivationView view = null;

			// switch on the type until we find something
			if (activation is ChooseElementsActivation)
			{
				// GetComponent looks only on this GameObject, so each view type must be attached
				// alongside the factory; a missing one yields null and falls to the error branch
				// below.
				view = GetComponent<ChooseElementsActivationView>();
			}
			else if (activation is ContinueActivation)
			{
				view = GetComponent<ContinueActivationView>();
			}
			else if (activation is DealDamageActivation)
			{
				view = GetComponent<DealDamageActivationView>();
			}
			else if (activation is GatherPiecesActivation)
			{
				view = GetComponent<GatherPiecesActivationView>();
			}
			else if (activation is MovePresenceActivation)
			{
				view = GetComponent<MovePresenceActivationView>();
			}
			else if (activation is PlayPowerCardActivation)
			{
				view = GetComponent<PlayPowerCardActivationView>();
			}
			else if (activation is PushPiecesActivation)
			{
				view = GetComponent<PushPiecesActivationView>();
			}
			else if (activation is ScenarioActivation)
			{
				view = GetComponent<ScenarioActivationView>();
			}
			else if (activation is SelectCardActivation)
			{
				view = GetComponent<SelectCardActivationView>();
			}
			else if (activation is SelectEffectActivation)
			{
				view = GetComponent<SelectEffectActivationView>();
			}
			else if (activation is SelectGrowthGroupActivation)
			{
				view = GetComponent<SelectGrowthGroupActivationView>();
			}
			else if (activation is SelectLocationActivation)
			{
				view = GetComponent<SelectLocationActivationView>();
			}
			else if (activation is SelectPieceActivation)
			{
				view = GetComponent<SelectPieceActivationView>();
			}
			else if (activation is SelectPiecesActivation)
			{
				view = GetComponent<SelectPiecesActivationView>();
			}
			else if (activation is SelectSpiritActivation)
			{
				view = GetComponent<SelectSpiritActivationView>();
			}
			else if (activation is StartOfGameActivation)
			{
				view = GetComponent<StartOfGameActivationView>();
			}
			else if (activation is UnplayPowerCardActivation)
			{
				view = GetComponent<UnplayPowerCardActivationView>();
			}
			else if (activation is UsePowerActivation)
			{
				view = GetComponent<UsePowerActivationView>();
			}

			if (view != null)
			{
				// The view's GameViewController field is non-serialized, so it is null until set
				// here, and the base view reaches hints, intents and other views through it.
				view.GameViewController = viewController;
			}
			else
			{
				Debug.LogErrorFormat("No ActivationView found for {0}", activation);
				// Debug.Break pauses play mode in the editor so the missing mapping shows at once;
				// execution still continues and null is returned.
				Debug.Break();
			}

			return view;
		}

		public bool ShouldCardViewUseActivation(CardView view, Activation activation)
		{
			return false;
		}
	}
}
