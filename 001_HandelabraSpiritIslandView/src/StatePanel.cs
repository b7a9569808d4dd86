/*
 * Runs the phase banner that slides across the screen for game states, game over and the starting
 * explore. The three ShowFor methods build heading, body, note and background sprite and then run
 * Show. Show drives a DOTween sequence, dims the screen for the same time, lifts the undo button's
 * canvas, then slides the banner out and deactivates it. Because Show ends by deactivating the
 * object, Prepare places it off screen and reactivates it before the next show. Cancel stops the
 * coroutines and the sequence and hides the banner. _sequence is shared by Show and Cancel.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.U2D;

namespace Handelabra.SpiritIsland.View
{
    public class StatePanel : MonoBehaviour
    {
        public RectTransform RectTransform;
        public Image BackgroundImage;
        public SpriteAtlas SpriteAtlas;
        public TextMeshProUGUI HeadingLabel;
        public TextMeshProUGUI BodyLabel;
        public TextMeshProUGUI NoteLabel;
        public Canvas UndoButtonCanvas;
        public DimmingPanel DimmingPanel;
        public Vector2 LeftOffscreenPosition;
        public Vector2 RightOffscreenPosition;

        /// <summary>
        /// Current move sequence; null when no show is running.
        /// </summary>
        private Sequence _sequence;

        public void Prepare()
        {
            RectTransform.anchoredPosition = LeftOffscreenPosition;
            gameObject.SetActive(true);
        }

        public void Cancel()
        {
            StopAllCoroutines();
            // Only a sequence still playing is killed and the banner snapped back left; a finished
            // or missing sequence leaves the position alone.
            if (_sequence != null && _sequence.IsPlaying())
            {
                _sequence.Kill();
                RectTransform.anchoredPosition = LeftOffscreenPosition;
            }
            _sequence = null;
            // Undoes the sorting override that Show switches on.
            UndoButtonCanvas.overrideSorting = false;
            gameObject.SetActive(false);
        }

        public IEnumerator Show(string bodyText, string headingText, string noteText, bool requireClick, string spriteName)
		{
            RectTransform rt = RectTransform;
            BodyLabel.text = TextHelper.ReplaceTemplates(bodyText);
            HeadingLabel.text = TextHelper.ReplaceTemplates(headingText);
            NoteLabel.text = TextHelper.ReplaceTemplates(noteText);
            BackgroundImage.sprite = SpriteAtlas.GetSprite(spriteName);

            // overrideSorting lets the undo button's canvas use its own sort order while the
            // banner and dimming are up.
            UndoButtonCanvas.overrideSorting = true;
            rt.anchoredPosition = LeftOffscreenPosition;
            
            // Positions are anchored offsets: center, 50 units left and 50 units right of it.
            Vector2 centerPosition = new Vector2(0f, 0f);
            Vector2 leftJumpPosition = new Vector2(-50f, 0f);
            Vector2 rightJumpPosition = new Vector2(50f, 0f);
            
            float moveDuration = GameConstants.StateChangePanelMoveDuration;
            float pauseDuration = GameConstants.StateChangePanelPauseDuration;

            _sequence = DOTween.Sequence();
            // Click-required shows use ForeverDuration as the pause, which selects the single-move
            // branch.
            if (requireClick)
			{
                pauseDuration = GameConstants.ForeverDuration;
			}
            // Forever shows slide to center and stay there; the sequence finishes once the banner
            // arrives.
            if (pauseDuration >= GameConstants.ForeverDuration)
			{
                _sequence.Append(rt.DOAnchorPos(centerPosition, moveDuration).SetEase(Ease.Linear));
            }
            else
			{
                // Timed shows slide to -50, drift to +50 over the pause, then exit right. Move 0.5
                // and pause 1.5 give 2.5 seconds, the same as the dimming time below.
                _sequence.Append(rt.DOAnchorPos(leftJumpPosition, moveDuration).SetEase(Ease.Linear));
                _sequence.Append(rt.DOAnchorPos(rightJumpPosition, pauseDuration).SetEase(Ease.Linear));
                _sequence.Append(rt.DOAnchorPos(RightOffscreenPosition, moveDuration).SetEase(Ease.Linear));
            }
			_sequence.Play();

            EffectsHelper.PlayEffect("StartOfPhase-Arrive", true, 1f, moveDuration, 1f);

            // Show the dimming panel
            yield return StartCoroutine(DimmingPanel.ShowForDuration(moveDuration * 2f + pauseDuration));

            // Waits one extra frame after the dimming ends.
            yield return null;

            // When the dimming wait ended before the sequence did, or the banner is parked at
            // center, the sequence is killed and the banner slides out on a separate tween. The
            // coroutine waits out that slide.
            if (_sequence.IsPlaying() || pauseDuration >= GameConstants.ForeverDuration)
            {
                _sequence.Kill();
                rt.DOAnchorPos(RightOffscreenPosition, moveDuration).SetEase(Ease.Linear);
                yield return new WaitForSeconds(moveDuration);
            }

            // Cleans up as Cancel does, so the next show starts fresh.
            UndoButtonCanvas.overrideSorting = false;
            _sequence = null;
            gameObject.SetActive(false);
        }

		public IEnumerator ShowForState(StateController state)
		{
            string headingText;
            string noteText;
            bool requireClick;
            string spriteName;
            // GetStatePanelText returns null for states that get no banner, and then nothing is
            // shown; an empty string still shows the sprite.
            string mainText = GetStatePanelText(state, out headingText, out noteText, out requireClick, out spriteName);
            if (mainText != null)
            {
                yield return StartCoroutine(Show(mainText, headingText, noteText, requireClick, spriteName));
            }
        }

		public IEnumerator ShowForGameOver(GameOverAction gameOver)
		{
            GameController gc = gameOver.GameController;
            // Every game-over banner waits for a click.
            string noteText = "(click to continue)";
            bool requireClick = true;

            string mainText = "";
            bool isVictory = false;

            // mainText stays empty for endings without a matching message, such as an adversary
            // loss for another adversary; the heading is still shown.
            switch (gameOver.EndingResult)
            {
                case EndingResult.LoseAdversary:
                    if (gc.AdversaryController.Identifier == "TheKingdomOfEngland")
                    {
                        mainText = "7 or more {Town}/{City} are in a single land.";
                    }
                    break;
                case EndingResult.LoseScenario:
                    switch (gc.ScenarioController.Identifier)
                    {
                        case "DahanInsurrection":
                            // In this scenario a loss at terror level 4 has its own message; the
                            // break inside the if leaves the switch early.
                            if (gc.TerrorLevel == 4)
                            {
                                mainText = "The Coordinated Insurrection by the Dahan has failed.";
                                break;
                            }
                            mainText = "There are fewer than 2 {Dahan} per player left alive.";
                            break;
                        case "GuardTheIslesHeart":
                            mainText = "There is a {Town}/{City} in an Inner Land.";
                            break;                            
                    }
                    break;
                case EndingResult.LoseSpiritDestroyed:
                    mainText = "A Spirit has no Presence left on the board.";
                    break;
                case EndingResult.LoseTimeRunsOut:
                    mainText = "An Invader card is needed to Explore, but the Invader deck is empty.";
                    break;
                case EndingResult.LoseTooMuchBlight:
                    mainText = "The Blight pool has run out.";
                    break;
                case EndingResult.WinInvadersDestroyed:
                    // The win condition text depends on terror levels 1 to 3; any other level
                    // leaves the body empty.
                    switch (gc.TerrorLevel)
                    {
                        case 1:
                            mainText = "There are no Invaders on the island.";
                            break;
                        case 2:
                            mainText = "There are no buildings on the island.";
                            break;
                        case 3:
                            mainText = "There are no Cities on the island.";
                            break;
                    }
                    isVictory = true;
                    break;
                case EndingResult.WinSacrificeVictory:
                    mainText = "You win a sacrifice victory: you are destroyed, but the island, the Dahan, and many other spirits survive.";
                    isVictory = true;
                    break;
                case EndingResult.WinScenario:
                    switch (gc.ScenarioController.Identifier)
                    {
                        case "DahanInsurrection":
                            // Level 2 and levels above 2 give different texts; level 1 leaves the
                            // body empty.
                            if (gc.TerrorLevel == 2)
                            {
                                mainText = "There are no lands where {Town}/{City} outnumber {Dahan}.";
                            }
                            else if (gc.TerrorLevel > 2)
                            {
                                mainText = "There is fewer than 1 land per player where {Town}/{City} outnumber {Dahan}.";
                            }
                            break;
                    }
                    isVictory = true;
                    break;
                case EndingResult.WinTerrorVictory:
                    mainText = "Immediate win!";
                    isVictory = true;
                    break;
            }

            // Heading and sprite depend only on isVictory.
            string headingText = "Game Over: " + (isVictory ? "Victory!" : "Defeat...");
            string spriteName = isVictory ? "PhaseVictory" : "PhaseDefeat";
            yield return StartCoroutine(Show(mainText, headingText, noteText, requireClick, spriteName));
        }

        public IEnumerator ShowForStartingExplore(InvaderCardController card)
		{
            string headingText = "Invaders' Starting Action";
            string noteText = "";
            bool requireClick = false;
            string spriteName = "PhaseInvader";
            // Each land type on the card is turned into its display text through LandText and
            // joined with ToCommaList.
            string landsText = card.LandTypes.Select(t => GameConstants.LandText[t]).ToCommaList();
            string mainText = $"The Invaders explore in the {landsText}...";
            yield return StartCoroutine(Show(mainText, headingText, noteText, requireClick, spriteName));
        }

        private string GetStatePanelText(StateController state, out string headingText, out string noteText, out bool requireClick, out string spriteName)
        {
            GameController gc = state.GameController;
            string mainText = null;
            // Defaults are the state's title as heading, no note, no click and no sprite, each of
            // which the cases below override. Any state type not listed returns null.
            headingText = state.Title;
            noteText = "";
            requireClick = false;
            spriteName = "";
            switch (state.StateType)
            {
                case StateType.SpiritPhase:
                    mainText = "The spirits of the island grow in power...";
                    spriteName = "PhaseSpirit";
                    break;
                case StateType.FastPower:
                    // Fast and slow phases show only the phase sprite, with empty heading and
                    // body.
                    mainText = "";
                    headingText = "";
                    spriteName = "PhaseFast";
                    break;
                case StateType.BlightedIsland:
                    // Shown only once the blight card is flipped. The text is looked up by the
                    // card's identifier, and TryGetValue leaves mainText null when none is found,
                    // so no banner appears.
                    if (gc.BlightCardController.IsFlipped)
                    {
                        GameConstants.BlightStateText.TryGetValue(gc.BlightCardController.Identifier, out mainText);
                        spriteName = "PhaseInvader";
                    }
                    break;
                case StateType.Fear:
                    // Shown only when fear cards have been earned and the scenario does not ask
                    // for special handling; a null scenario counts as no special handling.
                    if (gc.FearEarned.NumberOfCards > 0)
                    {
                        if (gc.ScenarioController?.UseSpecialFearHandling != true)
                        {
                            // Text is chosen by the number of earned cards. A count at or beyond
                            // the table's length falls back to entry 0, e.g. 5 cards with a
                            // 4-entry table use entry 0.
                            if (gc.FearEarned.NumberOfCards < GameConstants.FearStateText.Length)
                            {
                                mainText = GameConstants.FearStateText[gc.FearEarned.NumberOfCards];
                            }
                            else
                            {
                                mainText = GameConstants.FearStateText[0];
                            }
                            requireClick = true;
                            noteText = "(click to flip Fear card)";
                            spriteName = "PhaseInvader";
                        }
                    }
                    break;
                case StateType.HighImmigration:
                    // The fourth invader slot holds the high-immigration cards; its banner appears
                    // only when the slot is not empty.
                    LocationController highImmigrationSlot = gc.InvaderCardSlots.Skip(3).First();
                    if (highImmigrationSlot.NumberOfCards > 0)
                    {
                        string landsText = GetInvaderLandsText(highImmigrationSlot);
                        mainText = $"High Immigration: The Invaders build in the {landsText}...";
                        spriteName = "PhaseInvaderEngland";
                    }
                    break;
                case StateType.Ravage:
                    if (gc.RavageSlot.NumberOfCards > 0)
                    {
                        string landsText = GetInvaderLandsText(gc.RavageSlot);
                        mainText = $"The Invaders ravage in the {landsText}...";
                        spriteName = "PhaseInvader";
                    }
                    break;
                case StateType.Build:
                    if (gc.BuildSlot.NumberOfCards > 0)
                    {
                        string landsText = GetInvaderLandsText(gc.BuildSlot);
                        mainText = $"The Invaders build in the {landsText}...";
                        spriteName = "PhaseInvader";
                    }
                    break;
                case StateType.Explore:
                    // Explore always shows a banner and waits for a click to flip the card.
                    mainText = "The Invaders explore...";
                    noteText = "(click to flip Invader card)";
                    requireClick = true;
                    spriteName = "PhaseInvader";
                    break;
                case StateType.SlowPower:
                    mainText = "";
                    headingText = "";
                    spriteName = "PhaseSlow";
                    break;
                case StateType.TimePasses:
                    mainText = "The months and years go by as they always have...";
                    spriteName = "PhaseTime";
                    break;
            }
            return mainText;
        }

        private string GetInvaderLandsText(LocationController location)
		{
            // Every card in the slot is cast to InvaderCardController, and their land types are
            // merged without duplicates. Two cards naming the same land type list it once.
            return location.CardControllers.Cast<InvaderCardController>().SelectMany(c => c.LandTypes).Distinct().Select(t => GameConstants.LandText[t]).ToCommaList();
        }
	}
}
