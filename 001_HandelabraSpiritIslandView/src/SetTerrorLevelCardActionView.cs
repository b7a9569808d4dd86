/*
 * Announces a newly set terror level card. The card appears full size at the earned-fear view at
 * near-zero scale, flies to its normal place while the matching terror effect plays, and stays
 * under a dimmer. It then shrinks onto the HUD's terror level image, the HUD is updated, and it
 * fades out before the panel hides it.
 */
using System.Collections;
using DG.Tweening;
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class SetTerrorLevelCardActionView : GameActionView
    {
        public override bool ImplementsDidPerformAction { get { return true; } }
        public override IEnumerator DidPerformAction(GameAction action)
        {
            SetTerrorLevelCardAction terrorLevelIncreasedAction = action as SetTerrorLevelCardAction;
            CardView cardView = TemporaryFullCardPanel.ShowSingleFullCard(terrorLevelIncreasedAction.TerrorLevelCardBeingSet, true);

            // Animation
            Vector3 prePosition = cardView.transform.position;
            Vector3 preScale = cardView.transform.localScale;

            cardView.transform.position = HUDView.EarnedFearView.transform.position;
            cardView.transform.localScale = Vector3.one * 0.01f;

            float duration = GameConstants.CardMoveDuration;

            cardView.transform.DOMove(prePosition, duration);
            cardView.transform.DOScale(preScale, duration);

            int terrorLevel = terrorLevelIncreasedAction.TerrorLevelCardBeingSet.TerrorLevel;
            // For terror level 2 this builds the effect name "TerrorLevel-2".
            EffectsHelper.PlayEffect(string.Format("{0}-{1}", "TerrorLevel", terrorLevel), true, 1.0f, duration, 1.0f);

            // Show dimmer
            yield return StartCoroutine(DimmingPanel.ShowForDuration(duration + GameConstants.TerrorLevelCardDisplayDuration));

            cardView.transform.DOMove(HUDView.TerrorLevelImage.transform.position, duration);
            cardView.transform.DOScale(Vector3.one * 0.12f, duration);

            // The HUD updates at 80% of the return move and the fade fills the last 20%, so the
            // return takes exactly one move duration.
            yield return new WaitForSeconds(duration * 0.8f);

            // Update HUD
            HUDView.UpdateTerrorLevel(action.GameController);

            cardView.Fade(0.0f, duration * 0.2f, 0.0f);

            yield return new WaitForSeconds(duration * 0.2f);

            TemporaryFullCardPanel.HideCard();
        }
    }
}
