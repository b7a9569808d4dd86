/*
 * A browsable catalog of game cards, paged by section. Start builds a flat page list, with one
 * page per spirit followed by single pages for power cards, other cards and adversaries/scenarios,
 * and configures the four index buttons to match. ChangePage and ShowSection both go through
 * ShowPage, which records the current index, activates the matching panel and sets each button's
 * progress. Card panels are filled only on first visit: throwaway GameController instances supply
 * the card controllers, and a coroutine then creates one card view per frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.Engine.Model.Definitions;

namespace Handelabra.SpiritIsland.View
{
    public class CardBrowserViewController : ViewController
    {
        public SpiritView SpiritView;
        public LocationView PowerCardsView;
        public LocationView OtherCardsView;
        public LocationView AdversariesScenariosView;
        public CardBrowserIndexButton[] Buttons;
        public GameObject[] Panels;
        public FullCardPanel FullCardPanel;

        private int _pageIndex;
        /// <summary>
        /// Each entry pairs a section key with a spirit identifier for spirit pages, or with null
        /// for the single-page sections; list order is paging order.
        /// </summary>
        private List<KeyValuePair<string, string>> _pages = new List<KeyValuePair<string, string>>();
        private const string SpiritPage = "Spirit";
        private const string PowerCardPage = "PowerCard";
        private const string OtherCardPage = "OtherCard";
        private const string AdversaryScenarioPage = "AdversaryScenario";


        private void Start()
        {
            _pages.AddRange(GameConstants.AvailableSpirits.Select(i => new KeyValuePair<string, string>(SpiritPage, i)));
            // At this point the list holds only spirit pages, so its count is the spirit section's
            // page total; Buttons needs at least four entries in this order.
            Buttons[0].Configure(SpiritPage, _pages.Count);
            _pages.Add(new KeyValuePair<string, string>(PowerCardPage, null));
            Buttons[1].Configure(PowerCardPage, 1);
            _pages.Add(new KeyValuePair<string, string>(OtherCardPage, null));
            Buttons[2].Configure(OtherCardPage, 1);
            _pages.Add(new KeyValuePair<string, string>(AdversaryScenarioPage, null));
            Buttons[3].Configure(AdversaryScenarioPage, 1);
            ShowPage(0);
        }

        private void Update()
        {
        }

        public void ChangePage(int offset)
        {
            int newIndex = _pageIndex + offset;
            // Wraps to the opposite end instead of using modulo: with six pages, index 0 plus -1
            // becomes 5, and any overshoot past the end lands on 0.
            if (newIndex < 0)
            {
                newIndex = _pages.Count - 1;
            }
            else if (newIndex >= _pages.Count)
            {
                newIndex = 0;
            }
            ShowPage(newIndex);
        }

        private void ShowPage(int index)
        {
            _pageIndex = index;
            var kvp = _pages[index];
            switch (kvp.Key)
            {
                case SpiritPage:
                    ShowSpirit(kvp.Value);
                    break;
                case PowerCardPage:
                    ShowPowerCards();
                    break;
                case OtherCardPage:
                    ShowOtherCards();
                    break;
                case AdversaryScenarioPage:
                    ShowAdversariesScenarios();
                    break;
            }

            for (int i = 0; i < Buttons.Length; i++)
            {
                var button = Buttons[i];
                int page = 0;
                // Buttons for sections other than the current one are reset to 0. Spirit pages
                // start at index 0, so index+1 is the 1-based spirit number; for example, the
                // third spirit (index 2) fills its slider to 3.
                if (kvp.Key == button.SectionID)
                {
                    if (kvp.Key == SpiritPage)
                    {
                        page = index + 1;
                    }
                    else
                    {
                        page = 1;
                    }
                }
                button.UpdateProgress(page);
            }
        }

        private void HideAllPanels()
        {
            for (int i = 0; i < Panels.Length; i++)
            {
                Panels[i].SetActive(false);
            }
        }

        private void ShowSpirit(string identifier)
        {
            HideAllPanels();
            SpiritView.gameObject.SetActive(true);
            // A minimal game with the first balanced board and only this spirit is built just to
            // obtain its SpiritController; the spirit is also passed as a progression spirit when
            // it appears in AvailableProgressionSpirits.
            var balancedBoard = GameConstants.AvailableBalancedBoards.Take(1);
            var spirits = new[] { identifier };
            IEnumerable<string> progressiveSpirits = null;
            if (GameConstants.AvailableProgressionSpirits.Contains(identifier))
            {
                progressiveSpirits = spirits;
            }
            var controller = new GameController(new Game(balancedBoard, null, spirits, null, progressiveSpirits)).SpiritControllers.First();
            NavigationBar.SetTitle(controller.Title);
            SpiritView.Configure(controller, FullCardPanel, null);
        }

        private void ShowPowerCards()
        {
            HideAllPanels();
            PowerCardsView.gameObject.SetActive(true);
            NavigationBar.SetTitle("Power Cards");
            // Cards are built only while the panel has no card views, so later visits simply
            // reshow the populated panel.
            if (PowerCardsView.CardParent.childCount == 0)
            {
                // A game with one board and one spirit supplies the minor and major power decks;
                // minor cards come first, and each deck is sorted by title.
                var controller = new GameController(new Game(GameConstants.AvailableBalancedBoards.Take(1), null, GameConstants.AvailableSpirits.Take(1)));
                var minorCards = controller.MinorPowerDeck.CardControllers.OrderBy(c => c.Title);
                var majorCards = controller.MajorPowerDeck.CardControllers.OrderBy(c => c.Title);
                var cards = minorCards.Concat(majorCards);
                foreach (var card in cards)
                {
                    // Each card is flipped here, before ShowCards enumerates the query again to
                    // create the views.
                    card.Card.SetFlipped(true);
                }
                StartCoroutine(ShowCards(PowerCardsView, cards.Cast<CardController>()));
            }
        }

        private void ShowOtherCards()
        {
            HideAllPanels();
            OtherCardsView.gameObject.SetActive(true);
            NavigationBar.SetTitle("Other Cards");
            if (OtherCardsView.CardParent.childCount == 0)
            {
                // Card order is blight, then fear, then terror level, then invader.
                List<CardController> cardControllers = new List<CardController>();
                foreach (string cardID in Constants.AvailableBlightCardIdentifiers)
                {
                    // Each blight card gets its own game, created with that card's identifier, to
                    // obtain a BlightCardController for it.
                    BlightCardController cc = new GameController(new Game(GameConstants.AvailableBalancedBoards.Take(1), null, GameConstants.AvailableSpirits.Take(1), cardID)).BlightCardController;
                    cc.BlightCard.SetFlipped(true);
                    cardControllers.Add(cc);
                }
                foreach (string cardID in Constants.AvailableFearCardIdentifiers)
                {
                    // Fear and invader cards are built straight from their definitions, with no
                    // game controller passed to the factory.
                    FearCard card = new FearCard(DefinitionCache.FindDefinitionByIdentifier<FearCardDefinition>(cardID));
                    FearCardController cc = CardControllerFactory.CreateFearCardController(null, card);
                    cardControllers.Add(cc);
                }
                {
                    GameController gc = new GameController(new Game(GameConstants.AvailableBalancedBoards.Take(1), null, GameConstants.AvailableSpirits.Take(1)));
                    // Terror level card controllers come from a single game, in the reverse of the
                    // order FindCardControllers returns them.
                    cardControllers.AddRange(gc.FindCardControllers(c => c is TerrorLevelCardController).Reverse());
                }
                foreach (string cardID in Constants.AvailableInvaderCardIdentifiers)
                {
                    InvaderCard card = new InvaderCard(DefinitionCache.FindDefinitionByIdentifier<InvaderCardDefinition>(cardID));
                    CardController cc = CardControllerFactory.CreateCardController(null, card);
                    cardControllers.Add(cc);
                }
                StartCoroutine(ShowCards(OtherCardsView, cardControllers));
            }
        }

        private void ShowAdversariesScenarios()
        {
            HideAllPanels();
            AdversariesScenariosView.gameObject.SetActive(true);
            NavigationBar.SetTitle("Adversaries & Scenarios");
            if (AdversariesScenariosView.CardParent.childCount == 0)
            {
                List<CardController> advCardControllers = new List<CardController>();
                foreach (string advID in GameConstants.AvailableAdversaries)
                {
                    // One game is built per adversary, with the identifier in the adversary
                    // argument position, only to read its AdversaryController; scenarios below do
                    // the same using the scenario argument.
                    var controller = new GameController(new Game(GameConstants.AvailableBalancedBoards.Take(1), null, GameConstants.AvailableSpirits.Take(1), null, null, advID));
                    advCardControllers.Add(controller.AdversaryController);
                }

                List<CardController> scenCardControllers = new List<CardController>();
                foreach (string scenID in GameConstants.AvailableScenarios)
                {
                    var controller = new GameController(new Game(GameConstants.AvailableBalancedBoards.Take(1), null, GameConstants.AvailableSpirits.Take(1), null, null, null, null, scenID));
                    scenCardControllers.Add(controller.ScenarioController);
                }
                // Adversaries are listed before scenarios.
                StartCoroutine(ShowCards(AdversariesScenariosView, advCardControllers.Concat(scenCardControllers)));
            }
        }

        /// <summary>
        /// Creates one card view per frame by yielding after each, so long lists appear
        /// progressively rather than in one blocking frame.
        /// </summary>
        private IEnumerator ShowCards(LocationView locationView, IEnumerable<CardController> cards)
        {
            foreach (var cc in cards)
            {
                var cardViewType = locationView.CardViewType;
                if (cc is BlightCardController)
                {
                    // Blight cards override the view's default type and show as small card backs.
                    cardViewType = CardViewFactory.CardViewType.SmallCardBack;
                }

                // The lambda ignores its argument and hands every view the full sequence being
                // shown.
                locationView.CreateCardView(cc, cardViewType, _ => cards);
                yield return null;
            }
        }

        public void ShowSection(string section)
        {
            // Selects the first page of the named section, so the spirit section opens on its
            // first spirit; an unknown key leaves the current page unchanged.
            for (int i = 0; i < _pages.Count; i++)
            {
                var kvp = _pages.ElementAt(i);
                if (section == kvp.Key)
                {
                    ShowPage(i);
                    break;
                }
            }
        }
    }
}
