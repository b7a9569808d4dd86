/*
 * Lets the player choose pieces to gather by clicking them on the island, keeping each
 * activation's picks in _states. Each piece click toggles that piece's selection, then
 * IntendIfReady intends on its own once the count reaches the most that can be chosen. The Finish
 * button intends with whatever is currently selected, but only when there is a range of counts to
 * choose from and "skip" is permitted. Deactivate clears piece highlights and button listeners and
 * then discards the state. The _states lookups therefore require Activate to have run and
 * Deactivate not yet to have run for that activation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
	public class GatherPiecesActivationView : ActivationView
	{
		public ActivationButton FinishedButton;

		private class GatherActivationState
		{
			[NonSerialized]
			public HashSet<PieceController> SelectedPieces = new HashSet<PieceController>();
		}
		[NonSerialized]
		private Dictionary<GatherPiecesActivation, GatherActivationState> _states = new Dictionary<GatherPiecesActivation, GatherActivationState>();

		public override void Activate(Activation activation, bool allowProceed)
		{
			var gather = activation as GatherPiecesActivation;

			// Each activation gets a fresh state, so activating again starts with nothing
			// selected.
			var state = new GatherActivationState();
			_states[gather] = state;

			base.Activate(activation, allowProceed);

			Debug.Log($"Gather min: {gather.MinNumberOfPiecesToGather} max: {gather.MaxNumberOfPiecesToGather}");

			var restrictedChoiceList = GetRestrictedChoiceList(activation);

			// Highlight eligible pieces.
			foreach (var item in gather.PieceChoices)
			{
				// A null list places no restriction. Otherwise only pieces whose Identifier
				// appears in the list are made clickable.
				if (restrictedChoiceList == null || restrictedChoiceList.Contains(item.Identifier))
				{
					var pieceView = IslandView.FindPieceView(item);
					if (pieceView != null)
					{
						Debug.Log("Gather piece: " + item.Identifier, pieceView);
						pieceView.ActivateForGatherPieces(gather, () => {
							ToggleGatheringPiece(pieceView, gather);
							IntendIfReady(gather, allowProceed);
						});
					}
					else
					{
						Debug.LogWarning("Could not find piece view: " + item.Identifier);
						Debug.Break();
					}
				}
			}

			// Enable the skip button if we can skip 0 pieces.
			if (restrictedChoiceList == null || restrictedChoiceList.Contains("skip")) {
				FinishedButton.Label.text = "Finish Gathering";
				UpdateFinishButton(gather);
				FinishedButton.Button.onClick.AddListener(() =>
				{
					FinishedButton.Button.onClick.RemoveAllListeners();
					// The closure reads state at click time, so it sends the current selection.
					// Listeners are removed first, so a second click can't intend again.
					IntendActivation(gather, allowProceed, state.SelectedPieces.ToArray());
				});
			}
		}

		public override bool Deactivate(Activation activation)
		{
			bool res = base.Deactivate(activation);

			var gather = activation as GatherPiecesActivation;
			foreach (var item in gather.PieceChoices)
			{
				var pieceView = IslandView.FindPieceView(item);
				if (pieceView)
				{
					pieceView.DeactivateForGatherPieces(gather);
				}
			}

			// This has to run before _states.Remove, because UpdateFinishButton indexes _states.
			UpdateFinishButton(gather);
			FinishedButton.Button.onClick.RemoveAllListeners();
			_states.Remove(gather);
			return res;
		}

		void UpdateFinishButton(GatherPiecesActivation gather)
		{
			var state = _states[gather];
			var restrictedChoiceList = GetRestrictedChoiceList(gather);
			// A null min counts as 0 and a null max as int.MaxValue. For example, min 0 and max 2
			// shows the button. Min 2 and max 2 hides it, and exactly two picks are then intended
			// automatically by IntendIfReady.
			bool enable = gather.CanBeUsedByView 
				&& gather.MinNumberOfPiecesToGather.GetValueOrDefault(0) < gather.MaxNumberOfPiecesToGather.GetValueOrDefault(int.MaxValue)
				&& (restrictedChoiceList == null || restrictedChoiceList.Contains("skip"));
			FinishedButton.gameObject.SetActive(enable);
			if (enable)
			{
				var canFinish = true;
				// The button is clickable only while the selected count lies within min to max.
				// For example, with min 1 and nothing selected it is disabled.
				if (gather.MinNumberOfPiecesToGather != null && state.SelectedPieces.Count < gather.MinNumberOfPiecesToGather)
				{
					canFinish = false;
				}
				else if (gather.MaxNumberOfPiecesToGather != null && state.SelectedPieces.Count > gather.MaxNumberOfPiecesToGather)
				{
					canFinish = false;
				}
				FinishedButton.Button.interactable = canFinish;
			}
		}

		void ToggleGatheringPiece(PieceView pieceView, GatherPiecesActivation gather)
		{
			var state = _states[gather];
			// Clicking an already selected piece unselects it, so the set never holds duplicates.
			if (state.SelectedPieces.Contains(pieceView.Piece))
			{
				// Unselect
				state.SelectedPieces.Remove(pieceView.Piece);
				pieceView.SetSelected(false, gather.LandToGatherInto);
			}
			else
			{
				// Select
				state.SelectedPieces.Add(pieceView.Piece);
				pieceView.SetSelected(true, gather.LandToGatherInto);
			}
		}

		void IntendIfReady(GatherPiecesActivation gather, bool allowProceed)
		{
			var state = _states[gather];
			// Check if we're ready to continue. We are ready when any of the following is true:
			//	1. We have gathered as many as possible without going over:
			//	   - pieceChoices.Count <= maxNumberOfPiecesToGather
			//	   - state.SelectedPieces.Count == pieceChoices.Count
			//  2. We have chosen a valid number greater than minNumberOfPiecesToGather and
			//     that number is equal to maxNumberOfPiecesToGather.
			bool readyToContinue = false;
			var selectedCount = state.SelectedPieces.Count;
			// Worked example: 3 choices, min 1 and max 2 give maxCanChoose 2, so the second pick
			// intends. With 1 choice and max 2, maxCanChoose is 1 and one pick intends. A null min
			// is always satisfied.
			if (gather.MinNumberOfPiecesToGather == null || selectedCount >= gather.MinNumberOfPiecesToGather)
            {
				int maxCanChoose = gather.PieceChoices.Count();
				if (gather.MaxNumberOfPiecesToGather != null)
                {
					maxCanChoose = Math.Min(gather.MaxNumberOfPiecesToGather.Value, maxCanChoose);
				}
				if (selectedCount == maxCanChoose)
                {
					readyToContinue = true;
				}
			}

			if (readyToContinue)
			{
				IntendActivation(gather, allowProceed, state.SelectedPieces.ToArray());
			}

			// Refreshed after every click, including one that intends, so the button's
			// interactable state follows the count.
			UpdateFinishButton(gather);
		}

		protected override string GetHintText(Activation activation)
		{
			var gather = activation as GatherPiecesActivation;
			var target = GetPieceText(gather.PieceChoices, false, true);
			return "Click " + target + " to gather it.";
		}

		public override void ShowTutorialEffect(Activation activation, bool show)
		{
			base.ShowTutorialEffect(activation, show);
			FinishedButton.ShowTutorialEffects(show);
		}
	}
}
