/*
 * Lets the player click one piece out of the activation's choices, and builds the matching hint
 * and skip label. Activate gives each choice's piece view a callback that submits that piece
 * through IntendActivation. When a piece has no view, it logs a warning and pauses the editor
 * instead. Deactivate disables whichever of those views it can find. The hint combines a
 * description of the pieces with a verb chosen from the selection reason, and may be prefixed with
 * an effect title.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using System.Linq;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class SelectPieceActivationView : ActivationView
    {
        public override void Activate(Activation activation, bool allowProceed)
        {
            base.Activate(activation, allowProceed);

            var sp = activation as SelectPieceActivation;
            Debug.Log($"SelectPieceActivationView.Activate, reason: {sp.SelectPieceReason} optional: {sp.IsOptional} choices: {sp.PieceChoices.Select(p => p.Identifier).ToRecursiveString(", ")}");

            foreach (var piece in sp.PieceChoices)
            {
                var pieceView = IslandView.FindPieceView(piece);
                if (pieceView != null)
                {
                    // Each callback captures its own loop piece, because a C# foreach gives a
                    // fresh variable on every iteration. So clicking a view submits that view's
                    // piece.
                    pieceView.ActivateForSelectPiece(sp, () =>
                    {
                        IntendActivation(activation, allowProceed, piece);
                    });
                }
                else
                {
                    Debug.LogWarning($"SelectPieceActivationView could not find piece: {piece} location: {piece.OwnerLocationController}");
                    // A missing view leaves that choice unclickable. The warning names the piece
                    // and its location, and Debug.Break pauses the editor.
                    Debug.Break();
                }
            }
        }

        public override bool Deactivate(Activation activation)
        {
            var oldCanBeUsedByView = base.Deactivate(activation);

            var sp = activation as SelectPieceActivation;
            foreach (var piece in sp.PieceChoices)
            {
                var pieceView = IslandView.FindPieceView(piece);
                if (pieceView != null)
                {
                    pieceView.DeactivateForSelectPiece(sp);
                }
            }

            return oldCanBeUsedByView;
        }

        private LandController GetLand(SelectPieceActivation sp)
        {
            LandController result = null;
            var possibleLands = sp.PieceChoices.Select(p => p.OwnerLandController).Distinct();
            if (possibleLands.Count() == 1)
            {
                result = possibleLands.FirstOrDefault();
            }
            return result;
        }

        protected override string GetHintText(Activation activation)
        {
            var sp = activation as SelectPieceActivation;

            var pieceText = GetPieceText(sp.PieceChoices, useA: false);

            var presentTense = "select";
            var extraWords = "";

            string overrideSourceEffectTitle = null;
            // The reason sets the verb and, in some cases, trailing words. For
            // DestroyToPreventBuild the hint becomes "Click <pieces> to destroy it and prevent the
            // Build." under the "Choke the Land with Green" title. An unhandled reason logs an
            // error and keeps the verb "select".
            switch (sp.SelectPieceReason)
            {
                case SelectPieceReason.DealDamage: presentTense = "deal damage to"; break;
                case SelectPieceReason.DestroyPiece: presentTense = "destroy"; break;
                case SelectPieceReason.DestroyPresence: presentTense = "destroy"; break;
                case SelectPieceReason.DestroyToPreventBuild:
                    presentTense = "destroy";
                    extraWords = " and prevent the Build";
                    overrideSourceEffectTitle = "Choke the Land with Green";
                    break;
                case SelectPieceReason.DestroyToPreventRavage:
                    presentTense = "destroy";
                    extraWords = " and prevent the Ravage";
                    overrideSourceEffectTitle = "Choke the Land with Green";
                    break;
                case SelectPieceReason.DrownPiece: presentTense = "drown"; break;
                case SelectPieceReason.MovePiece: presentTense = "move"; break;
                case SelectPieceReason.RemovePiece: presentTense = "remove"; break;
                case SelectPieceReason.ReplacePiece: presentTense = "replace"; break;
                default:
                    Debug.LogError($"Unhandled SelectPieceReason: {sp.SelectPieceReason}");
                    break;
            }

            var result = $"Click {pieceText} to {presentTense} it{extraWords}.";

            // When the source is a blight card, its blighted-island effect title replaces any
            // title the switch set.
            if (sp.SourceCardController is BlightCardController blightController)
            {
                overrideSourceEffectTitle = blightController.BlightedIslandEffectTitle;
            }


            if (overrideSourceEffectTitle != null)
            {
                // The title is put in front of the hint as bold small-caps rich text at 75% size,
                // followed by a colon.
                result = $"<size=75%><b><smallcaps>{overrideSourceEffectTitle}</smallcaps></b></size>: {result}";
            }

            return result;
        }

        protected override string GetSkipButtonText(Activation activation)
        {
            var result = base.GetSkipButtonText(activation);

            var sp = activation as SelectPieceActivation;
            // Only the two prevent reasons relabel the skip button: declining to destroy lets the
            // Build or Ravage go ahead, so it reads "Allow Build" or "Allow Ravage". Every other
            // reason keeps the base label.
            switch (sp.SelectPieceReason)
            {
                case SelectPieceReason.DestroyToPreventBuild: result = "Allow Build"; break;
                case SelectPieceReason.DestroyToPreventRavage: result = "Allow Ravage"; break;
            }

            return result;
        }
    }
}
