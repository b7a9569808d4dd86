/*
 * Picks the view component that presents each engine game action, and defines several of those
 * views. GetViewForAction tests the action's runtime type against a chain of type checks and
 * fetches the matching component from its own GameObject. It then gives that component the current
 * GameViewController, or logs an error and pauses the editor when nothing matches. Each view
 * overrides a WillPerformAction or DidPerformAction coroutine and sets the matching Implements
 * flag to true. The views reach other parts of the UI through GameViewController. The game-over
 * view runs a timed sequence: it records the result, animates the board, fades to a color and then
 * pushes the end-game screen.
 */
using DG.Tweening;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    /// <summary>
    /// Lookups use GetComponent on this object, so a view type can only be returned if that
    /// component is attached to the same GameObject as the factory.
    /// </summary>
    public class GameActionViewFactory : MonoBehaviour
    {
        /// <summary>
        /// The first branch whose type check passes wins. Because `is` also matches derived types,
        /// an action deriving from two listed types gets the view of the earlier branch. A branch
        /// for a subtype must therefore sit above its base type. The method returns null when no
        /// branch matches or when the matching component is not attached.
        /// </summary>
        public GameActionView GetViewForAction(GameAction action, GameViewController viewController)
        {
            // Stays null when the action's type is not in the chain or the component lookup finds
            // nothing.
            GameActionView view = null;
            if (action is AddBlightAction)
            {
                view = GetComponent<AddBlightActionView>();
            }
            else if (action is AddIslandPiecesAction)
            {
                view = GetComponent<AddIslandPiecesActionView>();
            }
            else if (action is AddStatusEffectAction)
            {
                view = GetComponent<AddStatusEffectActionView>();
            }
            else if (action is AdjustCardPlaysAction)
            {
                view = GetComponent<AdjustCardPlaysActionView>();
            }
            else if (action is AdjustFearGeneratedAction)
            {
                view = GetComponent<AdjustFearGeneratedActionView>();
            }
            else if (action is AdvanceInvaderCardsAction)
            {
                view = GetComponent<AdvanceInvaderCardsActionView>();
            }
            else if (action is BuildAction)
            {
                view = GetComponent<BuildActionView>();
            }
            else if (action is CancelAction)
            {
                view = GetComponent<CancelActionView>();
            }
            else if (action is ChangeSpiritPhaseStatusAction)
            {
                view = GetComponent<ChangeSpiritPhaseStatusActionView>();
            }
            else if (action is ChangeStateAction)
            {
                view = GetComponent<ChangeStateActionView>();
            }
            else if (action is CompleteSetupAction)
            {
                view = GetComponent<CompleteSetupActionView>();
            }
            else if (action is DealDamageAction)
            {
                view = GetComponent<DealDamageActionView>();
            }
            else if (action is DefendAction)
            {
                view = GetComponent<DefendActionView>();
            }
            else if (action is DestroyPiecesAction)
            {
                view = GetComponent<DestroyPiecesActionView>();
            }
            else if (action is ExpireStatusEffectAction)
            {
                view = GetComponent<ExpireStatusEffectActionView>();
            }
            else if (action is ExploreAction)
            {
                view = GetComponent<ExploreActionView>();
            }
            else if (action is FlipCardAction)
            {
                view = GetComponent<FlipCardActionView>();
            }
            else if (action is FlipCardStackAction)
            {
                view = GetComponent<FlipCardStackActionView>();
            }
            else if (action is GainElementsAction)
            {
                view = GetComponent<GainElementsActionView>();
            }
            else if (action is GainEnergyAction)
            {
                view = GetComponent<GainEnergyActionView>();
            }
            else if (action is GainPowerCardAction)
            {
                view = GetComponent<GainPowerCardActionView>();
            }
            else if (action is GameOverAction)
            {
                view = GetComponent<GameOverActionView>();
            }
            else if (action is LoseElementsAction)
            {
                view = GetComponent<LoseElementsActionView>();
            }
            else if (action is MessageAction)
            {
                view = GetComponent<MessageActionView>();
            }
            else if (action is ModifyMaxHealthAction)
            {
                view = GetComponent<ModifyMaxHealthActionView>();
            }
            else if (action is ModifyPowersAction)
            {
                view = GetComponent<ModifyPowersActionView>();
            }
            else if (action is MoveCardAction)
            {
                view = GetComponent<MoveCardActionView>();
            }
            else if (action is MovePieceAction)
            {
                view = GetComponent<MovePieceActionView>();
            }
            else if (action is MovePresenceAction)
            {
                view = GetComponent<MovePresenceActionView>();
            }
            else if (action is PayEnergyAction)
            {
                view = GetComponent<PayEnergyActionView>();
            }
            else if (action is PlayPowerCardAction)
            {
                view = GetComponent<PlayPowerCardActionView>();
            }
            else if (action is RavageAction)
            {
                view = GetComponent<RavageActionView>();
            }
            else if (action is RemoveBlightAction)
            {
                view = GetComponent<RemoveBlightActionView>();
            }
            else if (action is RemoveInvaderCardSlotAction)
            {
                view = GetComponent<RemoveInvaderCardSlotActionView>();
            }
            else if (action is RemoveIslandPiecesAction)
            {
                view = GetComponent<RemoveIslandPiecesActionView>();
            }
            else if (action is ReplacePieceAction)
            {
                view = GetComponent<ReplacePieceActionView>();
            }
            else if (action is ResolveBlightCardEffectAction)
            {
                view = GetComponent<ResolveBlightCardEffectActionView>();
            }
            else if (action is ResolveFearCardAction)
            {
                view = GetComponent<ResolveFearCardActionView>();
            }
            else if (action is RevealCardsAction)
            {
                view = GetComponent<RevealCardsActionView>();
            }
            else if (action is RuleAction)
            {
                view = GetComponent<RuleActionView>();
            }
            else if (action is RunStateAction)
            {
                view = GetComponent<RunStateActionView>();
            }
            else if (action is ScenarioUniqueAction)
            {
                view = GetComponent<ScenarioUniqueActionView>();
            }
            else if (action is SetTerrorLevelCardAction)
            {
                view = GetComponent<SetTerrorLevelCardActionView>();
            }
            else if (action is SpiritUniqueAction)
            {
                view = GetComponent<SpiritUniqueActionView>();
            }
            else if (action is TimePassesAction)
            {
                view = GetComponent<TimePassesActionView>();
            }
            else if (action is UnplayPowerCardAction)
            {
                view = GetComponent<UnplayPowerCardActionView>();
            }
            else if (action is UseGrowthIconAction)
            {
                view = GetComponent<UseGrowthIconActionView>();
            }
            else if (action is UsePowerAction)
            {
                view = GetComponent<UsePowerActionView>();
            }
            else if (action is MoveCardsAction)
            {
                view = GetComponent<MoveCardsActionView>();
            }
            else if (action is MovePiecesAction)
            {
                view = GetComponent<MovePiecesActionView>();
            }

            // GetComponent returns the same attached instance each time, so every action of one
            // type shares a single view object. The controller is reassigned on every lookup
            // before the view is used.
            if (view != null)
            {
                view.GameViewController = viewController;
            }
            else
            {
                // Debug.Break pauses the editor so a missing mapping is noticed at once. The
                // method still returns null, so callers must cope with a missing view.
                Debug.LogErrorFormat("No GameActionView found for {0}: {1}", action.GetType().Name, action);
                Debug.Break();
            }

            return view;
        }
    }

    /// <summary>
    /// Refreshes the speed shown on each affected power's view and, for power cards, the displayed
    /// cost, once the modification has been applied.
    /// </summary>
    public class ModifyPowersActionView : GameActionView
    {
        public override bool ImplementsDidPerformAction => true;

        public override IEnumerator DidPerformAction(GameAction action)
        {
            ModifyPowersAction modifyPowers = action as ModifyPowersAction;

            // Powers with no view on screen are skipped; the null check below handles them.
            foreach (PowerController powerToModify in modifyPowers.PowersToModify)
            {
                PowerView powerView = GameViewController.FindPowerView(powerToModify, true);
                if (powerView != null)
                {
                    powerView.UpdateSpeedDisplay();

                    // If this is a power card view, tell it to update its cost
                    PowerCardView powerCardView = powerView.GetComponent<PowerCardView>();
                    // Only power card views carry a cost, so other power views get just the speed
                    // refresh.
                    if (powerCardView != null)
                    {
                        powerCardView.UpdateCostDisplay();
                    }
                }
            }

            // The single yield makes the coroutine last one frame after the displays are updated.
            yield return null;
        }
    }

    /// <summary>
    /// Refreshes the extra-health indicators on each affected island piece that has a view; pieces
    /// with no view are skipped.
    /// </summary>
    public class ModifyMaxHealthActionView : GameActionView
    {
        public override bool ImplementsDidPerformAction => true;

        public override IEnumerator DidPerformAction(GameAction action)
        {
            ModifyMaxHealthAction modifyHealth = action as ModifyMaxHealthAction;

            foreach (IslandPieceController islandPieceToModify in modifyHealth.PiecesToModify)
            {
                PieceView pieceView = GameViewController.IslandView.FindPieceView(islandPieceToModify);
                if (pieceView != null)
                {
                    pieceView.UpdateExtraHealthIndicators(true);
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Slides a message panel in from an offset, dims the screen for the message's duration, and
    /// then slides the panel back out and hides it.
    /// </summary>
    public class MessageActionView : GameActionView
    {
        public override bool ImplementsDidPerformAction => true;

        //UI element linked in prefab
        public RectTransform MessagePanel;
        //UI element linked in prefab
        public TextMeshProUGUI MessageLabel;

        /// <summary>
        /// Offset from the panel's resting position that the panel slides in from and back out to.
        /// </summary>
        public Vector3 AnimationOffset;

        public override IEnumerator DidPerformAction(GameAction action)
        {
            MessageAction messageAction = action as MessageAction;

            // One duration is used for both the slide-in and the slide-out.
            float moveDuration = GameConstants.FadeDuration;

            // Template markers in the message text are replaced before display.
            MessageLabel.text = TextHelper.ReplaceTemplates(messageAction.Message, null, false, false);
            MessagePanel.gameObject.SetActive(true);

            // The resting position is stored before the offset is applied, so it can be restored
            // at the end. Without this, each message would leave the panel shifted by another
            // offset.
            Vector3 originalPosition = MessagePanel.localPosition;
            MessagePanel.localPosition += AnimationOffset;
            // The slide-in tween is not awaited; it runs while the dimming panel is shown.
            MessagePanel.DOLocalMove(originalPosition, moveDuration).SetEase(Ease.OutCubic);

            // The dimming lasts for the slide-in plus the message time. For example, a fade
            // duration of 0.5 and a message duration of 2 keep the screen dimmed for 2.5 seconds
            // before the slide-out begins.
            yield return StartCoroutine(DimmingPanel.ShowForDuration(moveDuration + GameConstants.MessageDuration, true, true));

            MessagePanel.DOLocalMove(originalPosition + AnimationOffset, moveDuration).SetEase(Ease.InCubic);
            // The wait matches the slide-out tween's length, so the panel is hidden only after it
            // has left the screen.
            yield return new WaitForSeconds(moveDuration);

            MessagePanel.gameObject.SetActive(false);
            // The position is reset after hiding so the next message starts from the same resting
            // point.
            MessagePanel.localPosition = originalPosition;
        }
    }

    /// <summary>
    /// Before the game-over action runs, this view sets the music and shows the state panel.
    /// Afterwards it records the result and plays the end-of-game board animation before switching
    /// to the end-game menu.
    /// </summary>
    public class GameOverActionView : GameActionView
    {
        public override bool ImplementsWillPerformAction => true;

        //View elements linked in prefab
        public CanvasGroup RootCanvasGroup;
        public DimmingPanel FadePanel;

        public override IEnumerator WillPerformAction(GameAction action)
        {
            GameOverAction a = action as GameOverAction;

            GameViewController.MusicSwitchPoints.ConfigureForGameOver(a);

            // Prepare is called before ShowForGameOver, and the show coroutine is awaited, so the
            // state panel finishes before the action is performed.
            GameViewController.StatePanel.Prepare();
            yield return StartCoroutine(GameViewController.StatePanel.ShowForGameOver(a));
        }

        public override bool ImplementsDidPerformAction => true;

        public override IEnumerator DidPerformAction(GameAction action)
        {
            GameOverAction gameover = action as GameOverAction;

            // Analytics and saving happen before any animation, so they run even though the later
            // steps take over ten seconds.
            SIAnalyticsHelper.LogGameOver(action.GameController.Game, gameover.EndingResult);

            GameSerializer.SaveForFutureStatistics(action.GameController.Game, GameViewController.TutorialManager);
            GameSerializer.RemoveContinue(false, true);

            // The camera reset is awaited so that the zoom below starts from the reset view.
            yield return StartCoroutine(IslandView.ResetCamera(true));

            IslandView.SetAnimating(true);

            // The UI fades over two seconds, but raycast blocking is switched off immediately, so
            // input stops reaching the UI at once.
            float globalAnimationDuration = 2.0f;
            RootCanvasGroup.DOFade(0, globalAnimationDuration);
            RootCanvasGroup.blocksRaycasts = false;

            // The zoom starts right after the camera reset. It ends at 10 seconds, just before the
            // 7 + 0.5 + 3 = 10.5 seconds of waits below run out and the end-game screen is pushed.
            float zoomDuration = 10;

            if (IslandView.IslandCamera != null)
            {
                // Field of view is narrowed to 80 percent, for example from 60 to 48. Both cameras
                // get the same value so the indicator layer stays aligned with the island.
                float endFieldOfView = IslandView.IslandCamera.Camera.fieldOfView * 0.8f;
                IslandView.IslandCamera.Camera.DOFieldOfView(endFieldOfView, zoomDuration);
                IslandView.IslandCamera.IndicatorCamera.DOFieldOfView(endFieldOfView, zoomDuration);
            }
            else
            {
                // Without an island camera, scaling the island's transform up to 1.2 stands in for
                // the zoom.
                IslandView.transform.DOScale(1.2f, zoomDuration);
            }

            // Each query returns an array captured now. Cast lets the piece types be concatenated
            // as one PieceView sequence.
            IEnumerable<PieceView> towns = IslandView.GetComponentsInChildren<TownView>().Cast<PieceView>();
            IEnumerable<PieceView> cities = IslandView.GetComponentsInChildren<CityView>().Cast<PieceView>();
            IEnumerable<PieceView> explorers = IslandView.GetComponentsInChildren<ExplorerView>().Cast<PieceView>();
            IEnumerable<PieceView> dahan = IslandView.GetComponentsInChildren<DahanView>().Cast<PieceView>();
            IEnumerable<PieceView> presence = IslandView.GetComponentsInChildren<PresenceView>().Cast<PieceView>();

            Color fadeColor;

            if (gameover.IsVictory)
            {
                // One thematic board anywhere on the island is enough to choose the thematic win
                // color.
                fadeColor = gameover.GameController.IslandController.IslandBoardControllers.Any(b => b.IsThematic) ? GameConstants.GameOverThematicWinColor : GameConstants.GameOverWinColor;

                foreach (PieceView invader in towns.Concat(cities))
                {
                    StartCoroutine(invader.AnimateEndOfGameRemoval());
                }

                // Each explorer travels toward the center of its board's first land with a random
                // duration of 3 to 5 seconds and a random delay of 0 to 2 seconds. In the first 80
                // percent it eases to 90 percent of the way. In the last 20 percent it overshoots
                // to 110 percent while shrinking to near zero. With a duration of 4 and a delay of
                // 1, it moves from 1 to 4.2 seconds and then shrinks from 4.2 to 5 seconds; the
                // latest finish is 7 seconds.
                foreach (PieceView d in explorers)
                {
                    LandView land = d.GetComponentInParent<IslandBoardView>().LandViews[0];
                    // The explorer's Z offset is added so it keeps its depth relative to the land
                    // surface.
                    Vector3 center = land.GetCenterLocalPosition() + Vector3.forward * d.ZOffset;
                    Vector3 pos = land.transform.TransformPoint(center);
                    Vector3 moveStartPos = Vector3.LerpUnclamped(d.transform.position, pos, 0.9f);
                    Vector3 moveEndPos = Vector3.LerpUnclamped(d.transform.position, pos, 1.1f);

                    float moveDuration = UnityEngine.Random.Range(3.0f, 5.0f);
                    float delay = UnityEngine.Random.Range(0.0f, 2.0f);

                    d.transform.DOMove(moveStartPos, moveDuration * 0.8f).SetEase(Ease.InCubic).SetDelay(delay);
                    d.transform.DOMove(moveEndPos, moveDuration * 0.2f).SetEase(Ease.OutCubic).SetDelay(delay + moveDuration * 0.8f);
                    d.transform.DOScale(0.01f, moveDuration * 0.2f).SetDelay(delay + moveDuration * 0.8f);
                    d.FadeOutSlotLabel(delay, 0.5f);
                }
            }
            else
            {
                fadeColor = GameConstants.GameOverLoseColor;

                // These sequences are built over the arrays captured above, so invader pieces
                // added in the loop below are never picked as sources.
                IEnumerable<PieceView> invaders = towns.Concat(cities.Concat(explorers));
                IEnumerable<PieceView> settlements = dahan.Concat(presence);

                //Replace dahan/presence with invader meeples
                System.Random rng = new System.Random();

                // Every dahan and presence piece is removed and replaced by a new invader piece.
                // That piece grows in after a random delay and flies from a random existing
                // invader to the settlement's spot.
                foreach (PieceView settlement in settlements)
                {
                    StartCoroutine(settlement.AnimateEndOfGameRemoval());

                    LandView land = settlement.FindLandView();
                    // Unity's integer Random.Range excludes its upper bound, so this casts one of
                    // the values 1, 2 or 3 to the piece type.
                    IslandPieceType randomInvaderType = (IslandPieceType)UnityEngine.Random.Range(1, 4);
                    // The piece and its controller are created here only to be placed on the land
                    // view.
                    IslandPiece piece = new IslandPiece(action.GameController.Game, land.Location.Location, randomInvaderType, 1);
                    IslandPieceController islandPieceController = new IslandPieceController(action.GameController, piece);
                    PieceView pieceView = land.AddPiece(islandPieceController, false);
                    float delay = UnityEngine.Random.Range(0.5f, 5.0f);
                    float duration = UnityEngine.Random.Range(1.0f, 3.0f);

                    // When there are no invaders this is null, and the new piece simply grows in
                    // place.
                    PieceView randomInvader = invaders.TakeRandomFirstOrDefault(rng);

                    // The position and scale that AddPiece gave the piece are recorded before the
                    // piece is moved, so the tweens can return it there.
                    Vector3 endLocalPosition = pieceView.transform.position;
                    Vector3 endScale = pieceView.transform.localScale;

                    if (randomInvader != null)
                    {
                        // The source invader's Z offset is removed and the new piece's own offset
                        // is applied, so the piece starts at the correct depth.
                        pieceView.transform.position = randomInvader.transform.position + Vector3.back * randomInvader.ZOffset + Vector3.forward * pieceView.ZOffset;
                    }
                    // Starting at a hundredth of full size makes the piece appear to pop out of
                    // the invader.
                    pieceView.transform.localScale = Vector3.one * 0.01f;

                    // A delay of up to 5 seconds plus a move of up to 3 seconds can run to 8
                    // seconds, past the 7.5-second wait. Some pieces may still be moving when the
                    // color fade starts.
                    pieceView.transform.DOScale(endScale, 0.5f).SetDelay(delay);
                    pieceView.transform.DOMove(endLocalPosition, duration).SetDelay(delay);
                }
            }

            //Remove defend indicators
            foreach (var defend in IslandView.GetComponentsInChildren<DefendIndicator>())
            {
                // Each defend indicator fades within 0.5 to 5 seconds, well inside the wait below.
                float delay = UnityEngine.Random.Range(0.5f, 2.0f);
                float duration = UnityEngine.Random.Range(1.0f, 3.0f);
                defend.Fade(0, duration, delay);
            }

            // The two waits give 7.5 seconds for the board animations before the screen fade
            // begins.
            yield return new WaitForSeconds(7.0f);

            yield return new WaitForSeconds(0.5f);

            FadePanel.Show(false, false);

            // Alpha is zeroed before the color is applied, so the panel fades in from transparent
            // to the full win or lose color.
            fadeColor.a = 0;

            FadePanel.Image.color = fadeColor;
            FadePanel.Image.DOFade(1f, 3f);

            // The wait matches the three-second fade, so the screen is fully covered before the
            // menu changes.
            yield return new WaitForSeconds(3.0f);

            // The carrier is filled with the game-over action and tutorial flag before the
            // end-game view is pushed.
            EndGameDataContainer carrier = EndGameDataContainer.CreateInstance(true);
            carrier.GameOverAction = gameover;
            carrier.IsTutorialEnabled = GameViewController.IsTutorialEnabled;

            // Unused assets are unloaded and a garbage collection is forced just before the
            // end-game view is pushed.
            Resources.UnloadUnusedAssets();
            GC.Collect();

            MenuController.PushViewController("EndGame");
        }
    }

    /// <summary>
    /// Removes the lost elements from the spirit's view and then animates its innate power views to
    /// match.
    /// </summary>
    public class LoseElementsActionView : GameActionView
    {
        public override bool ImplementsDidPerformAction => true;

        public override IEnumerator DidPerformAction(GameAction action)
        {
            LoseElementsAction loseElementsAction = action as LoseElementsAction;

            // Update the elements
            SpiritView spiritView = GameViewController.FindSpiritView(loseElementsAction.SpiritLosingElements);
            // The spirit view is used without a null check, so a view must exist for the spirit
            // losing elements.
            spiritView.UpdateElements(loseElementsAction.ElementsToLose, true);

            // The full card panel is refreshed without animation, and only while it is active and
            // enabled. The spirit's own innate power views are then updated with an animation that
            // is awaited.
            if(GameViewController.FullCardPanel.isActiveAndEnabled)
            {
                GameViewController.FullCardPanel.UpdateSpiritInnatePowerViewsImmediate();
            }

            yield return StartCoroutine(spiritView.UpdateInnatePowerViewsAnimated());
        }
    }
}
