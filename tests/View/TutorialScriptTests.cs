using System;
using System.IO;
using System.Linq;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.View;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Handelabra.SpiritIsland.Tests.View
{
    /// <summary>
    /// The tutorial's script as shipped with the view, and the fixed decks the tutorial game uses.
    /// </summary>
    [Collection("View")]
    public class TutorialScriptTests
    {
        public TutorialScriptTests(PersistentDataFolder folder)
        {
            folder.Clear();
        }

        private static TutorialPopupView NewPopupView()
        {
            TutorialPopupView view = new GameObject("Popup", typeof(RectTransform)).AddComponent<TutorialPopupView>();
            view.RectTransform = (RectTransform)view.transform;
            view.Label = view.gameObject.AddComponent<TextMeshProUGUI>();
            view.CanvasGroup = view.gameObject.AddComponent<CanvasGroup>();
            view.NextButton = new GameObject("Next").AddComponent<Button>();
            view.gameObject.SetActive(false);
            return view;
        }

        /// <summary>
        /// The tutorial game holds the fixed invader and fear cards; the shipped script loads into
        /// the tutorial manager, which shows the popup of the game's first state; a
        /// post-tutorial hint is picked by its action and reason.
        /// </summary>
        [Fact]
        public void ScriptLoadsAndPicksPopupForState()
        {
            GameController gc = ViewGames.NewStartedGame(c => c.ConfigureForTutorial());
            Assert.Empty(GameConstants.TutorialInvaderDeckOrder.Except(gc.Game.ExploreSlot.Cards.Select(c => c.Identifier)));
            Assert.Empty(GameConstants.TutorialFearDeckOrder.Except(gc.Game.FearDeck.Cards.Select(c => c.Identifier)));

            string script = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "TutorialData.json"));
            TutorialManager manager = new GameObject("TutorialManager").AddComponent<TutorialManager>();
            manager.TutorialPanel = new GameObject("TutorialPanel").AddComponent<TutorialPanel>();
            manager.TutorialPanel.PopupPanel = NewPopupView();
            manager.TutorialPanel.ModalPopupPanel = NewPopupView();
            manager.TutorialData = new TextAsset(script);
            manager.EnableTutorial(true);

            Assert.True(manager.RunState(gc.StateController));
            StandInPlayerLoop.Tick();
            Assert.StartsWith("Your spirit starts with presence", manager.TutorialPanel.PopupPanel.Label.text);
            Assert.StartsWith("Stage III invader cards", new TutorialDataModel(script).GetPopup(null, "FlipCardAction", "StageIII").Text);
        }
    }
}
