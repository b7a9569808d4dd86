using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class PushPiecesActivation : Activation
    {
        /// <summary>
        /// The land the pieces will be moved out of.
        /// </summary>
        public LandController LandToPushFrom { get; private set; }

        /// <summary>
        /// The lands that the pieces may be pushed to.
        /// </summary>
        public IEnumerable<LandController> PushDestinationChoices { get; private set; }

        /// <summary>
        /// The pieces that may be moved.
        /// </summary>
        public IEnumerable<PieceController> PieceChoices { get; private set; }

        /// <summary>
        /// The pieces that have been pushed.
        /// </summary>
        public IEnumerable<PieceController> PiecesPushed { get; private set; }

        /// <summary>
        /// The lands that a push moved into. Used for analyzing the pushes that occurred.
        /// </summary>
        public IEnumerable<LandController> LandsPushedInto { get; private set; }

        /// <summary>
        /// Which pieces are going to be moved where.
        /// </summary>
        public Dictionary<PieceController, LocationController> PushDistribution { get; private set; }

        /// <summary>
        /// The minimum number of pieces that must be pushed.
        /// </summary>
        public int? MinNumberOfPiecesToPush { get; private set; }

        /// <summary>
        /// The maximum number of pieces that may be pushed.
        /// </summary>
        public int? MaxNumberOfPiecesToPush { get; private set; }

        public int NumberOfPiecesPushed
        {
            get
            {
                if (PiecesPushed != null) return PiecesPushed.Count();
                else return 0;
            }
        }

        /// <summary>
        /// The choices and limits are part of the string, so pushes from the same land with
        /// different options stay distinct.
        /// </summary>
        public override string ActivationString => $"PushPieces-{LandToPushFrom.Identifier}-{MinNumberOfPiecesToPush}-{MaxNumberOfPiecesToPush}-{PieceChoices.Select(p => p.Identifier).ToCommaList()}-{PushDestinationChoices.Select(l => l.Identifier).ToCommaList()}-";

        // Pushing pieces is only optional if the minimum number of pieces isn't specified or is reduced to zero.
        public override bool CanAutoResolve => true;

        /// <summary>
        /// The minimum number of pieces that must be in each land they get pushed into at the end of the action.
        /// </summary>
        public int? MinNumberOfPiecesPerLand { get; private set; }

        /// <summary>
        /// The maximum number of pieces that may be in each land they get pushed into at the end of the action.
        /// </summary>
        public int? MaxNumberOfPiecesPerLand { get; private set; }

        public override bool DoesAffectIsland => true;

        /// <summary>
        /// The base constructor receives non-persistent, exclusive, and optional only when the
        /// minimum is null or 0.
        /// </summary>
        public PushPiecesActivation(GameController gameController, BaseController source, IEnumerable<SpiritController> decisionMakers, LandController landToPushFrom, IEnumerable<PieceController> piecesThatCanBePushed, int? minNumberToPush, int? maxNumberToPush, IEnumerable<LandController> pushDestinationChoices) : base(gameController, source, decisionMakers, false, true, !minNumberToPush.HasValue || minNumberToPush.Value == 0)
        {
            LandToPushFrom = landToPushFrom;

            PieceChoices = piecesThatCanBePushed;
            MinNumberOfPiecesToPush = minNumberToPush;
            MaxNumberOfPiecesToPush = maxNumberToPush;

            PushDestinationChoices = pushDestinationChoices;

            // The maximum is capped at the number of pieces available: 2 pieces with a maximum of
            // 3 gives a maximum of 2. A null maximum compares false and stays null.
            if (PieceChoices.Count() < MaxNumberOfPiecesToPush)
            {
                MaxNumberOfPiecesToPush = PieceChoices.Count();
            }
        }

        protected override string GetWarningOutput()
        {
            if (LandToPushFrom == null)
            {
                return $"{nameof(LandToPushFrom)} is null";
            }
            else if (PushDistribution == null)
            {
                return $"{nameof(PushDistribution)} is null";
            }
            else
            {
                foreach (var pair in PushDistribution)
                {
                    if (!PieceChoices.Contains(pair.Key))
                    {
                        return $"{pair.Key} was chosen as a piece to move even though it is not one of the {nameof(PieceChoices)}";
                    }
                    else if (!PushDestinationChoices.Contains(pair.Value))
                    {
                        return $"{pair.Value} was chosen as a destination even though it is not one of the {nameof(PushDestinationChoices)}";
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Marks that the view has supplied its choice. The distribution is stored as given and
        /// checked only by GetWarningOutput.
        /// </summary>
        public void GiveInfo(Dictionary<PieceController, LocationController> pushDistribution)
        {
            HasViewGivenInfo = true;

            PushDistribution = pushDistribution;
        }

        public override IEnumerator DoActivation()
        {
            RecordUseActivationJournalEntry();
            // Once used, this activation should not be used again
            DeactivateSelf();

            MovePiecesAction pushPiecesAction = GameController.MovePieces(SourceController, PushDistribution);
            IEnumerator coroutine = GameController.DoAction(pushPiecesAction);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            PiecesPushed = PushDistribution.Keys;
            // Every destination is cast to LandController, so the casts only succeed if each
            // destination is a land.
            LandsPushedInto = PushDistribution.Values.Cast<LandController>().Distinct();
        }

        public override string ToString() => GetType().Name + ": LandToPushFrom=" + LandToPushFrom.Identifier + "]";

        public override string ToFriendlyString()
        {
            string pieceChoices = PieceChoices.Select(p => p.Identifier).ToCommaList();
            string pushDestChoices = PushDestinationChoices.Select(p => p.Title).ToCommaList();

            return "Push pieces out of " + LandToPushFrom.Title + ": [" + pieceChoices + "] to [" + pushDestChoices + "]";
        }

        public override bool ShouldAutoResolve()
        {
            // Auto resolve if pushing pieces is not optional and there is no choice in _what_ gets pushed or _where_ it gets pushed
            if (!IsOptional && PieceChoices.Count() <= MaxNumberOfPiecesToPush && PushDestinationChoices.Count() == 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends every piece choice to the single destination.
        /// </summary>
        public override void AutoResolve()
        {
            LandController l = PushDestinationChoices.First();
            var pushDistribution = new Dictionary<PieceController, LocationController>();

            foreach (PieceController p in PieceChoices)
            {
                pushDistribution.Add(p, l);
            }

            GiveInfo(pushDistribution);
        }
    }
}
