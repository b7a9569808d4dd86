/*
 * When fear is generated, flies one fear icon per point into the HUD fear label, bumping the shown
 * fear count as each icon arrives. Icons start over the land that caused the fear, or at the fear
 * label itself when no land is named. Launches are staggered by GenerateFearDelay, and the
 * coroutine waits one full duration after the last launch so every icon finishes. The HUD fear
 * display is then refreshed from the action in every case, including zero or negative amounts, and
 * the social helper is notified.
 */
using DG.Tweening;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class AdjustFearGeneratedActionView : GameActionView
    {
        /// <summary>
        /// A copy of this prefab is made for each fear point and parented under the HUD fear label.
        /// </summary>
        public Image FearImagePrefab;

        public override bool ImplementsDidPerformAction
        {
            get
            {
                return true;
            }
        }

        public override IEnumerator DidPerformAction(GameAction action)
        {
            AdjustFearGeneratedAction adjust = action as AdjustFearGeneratedAction;

            if (adjust.AmountOfFearBeingGenerated > 0)
            {
                EffectsHelper.PlayEffect("Fear-Generate");
                float duration = GameConstants.GenerateFearDuration;
                float halfDuration = duration / 2;
                float delay = GameConstants.GenerateFearDelay;

                Vector3 uiWorldPos, zoomUpOffset;
                if (adjust.LandGeneratingFear != null)
                {
                    LandView landView = this.GameViewController.FindLocationView(adjust.LandGeneratingFear) as LandView;
                    Vector3 targetLandLocalPos = landView.GetCenterLocalPosition();
                    Vector3 targetLandWorldPos = landView.transform.TransformPoint(targetLandLocalPos);
                    // The land's centre is taken from island world space to screen space through
                    // the island camera, then into UI world space through the UI camera, so the
                    // icon appears over that land on the UI layer.
                    Vector3 targetLandScreenPos = IslandView.Camera.WorldToScreenPoint(targetLandWorldPos);

                    uiWorldPos = GameViewController.UICamera.ScreenToWorldPoint(targetLandScreenPos);            
                    // An icon from a land rises 20 units, while one starting at the label rises
                    // 100.
                    zoomUpOffset = Vector3.up * 20;
                }
                else
                {
                    uiWorldPos = HUDView.FearLabel.transform.position;
                    zoomUpOffset = Vector3.up * 100;
                }

                int beforeAmount = adjust.AmountOfGeneratedFearBeforeAction;
                int totalFear = adjust.GameController.Game.FearRequiredForFearCard;

                for (int i = 0; i < adjust.AmountOfFearBeingGenerated; i++)
                {
                    // Each icon carries the running total it will reveal. With 3 fear before and 2
                    // generated, the icons show 4 and then 5 out of FearRequiredForFearCard.
                    int amount = beforeAmount + i + 1;

                    Image fearImage = Instantiate(FearImagePrefab, HUDView.FearLabel.transform);
                    fearImage.transform.position = uiWorldPos;
                    fearImage.transform.localScale = Vector3.one * .01f;
                    fearImage.color = new Color(1f, 1f, 1f, 0f);

                    // In the first half the icon grows from 1%, rises by the offset and fades in.
                    // In the second half, started by SetDelay, it moves to local zero, which is
                    // the fear label's position because the label is its parent, while shrinking
                    // and fading out.
                    fearImage.transform.DOScale(1, halfDuration);
                    fearImage.transform.DOBlendableLocalMoveBy(zoomUpOffset, halfDuration);
                    fearImage.DOFade(1, halfDuration);

                    fearImage.transform.DOLocalMove(Vector3.zero, halfDuration).SetDelay(halfDuration).OnComplete(() =>
                    {
                        // The shown count updates only when this icon lands, and the icon object
                        // is destroyed right after.
                        HUDView.ShowFear(amount, totalFear);
                        Destroy(fearImage.gameObject);
                    });
                    fearImage.transform.DOScale(0.01f, halfDuration).SetDelay(halfDuration);
                    fearImage.DOFade(0f, halfDuration).SetDelay(halfDuration);

                    yield return new WaitForSeconds(delay);
                }

                yield return new WaitForSeconds(duration);
            }

            HUDView.UpdateFear(null, adjust, true);

            SISocialHelper.CheckAdjustFearGeneratedAction(adjust);
        }
    }
}
