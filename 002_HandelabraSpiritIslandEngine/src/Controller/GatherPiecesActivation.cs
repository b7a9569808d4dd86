/*
 * Lets a spirit gather a bounded set of candidate pieces into one land. The constructor records
 * the land, the candidates and optional minimum and maximum, and caps the maximum at the number of
 * candidates. The view, or AutoResolve, then passes the chosen pieces to GiveInfo, which trims an
 * over-long selection to the maximum. DoActivation deactivates the activation, moves the selected
 * pieces into the land on behalf of the source, and records how many were selected. SelectedPieces
 * stays null until GiveInfo runs, and GetWarningOutput reports that.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace Handelabra.SpiritIsland.Engine.Controller
{
	public class GatherPiecesActivation : Activation
	{
		public GatherPiecesActivation(
			GameController gameController,
			BaseController source,
			IEnumerable<SpiritController> decisionMakers,
			LandController landToGatherInto,
			IEnumerable<PieceController> piecesThatCanBeGathered,
			int? minNumberToGather,
			int? maxNumberToGather)
			: base(gameController, source, decisionMakers)
		{
			this.LandToGatherInto = landToGatherInto;
			this.PieceChoices = piecesThatCanBeGathered;
			this.MinNumberOfPiecesToGather = minNumberToGather;
			this.MaxNumberOfPiecesToGather = maxNumberToGather;
			this.NumberOfPiecesGathered = 0;

			// Comparing an int with a null maximum is false, so "no maximum" stays null; with 2
			// candidates and a maximum of 3, the maximum drops to 2.
			if (this.PieceChoices.Count() < this.MaxNumberOfPiecesToGather)
			{
				this.MaxNumberOfPiecesToGather = this.PieceChoices.Count();
			}
		}

		public LandController LandToGatherInto { get; private set; }
		public IEnumerable<PieceController> PieceChoices { get; private set; }
		public IEnumerable<PieceController> SelectedPieces { get; private set; }
		public int? MinNumberOfPiecesToGather { get; private set; }
		public int? MaxNumberOfPiecesToGather { get; private set; }
		public int NumberOfPiecesGathered { get; private set; }

		/// <summary>
		/// A null minimum or maximum formats as an empty field.
		/// </summary>
		public override string ActivationString { get { return string.Format("GatherPieces-{0}-{1}-{2}-{3}-", LandToGatherInto.Identifier, MinNumberOfPiecesToGather, MaxNumberOfPiecesToGather, PieceChoices.Select(p => p.Identifier).ToCommaList()); } }

		public override bool CanAutoResolve { get { return true; } }

		public override bool DoesAffectIsland { get { return true; } }

		protected override string GetWarningOutput()
		{
			if (LandToGatherInto == null)
				return "LandToGatherInto is null";
			if (SelectedPieces == null)
				return "SelectedPieces is null";
			return null;
		}

		public void GiveInfo(IEnumerable<PieceController> piecesToGather)
		{
			this.HasViewGivenInfo = true;
			this.SelectedPieces = piecesToGather;
			// Too many pieces are cut down to the first ones up to the maximum (max 2, given 3,
			// keeps the first 2); too few only logs a warning and keeps the selection as given.
			if (this.MaxNumberOfPiecesToGather.HasValueLessThan(piecesToGather.Count()))
			{
				Log.Warning(string.Format("View called {0}.{1} with more pieces to gather ({2}) than allowed by the {3} ({4}). Only taking the first {5}.", "GatherPiecesActivation", "GiveInfo", piecesToGather.Count(), "MaxNumberOfPiecesToGather", this.MaxNumberOfPiecesToGather, this.MaxNumberOfPiecesToGather.Value));

				this.SelectedPieces = piecesToGather.Take(MaxNumberOfPiecesToGather.Value);
			}
			else if (MinNumberOfPiecesToGather.HasValueGreaterThan(piecesToGather.Count()))
			{
				Log.Warning(string.Format("View called {0}.{1} with fewer pieces to gather ({2}) than required by the {3} ({4}).", "GatherPiecesActivation", "GiveInfo", piecesToGather.Count(), "MinNumberOfPiecesToGather", this.MinNumberOfPiecesToGather));
			}
		}

		public override IEnumerator DoActivation()
		{
			// The activation is deactivated before the move runs, not after it.
			DeactivateSelf();
			MovePiecesAction moveAction = GameController.MovePieces(SourceController, SelectedPieces, LandToGatherInto);
			IEnumerator coroutine = GameController.DoAction(moveAction);
			GameController.ExhaustCoroutine(coroutine);
			yield return GameController.StartCoroutine(coroutine);
			// This counts the selection, not what the move action reports.
			NumberOfPiecesGathered = SelectedPieces.Count();
		}

		public override string ToString()
		{
			return "[" + GetType().Name + ": "
			+ "LandToGatherInto=" + LandToGatherInto.Identifier + "]";
		}
		public override string ToFriendlyString()
		{
			return "Gather pieces into " + LandToGatherInto.Title + ": " + "["
			+ PieceChoices.Select(p => p.IdentifierAndLand).ToCommaList()
			+ "]";
		}

		public override bool ShouldAutoResolve()
		{
			// With a null minimum the comparison is false; with 2 candidates and a minimum of 2,
			// every candidate must be taken, so AutoResolve passes them all to GiveInfo.
			return PieceChoices.Count() <= MinNumberOfPiecesToGather;
		}

		public override void AutoResolve()
		{
			GiveInfo(PieceChoices);
		}

	}
}
