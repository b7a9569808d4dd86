/*
 * Runs a short story-style wizard that picks the player count, a spirit complexity and, for
 * non-beginners, an adversary, then sets up a random island. Each step clears the buttons and adds
 * new ones whose GameObject names carry the choice. The step's callback reads that choice into a
 * field and moves on to the next step. Finish combines the stored fields into random boards and
 * spirits and passes them to NewGameViewController.
 */
using UnityEngine;
using TMPro;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model.Definitions;
using Handelabra.SpiritIsland.Engine;
using System;
using UnityEngine.UI;
using UnityEngine.U2D;

namespace Handelabra.SpiritIsland.View
{
	public class NewGameStoryPanel : MonoBehaviour
	{
		public Transform ButtonParent;
		public NewGameStoryButton ButtonPrefab;
		public TextMeshProUGUI DescriptionLabel;
		public NewGameViewController NewGameViewController;
		public Image PanelImage;
		public SpriteAtlas SpriteAtlas;

		/// <summary>
		/// Set in the first step; it sets how many boards and spirits Finish picks.
		/// </summary>
		int _numPlayers;
		/// <summary>
		/// Null means any complexity.
		/// </summary>
		Complexity? _complexity;
		string _adversaryIdentifier;

		public void Clear()
		{
			ButtonParent.DestroyAllChildren();
		}

		public void Show()
		{
			this.gameObject.SetActive(true);
			ShowNumPlayers();
		}

		void ShowNumPlayers()
		{
			Clear();

			Action<NewGameStoryButton> callback = (NewGameStoryButton button) => {
				// The buttons are added in order for 1 to 4 players, so sibling index 0 gives one
				// player and index 3 gives four.
				int index = button.transform.GetSiblingIndex();
				_numPlayers = index + 1;
				ShowComplexity();
			};

			SetDescription("Our story begins with an island. Long before humans ever knew it, the island was there. It was...");
			SetPanelImage("NumPlayers");
			AddButton("fairly small.", "one board & spirit", 1, callback, "Button1Land");
			AddButton("of average size.", "two boards & spirits", 2, callback, "Button2Lands");
			AddButton("fairly large.", "three boards & spirits", 3, callback, "Button3Lands");
			AddButton("quite large.", "four boards & spirits", 4, callback, "Button4Lands");
		}

		void ShowComplexity()
		{
			Clear();

			Action<NewGameStoryButton> callback = (NewGameStoryButton button) => {
				_complexity = null;

				Complexity id;
				// Button names come from the enum's ToString, so Low, Moderate and High parse; the
				// any-complexity button has an empty name, fails to parse and leaves null.
				if (Enum.TryParse(button.name, out id))
				{
					Debug.Log($"Complexity: {id}");
					_complexity = id;
				}

				// Beginners skip the adversary step, so _adversaryIdentifier keeps whatever an
				// earlier choice stored, or null.
				if (GameConstants.GetPlayerExperienceLevel() == PlayerExperienceLevel.Beginner)
				{
					Finish();
				}
				else
				{
					ShowAdversary();
				}
			};

			string spiritText = _numPlayers == 1 ? "Spirit was" : "Spirits were";

			SetDescription($"When the Invaders came, only {_numPlayers} {spiritText} able to fight. They were...");
			SetPanelImage("Complexity");
			AddButton("straightforward in their ways.", "low complexity", Complexity.Low, callback, "ButtonLowComplexity");
			AddButton("not always easy to understand.", "moderate complexity", Complexity.Moderate,callback, "ButtonModerateComplexity");
			AddButton("often inscrutable.", "high complexity", Complexity.High, callback, "ButtonHighComplexity");
			AddButton("varied and diverse.", "any complexity", "", callback, "ButtonAnyComplexity");
		}

		void ShowAdversary()
		{
			Clear();

			Action<NewGameStoryButton> callback = (NewGameStoryButton button) => {

				_adversaryIdentifier = button.name;

				Finish();
			};

			SetDescription("The first sign of the Invaders were the flags of their ships rising over the horizon. To the Dahan, they looked like...");
			SetPanelImage("Adversary");
			// This button's empty name is what gets passed on to SetAdversary.
			AddButton("nothing they could describe.", "no adversary", "", callback, "ButtonAdversaryBlank");
			AddButton("giant black eagles.", "Brandenburg-Prussia", "TheKingdomOfBrandenburgPrussia", callback, "ButtonPrussia");
			AddButton("flashes of a red sunrise.", "England", "TheKingdomOfEngland", callback, "ButtonEngland");
			AddButton("sunlight off dark water.", "Sweden", "TheKingdomOfSweden", callback, "ButtonSweden");
		}

		void Finish()
		{
			// The seed is the current UTC file time cast to int, which keeps only its low 32 bits.
			System.Random prng = new System.Random((int)System.DateTime.Now.ToFileTimeUtc());

			var randomBoards = GameConstants.AvailableBalancedBoards.TakeRandom(_numPlayers, prng);

			var availableSpirits = GameConstants.AvailableSpirits.Select(s => DefinitionCache.FindDefinitionByIdentifier<SpiritDefinition>(s));
			var filteredSpirits = availableSpirits;

			if (_complexity.HasValue)
			{
				filteredSpirits = availableSpirits.Where(s => s.Complexity == _complexity);

				// If too few spirits match, the shortfall comes from the complexity value one
				// below; for example, 3 players with 2 matching spirits adds 1 random spirit of
				// the next lower value.
				if (filteredSpirits.Count() < _numPlayers)
				{
					var additionalRandomSpirits = availableSpirits.Where(s => s.Complexity == _complexity - 1)
						.TakeRandom(_numPlayers - filteredSpirits.Count(), prng).ToList();

					filteredSpirits = filteredSpirits.Concat(additionalRandomSpirits);
				}
			}

			var randomSpirits = filteredSpirits.TakeRandom(_numPlayers, prng).Select(s => s.Identifier);

			NewGameViewController.SetupDefaultIsland(false, randomBoards.ToList(), randomSpirits.ToList(), _complexity, null);

			NewGameViewController.SetAdversary(_adversaryIdentifier);

			this.gameObject.SetActive(false);
		}

		void SetDescription(string text)
		{
			DescriptionLabel.text = text;
		}

		void SetPanelImage(string id)
		{
			PanelImage.sprite = SpriteAtlas.GetSprite($"StoryParchment{id}");
		}

		void AddButton(string buttonText, string infoText, object buttonName, Action<NewGameStoryButton> callback, string buttonSprite = null)
		{
			NewGameStoryButton button = Instantiate(ButtonPrefab, ButtonParent);
			button.Configure(buttonText, infoText, callback);
			// The name is the choice value's ToString, which the step callbacks read back.
			button.name = buttonName.ToString();
			if (buttonSprite != null)
			{
				button.Image.sprite = SpriteAtlas.GetSprite(buttonSprite);
			}
		}
	}
}
