using System;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
	/// <summary>
	/// Lets the player click pieces one point at a time until exactly the activation's damage
	/// amount is assigned, then intends it with the per-target totals.
	/// </summary>
	public class DealDamageActivationView : ActivationView
	{
		[NonSerialized]
		private Dictionary<DamageTargetController, int> _selectedTargets = new();

		public override void Activate(Activation activation, bool allowProceed)
		{
			// Assignments from a previous damage activation must not carry over into this one's
			// total.
			_selectedTargets.Clear();
			base.Activate(activation, allowProceed);

			var damage = activation as DealDamageActivation;
			Debug.Log($"DealDamageActivationView: {damage.DamageAmount} damage to {damage.DamageTargets.Count()} targets");
			LandController landController = null;

			var restrictedChoiceList = GetRestrictedChoiceList(activation);

			// Highlight eligible targets. Hook up callback to assign damage making
			// moving to the next activation.
			foreach (DamageTargetController item in damage.DamageTargets)
			{
				if (restrictedChoiceList == null || restrictedChoiceList.Contains(item.Identifier))
				{
					if (item is PieceController piece)
					{
						// The last eligible piece's land is the one zoomed to; if no eligible
						// piece is found the camera stays put.
						landController = piece.OwnerLandController;

						// piece may have been destroyed already by this damage.
						var pieceView = IslandView.FindPieceView(piece);
						if (pieceView != null)
						{
							pieceView.ActivateForDealDamage(damage, () =>
							{
								Debug.Log("Assigning damage to " + piece.Identifier);
								// Assign damage here.
								ClickedPiece(pieceView);
								IntendIfReady(damage, allowProceed);
							});
						}
					}
				}
			}

			if (landController != null)
			{
				StartCoroutine(IslandView.ZoomToLand(landController));
			}
		}

		public override bool Deactivate(Activation activation)
		{
			bool res = base.Deactivate(activation);

			var damage = activation as DealDamageActivation;

			// Deactivate pieces.
			foreach (var item in damage.DamageTargets)
			{
				if (item is PieceController piece)
				{
					var pieceView = IslandView.FindPieceView(piece);
					if (pieceView != null)
					{
						pieceView.DeactivateForDealDamage(damage);
					}
				}
			}

			// During the power card state the camera is left where it is rather than reset.
			if (!activation.GameController.StateController.IsPowerState)
			{
				StartCoroutine(IslandView.ResetCamera(false));
			}
			return res;
		}

		void ClickedPiece(PieceView pieceView)
		{
			var target = (pieceView.Piece as DamageTargetController);
			if (_selectedTargets.ContainsKey(target))
			{
				Debug.Log($"Target health: {target.CurrentHealth} max health: {target.MaxHealth}");
				// Caps assigned damage at the target's current health; extra clicks on a fully
				// assigned piece are ignored.
				if (target.CurrentHealth > _selectedTargets[target])
				{
					_selectedTargets[target] += 1;
					pieceView.AddDamageSelectionIndicator();
				}
				else
				{
					Debug.Log("Not adding more damage to target");
					// Can't select a target with more damage than its health.
				}
			}
			else
			{
				// no need to worry about health. The engine already
				// controls the number of targets.
				_selectedTargets[target] = 1;
				pieceView.AddDamageSelectionIndicator();
			}

			// Move the piece to the front if its health is fully assigned.
			if (target.CurrentHealth == _selectedTargets[target]) {
				// Since pieces are parented to their parent location, we only need to
				// worry about the order in the current location.
				pieceView.transform.SetAsFirstSibling();
			}
		}

		void IntendIfReady(DealDamageActivation damage, bool allowProceed)
		{
			int totalDamageDistributed = _selectedTargets.Values.Sum();
			Debug.Log($"{totalDamageDistributed} damage has been allocated out of {damage.DamageAmount}");
			// Intends only on an exact match; each click adds one, so the sum reaches the amount
			// before it could pass it, e.g. 3 damage intends on the third click.
			if (totalDamageDistributed == damage.DamageAmount)
			{
				IntendActivation(damage, allowProceed, _selectedTargets);
			}
			UpdateHint(damage);
		}

		protected override string GetHintText(Activation activation)
		{
			var dda = activation as DealDamageActivation;
			var sumAssignedDamage = _selectedTargets.Values.Sum();
			var leftoverDamage = dda.DamageAmount - sumAssignedDamage;
			return $"Click a piece to assign damage\n({leftoverDamage} damage remaining).";
		}

		protected override string GetSkipButtonText(Activation activation)
		{
			if (activation.SkipToAutoResolve) 
			{
				return "Choose For Me";
			}
			return base.GetSkipButtonText(activation);
		}
	}
}
