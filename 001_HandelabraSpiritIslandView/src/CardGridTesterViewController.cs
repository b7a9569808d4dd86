/*
 * Builds a scrollable grid showing every card of one chosen category in one chosen view style, for
 * checking card layouts side by side. Start restores the three dropdown choices from saved
 * preferences and then calls PopulateCards, which clears the grid, saves the current choices,
 * sizes the grid cells for the view style and fills the grid for the chosen category. Power cards
 * are looked up through one GameController shared by the whole pass. Invader, terror, scenario and
 * adversary cards are wrapped in standalone controllers built with no game controller. Each spirit
 * gets its own one-spirit game so its panel can be prepared before display.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.Engine.Model.Definitions;

namespace Handelabra.SpiritIsland.View
{
    public class CardGridTesterViewController : MonoBehaviour
    {
        public UnityEngine.UI.GridLayoutGroup Grid;

        public ScrollRect ScrollView;

        public TMP_Dropdown CardTypeDropdown;

        public TMP_Dropdown PlayerCardTypeDropdown;

        public TMP_Dropdown CardViewTypeDropdown;

        public FullCardPanel FullCardPanel;

        public TextMeshProUGUI LabelCellPrefab;

        /// <summary>
        /// Stays false until Start has restored all three dropdowns, so any call to PopulateCards
        /// before then returns early instead of drawing, and saving, half-restored choices.
        /// </summary>
        private bool _allowPopulate = false;

        // Start is called before the first frame update
        void Start()
        {
            // Each saved value falls back to the dropdown's current value when nothing was stored
            // yet.
            CardTypeDropdown.value = PlayerPrefsX.GetInt("CardGridTesterCardType", CardTypeDropdown.value);
            PlayerCardTypeDropdown.value = PlayerPrefsX.GetInt("CardGridTesterPlayerCardType", PlayerCardTypeDropdown.value);
            CardViewTypeDropdown.value = PlayerPrefsX.GetInt("CardGridTesterCardViewType", CardViewTypeDropdown.value);

            _allowPopulate = true;

            PopulateCards();
        }

        // Update is called once per frame
        void Update()
        {

        }

        public void PopulateCards()
        {
            if (!_allowPopulate)
            {
                return;
            }

            // Cells from the previous selection are removed first, so repeated calls replace the
            // grid rather than append to it.
            Grid.transform.DestroyAllChildren();

            PlayerPrefsX.SetInt("CardGridTesterCardType", CardTypeDropdown.value);
            PlayerPrefsX.SetInt("CardGridTesterPlayerCardType", PlayerCardTypeDropdown.value);
            PlayerPrefsX.SetInt("CardGridTesterCardViewType", CardViewTypeDropdown.value);

            // The dropdown's option index is cast straight to the enum, so the option order must
            // match the CardViewType order.
            CardViewFactory.CardViewType cardViewType = (CardViewFactory.CardViewType)CardViewTypeDropdown.value;

            Vector2 cellSize = Grid.cellSize;
            Vector2 spacing = Grid.spacing;
            RectOffset padding = Grid.padding;
            // View types not listed here keep the grid's current cell size, spacing and padding.
            switch (cardViewType)
            {
                case CardViewFactory.CardViewType.FullCardFront:
                case CardViewFactory.CardViewType.FullCardBack:
                    cellSize = new Vector2(500, 700);
                    spacing = new Vector2(5, 5);
                    padding = new RectOffset(5, 5, 5, 5);
                    break;
                case CardViewFactory.CardViewType.SmallCardFront:
                case CardViewFactory.CardViewType.SmallCardBack:
                    cellSize = new Vector2(100, 100);
                    spacing = new Vector2(15, 15);
                    padding = new RectOffset(15, 5, 15, 5);
                    break;
            }

            Grid.cellSize = cellSize;
            Grid.spacing = spacing;
            Grid.padding = padding;

            // One controller built over all balanced boards and all available spirits serves every
            // power card lookup in cases 1 to 3; the other cases build their own controllers.
            GameController gc = new GameController(new Engine.Model.Game(GameConstants.AvailableBalancedBoards, null, Engine.Constants.AvailableSpiritIdentifiers, null, null, null, null, null, null, null, null, null, null, null, null));

            switch (CardTypeDropdown.value)
            {
                // Cases 0 and 4 add no cells, so the grid is left empty after the clear above.
                case 0:
                    break;
                case 1:
                    foreach (string spiritIdentifier in Engine.Constants.AvailableSpiritIdentifiers)
                    {
                        SpiritDefinition spiritDefinition = DefinitionCache.FindDefinitionByIdentifier<SpiritDefinition>(spiritIdentifier);
                        // Each spirit's unique power cards follow a label cell with the spirit's
                        // short title, so the labels act as section headers inside the grid flow.
                        TextMeshProUGUI label = Instantiate(LabelCellPrefab, Grid.transform);
                        label.text = spiritDefinition.ShortTitle;
                        // The label is activated explicitly, so it still shows when the prefab
                        // itself is inactive.
                        label.gameObject.SetActive(true);

                        foreach (string cardIdentifier in spiritDefinition.UniquePowerCardIdentifiers)
                        {
                            AddPowerCardView(cardIdentifier, cardViewType, gc);
                        }
                    }
                    break;
                case 2:
                    foreach (string cardIdentifier in Engine.Constants.AvailableMinorPowerCardIdentifiers)
                    {
                        AddPowerCardView(cardIdentifier, cardViewType, gc);
                    }
                    break;
                case 3:
                    foreach (string cardIdentifier in Engine.Constants.AvailableMajorPowerCardIdentifiers)
                    {
                        AddPowerCardView(cardIdentifier, cardViewType, gc);
                    }
                    break;
                case 4:
                    break;
                case 5:
                    foreach (string invaderCardIdentifier in Engine.Constants.AvailableInvaderCardIdentifiers)
                    {
                        AddInvaderCardView(invaderCardIdentifier, cardViewType);
                    }
                    break;
                case 6:
                    // Spirit panels need wider cells than the sizing from the view type; only the
                    // cell size is overridden, and the spacing and padding set above stay.
                    Grid.cellSize = new Vector2(900, 600);
                    foreach (string spiritIdentifier in Engine.Constants.AvailableSpiritIdentifiers)
                    {
                        AddSpiritView(spiritIdentifier, cardViewType);
                    }
                    break;
                case 7:
                    foreach (string thresholdCardIdentifier in Engine.Constants.AvailableTerrorLevelCardIdentifiers)
                    {
                        AddTerrorCardView(thresholdCardIdentifier, cardViewType);
                    }
                    break;
                case 8:
                    // Scenario cards use the same wide 900 by 600 cell as spirit panels.
                    Grid.cellSize = new Vector2(900, 600);
                    foreach (string scenarioIdentifier in Engine.Constants.AvailableScenarioIdentifiers)
                    {
                        AddScenarioCardView(scenarioIdentifier, cardViewType);
                    }
                    break;
                case 9:
                    Grid.cellSize = new Vector2(900, 600);
                    foreach (string adversaryIdentifier in Engine.Constants.AvailableAdversaryIdentifiers)
                    {
                        AddAdversaryCardView(adversaryIdentifier, cardViewType);
                    }
                    break;
            }
        }

        private void AddPowerCardView(string identifier, CardViewFactory.CardViewType cardViewType, GameController gc)
        {
            CardController powerCardController = gc.FindCardController(identifier);
            CreateCardView(powerCardController, cardViewType);
        }

        private void AddInvaderCardView(string identifier, CardViewFactory.CardViewType cardViewType)
        {
            InvaderCard invaderCard = new InvaderCard(DefinitionCache.FindDefinitionByIdentifier<InvaderCardDefinition>(identifier));
            InvaderCardController invaderCardController = new InvaderCardController(null, invaderCard);
            CreateCardView(invaderCardController, cardViewType);
        }

        private void AddSpiritView(string identifier, CardViewFactory.CardViewType cardViewType)
        {
            // A separate one-board game holding only this spirit makes First() return exactly this
            // spirit's controller.
            GameController gc = new GameController(new Engine.Model.Game(new string[] { "A" }, null, new[] { identifier }, null, null, null, null, null, null, null, null, null, null, null, null));
            SpiritController spiritController = gc.SpiritControllers.First();

            // Clear the spirt
            foreach (PresenceTrackNode presenceTrackNode in spiritController.Spirit.PresenceTrackNodes)
            {
                if (presenceTrackNode.Presence.Any())
                {
                    // The pieces are copied with ToList before removal, so the Presence collection
                    // is not changed while it is being passed in.
                    presenceTrackNode.RemovePieces(presenceTrackNode.Presence.ToList());
                }
            }

            // Create some elements
            var elements = Enum.GetValues(typeof(ElementType)) as IEnumerable<ElementType>;
            // Every element is raised by 10, so the spirit panel shows a value for each element
            // type.
            foreach (ElementType element in elements)
            {
                spiritController.Spirit.AdjustElement(element, 10);
            }

            CardViewFactory.CreateSpiritView(gc.SpiritControllers.First(), cardViewType, Grid.transform, null, false);
        }

        private void AddTerrorCardView(string identifier, CardViewFactory.CardViewType cardViewType)
        {
            TerrorLevelCard card = new TerrorLevelCard(DefinitionCache.FindDefinitionByIdentifier<TerrorLevelCardDefinition>(identifier));
            TerrorLevelCardController cardController = new TerrorLevelCardController(null, card);
            CreateCardView(cardController, cardViewType);
        }

        private void AddScenarioCardView(string identifier, CardViewFactory.CardViewType cardViewType)
        {
            Scenario card = new Scenario(DefinitionCache.FindDefinitionByIdentifier<ScenarioDefinition>(identifier));
            ScenarioController cardController = new ScenarioController(null, card);
            CreateCardView(cardController, cardViewType);
        }

        private void AddAdversaryCardView(string identifier, CardViewFactory.CardViewType cardViewType)
        {
            Adversary card = new Adversary(DefinitionCache.FindDefinitionByIdentifier<AdversaryDefinition>(identifier), null);
            AdversaryController cardController = new AdversaryController(null, card);
            CreateCardView(cardController, cardViewType);
        }

        /// <summary>
        /// Views are parented to the grid, so the GridLayoutGroup places each one in the next cell.
        /// </summary>
        private CardView CreateCardView(CardController cc, CardViewFactory.CardViewType cardViewType)
        {
            return CardViewFactory.CreateCardView(cc, cardViewType, Grid.transform);
        }
    }
}
