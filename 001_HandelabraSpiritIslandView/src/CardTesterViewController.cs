/*
 * Shows a single card or spirit, named by an identifier typed into a field, as a full view and,
 * for most cards, also as a small view. Start routes engine log messages to the Unity console,
 * restores the last identifier and side, and draws immediately only when the front side is
 * selected. CreateCard clears any earlier views, builds a game around the identifier, and tries it
 * first as a card and then as a spirit. The identifier and side are saved only when one of those
 * lookups succeeds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.View
{
    public class CardTesterViewController : MonoBehaviour
    {
        public InputField IdentifierField;

        public Toggle FrontSideToggle;

        public Transform FullCardViewParent;

        public Transform SmallCardViewParent;

        /// <summary>
        /// Each of these three views is set by CreateCard and destroyed and nulled by Clear, so
        /// every call starts with no views left over.
        /// </summary>
        private CardView _fullCardView;

        private CardView _smallCardView;

        private SpiritView _spiritView;

        // Start is called before the first frame update
        void Start()
        {
            // Engine log output is forwarded with a prefix, so engine messages can be told apart
            // from view messages in the console.
            Log.DebugDelegate += EngineLogDebugHandler;
            Log.WarningDelegate += EngineLogWarningHandler;
            Log.ErrorDelegate += EngineLogErrorHandler;

            IdentifierField.text = PlayerPrefsX.GetString("CardTesterIdentifier");
            FrontSideToggle.isOn = PlayerPrefsX.GetBool("CardTesterFrontSide", true);

            // When the saved side is the back, nothing is drawn until CreateCard is called again.
            if (FrontSideToggle.isOn)
            {
                CreateCard();
            }
        }

        private void EngineLogDebugHandler(string message)
        {
            Debug.Log("ENGINE DEBUG: " + message);
        }

        private void EngineLogWarningHandler(string message)
        {
            Debug.LogWarning("ENGINE WARNING: " + message);
        }

        private void EngineLogErrorHandler(string message)
        {
            Debug.LogError("ENGINE ERROR: " + message);
        }

        private void Clear()
        {
            if (_fullCardView != null)
            {
                Destroy(_fullCardView.gameObject);
                _fullCardView = null;
            }
            if (_smallCardView != null)
            {
                Destroy(_smallCardView.gameObject);
                _smallCardView = null;
            }
            if (_spiritView != null)
            {
                Destroy(_spiritView.gameObject);
                _spiritView = null;
            }
        }

        public void CreateCard()
        {
            // Clear out the last card
            Clear();

            string identifier = IdentifierField.text;

            string[] spiritIdentifiers = new string[] { identifier };

            List<string> characterIdentifiers = new List<string>();
            // The list holds one "A" entry for each available spirit, so its length tracks
            // AvailableSpiritIdentifiers.
            for (int i = 0; i < Engine.Constants.AvailableSpiritIdentifiers.Length; i++)
            {
                characterIdentifiers.Add("A");
            }

            // The typed identifier is passed in several constructor positions and as the single
            // entry of spiritIdentifiers, and the lookups below then try it as a card and as a
            // spirit.
            GameController gc = new GameController(new Engine.Model.Game(characterIdentifiers, null, Engine.Constants.AvailableSpiritIdentifiers, identifier, null, identifier, null, identifier, null, spiritIdentifiers, null, null, null, null, null));

            // Card Controllers
            CardController cardController = gc.FindCardController(identifier);

            // Spirit Controllers
            SpiritController spiritController = gc.FindSpiritController(identifier);

            // CardViewType
            CardViewFactory.CardViewType cardViewType = FrontSideToggle.isOn ? CardViewFactory.CardViewType.FullCardFront : CardViewFactory.CardViewType.FullCardBack;

            bool shouldSavePreferences = false;

            // A card match takes precedence, and the spirit lookup is used only when no card
            // controller was found.
            if (cardController != null)
            {
                Debug.Log("Card: " + cardController.Identifier);
                shouldSavePreferences = true;
                // The card's flipped state is set to match the toggle before the views are built,
                // so they render the requested side.
                cardController.Card.SetFlipped(!FrontSideToggle.isOn);
                _fullCardView = CardViewFactory.CreateCardView(cardController, cardViewType, FullCardViewParent);
                // Scenario controllers get only the full view; every other card also gets a small
                // view in the matching front or back style.
                if (!(cardController is ScenarioController))
                {
                    CardViewFactory.CardViewType smallCardViewType = FrontSideToggle.isOn ? CardViewFactory.CardViewType.SmallCardFront : CardViewFactory.CardViewType.SmallCardBack;
                    _smallCardView = CardViewFactory.CreateCardView(cardController, smallCardViewType, SmallCardViewParent);
                }
            }
            else if (spiritController != null)
            {
                Debug.Log(string.Format("Spirit: {0}", spiritController));
                shouldSavePreferences = true;
                _spiritView = CardViewFactory.CreateSpiritView(spiritController, cardViewType, FullCardViewParent, null, true);
            }
            else
            {
                Debug.LogWarning("Could not find card or spirit: " + identifier);
                // On a miss, every known card identifier is logged to help find the right
                // spelling.
                Debug.LogWarning("Cards: " + gc.CardControllers.Select(c => c.Identifier).ToRecursiveString(", "));
            }

            // Saving only after a successful lookup keeps a mistyped identifier from being
            // restored on the next start.
            if (shouldSavePreferences)
            {
                PlayerPrefsX.SetString("CardTesterIdentifier", IdentifierField.text);
                PlayerPrefsX.SetBool("CardTesterFrontSide", FrontSideToggle.isOn);
            }
        }

        public void DestroyClicked()
        {
        }

        public void TutorialClicked()
        {
            // Only the small view has tutorial effects triggered here, and nothing happens when no
            // small view exists.
            if (_smallCardView != null)
            {
                _smallCardView.ShowTutorialEffects(true);
            }
        }
    }
}
