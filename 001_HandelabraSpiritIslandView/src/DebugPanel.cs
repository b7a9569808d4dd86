/*
 * Provides debug buttons that push engine actions into a running game, such as fear, island
 * pieces, blight, elements and game over, plus a toggle that draws lines between adjacent lands.
 * Configure must hand it the GameController before any button is used. Each action runs as a
 * coroutine started on the GameViewController and waits for the engine's action coroutine. All
 * child buttons are disabled while it runs, and IsDoingAction is set, until it finishes. The
 * land-based actions read the target land identifier from the shared DebugInput field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.View
{
	public class DebugPanel : MonoBehaviour
	{
		public GameViewController GameViewController;

		[NonSerialized]
		private GameController GameController;

		public InputField DebugInput;

		/// <summary>
		/// True between the start and end of any debug action, mirroring the disabled state of the
		/// buttons.
		/// </summary>
		public bool IsDoingAction { get; private set; }

		private bool _showingAdjacency = false;

		/// <summary>
		/// Buttons are re-enabled whenever the panel is shown, so they come back usable even if the
		/// panel was hidden while an action was running.
		/// </summary>
		void OnEnable()
		{
			EnableButtons(true);
		}

		public void Configure(GameController gc)
		{
			GameController = gc;
		}

		public void GenerateFear(int amount)
		{
			Debug.Log("DebugPanel: GenerateFear " + amount);
			// Coroutines are started on the GameViewController, so their lifetime is tied to that
			// object rather than to this panel.
			GameViewController.StartCoroutine(GenerateFearCoroutine(amount));
		}

		private IEnumerator GenerateFearCoroutine(int amount)
		{
			EnableButtons(false);
			yield return GameViewController.StartCoroutine(GameController.GenerateFear(GameController.TerrorLevelCardController, amount, null));
			EnableButtons(true);
		}

		public void AddIslandPiece(string pieceType)
		{
			Debug.Log("DebugPanel: AddIslandPiece " + pieceType + " to " + DebugInput.text);

			// The button passes the piece type by enum name; Enum.Parse throws on a name that is
			// not an IslandPieceType member.
			IslandPieceType islandPieceType = (IslandPieceType)Enum.Parse(typeof(IslandPieceType), pieceType);
			GameViewController.StartCoroutine(AddIslandPieceCoroutine(islandPieceType));

		}

		private IEnumerator AddIslandPieceCoroutine(IslandPieceType pieceType)
		{
			EnableButtons(false);

			// The land identifier is trimmed and upper-cased before lookup, so an entry of " a1 "
			// is looked up as "A1".
			string landIdentifier = DebugInput.text.Trim().ToUpperInvariant() ;
			LandController landController = GameController.FindLandController(landIdentifier);
			if (landController != null)
			{
				// Exactly one piece of the given type is added to the single matched land.
				AddIslandPiecesAction addIslandPiecesAction = GameController.AddIslandPieces(null, pieceType, landController.ToEnumerable(), 1);
				yield return GameViewController.StartCoroutine(GameController.DoAction(addIslandPiecesAction));
			}
			else
			{
				Debug.LogWarning("Land not found: " + landIdentifier);
			}

			EnableButtons(true);
		}

		public void AddBlight()
		{
			Debug.Log("DebugPanel: AddBlight");
			GameViewController.StartCoroutine(AddBlightCoroutine());
		}

		private IEnumerator AddBlightCoroutine()
		{
			EnableButtons(false);

			string landIdentifier = DebugInput.text.Trim().ToUpperInvariant();
			LandController landController = GameController.FindLandController(landIdentifier);
			if (landController != null)
			{
				yield return GameViewController.StartCoroutine(GameController.AddBlight(null, landController));
			}
			else
			{
				Debug.LogWarning("Land not found: " + landIdentifier);
			}

			EnableButtons(true);
		}

		public void GainElements()
		{
			Debug.Log("DebugPanel: GainElements");
			GameViewController.StartCoroutine(GainElementsCoroutine());
		}

		private IEnumerator GainElementsCoroutine()
		{
			EnableButtons(false);

			var elements = Enum.GetValues(typeof(ElementType)) as IEnumerable<ElementType>;

			// Each spirit gets every element type in turn, and the next spirit waits until the
			// previous spirit's action has finished.
			foreach (SpiritController spiritController in GameController.SpiritControllers)
			{
				GainElementsAction gainElementsAction = GameController.GainElements(null, spiritController, elements);
				yield return GameViewController.StartCoroutine(GameController.DoAction(gainElementsAction));
			}

			EnableButtons(true);
		}

		public void Win()
		{
			// The input field may name a specific ending; text that does not parse as an
			// EndingResult falls back to a plain scenario win.
			if (!Enum.TryParse<EndingResult>(DebugInput.text, out EndingResult endingResult))
			{
				endingResult = EndingResult.WinScenario;
			}

			GameViewController.StartCoroutine(GameOverCoroutine(endingResult));
		}

		public void Lose()
		{
			// As in Win, unparsed text falls back to a plain scenario loss.
			if (!Enum.TryParse<EndingResult>(DebugInput.text, out EndingResult endingResult))
			{
				endingResult = EndingResult.LoseScenario;
			}

			GameViewController.StartCoroutine(GameOverCoroutine(endingResult));
		}

		private IEnumerator GameOverCoroutine(EndingResult endingResult)
		{
			EnableButtons(false);

			GameOverAction gameOverAction = GameController.GameOver(null, endingResult);
			yield return GameViewController.StartCoroutine(GameController.DoAction(gameOverAction));

			EnableButtons(true);
		}

		private void EnableButtons(bool isEnabled)
		{
			IsDoingAction = !isEnabled;
			// Both the button states and IsDoingAction change together here, so callers can check
			// either one to see whether an action is running.
			foreach (Button button in GetComponentsInChildren<Button>())
			{
				button.interactable = isEnabled;
			}
		}

		public void ShowAdjacency()
		{
			List<LandController> drawn = new List<LandController>();
			foreach (LandController landController in GameController.IslandController.LandControllers)
			{
				LandView landView = GameViewController.IslandView.FindLandView(landController);
				// Except is evaluated lazily, after drawn.Add below, so the result leaves out this
				// land and every land already handled, and each adjacent pair is logged and drawn
				// only once.
				var adjacentLands = GameController.IslandController.GetAdjacentLands(landController, landController).Except(drawn);

				drawn.Add(landController);

				Debug.Log($"{landController.Identifier} is next to " + adjacentLands.Select(l => l.Identifier).ToRecursiveString(", "));

				if (landView is LandView2D landView2D)
				{
					if (_showingAdjacency)
					{
						foreach (UILineRenderer lineRenderer in landView.GetComponentsInChildren<UILineRenderer>())
						{
							Destroy(lineRenderer.gameObject);
						}
					}
					else
					{
						foreach (LandController adjacentLand in adjacentLands)
						{
							var adjacentView = GameViewController.IslandView.FindLandView(adjacentLand);

							var content = GameViewController.IslandView.IslandScrollRect.ScrollRect.content;
							var newObj = new GameObject($"{landController.Identifier} - {adjacentLand.Identifier}", typeof(RectTransform));
							// The new object's local transform values are reset after parenting,
							// so the line's points map directly into the content's local space.
							newObj.transform.SetParent(content);
							newObj.transform.localScale = Vector3.one;
							newObj.transform.localPosition = Vector3.zero;
							newObj.transform.localRotation = Quaternion.identity;
							var lr = newObj.AddComponent<UILineRenderer>();
							lr.LineThickness = 5;

							var landColor = GetLandColor(landController);
							var adjacentLandColor = GetLandColor(adjacentLand);
							// The line is coloured halfway between the two land colours; a Jungle
							// land next to an Ocean land gives (0,1,0) and (0,0,1) blended to
							// (0,0.5,0.5).
							lr.color = Color.Lerp(landColor, adjacentLandColor, 0.5f);

							var points = new List<Vector2>();
							// Both ends are taken from the lands' bounding box world positions and
							// converted into the scroll content's local space, where the line
							// object lives.
							var point1LocalPos = content.InverseTransformPoint(landView2D.BoundingBox.transform.position);
							points.Add(point1LocalPos);
							var secondTransform = (adjacentView as LandView2D).BoundingBox.transform;
							var point2LocalPos = content.InverseTransformPoint(secondTransform.position);
							points.Add(point2LocalPos);
							lr.Points = points.ToArray();
						}
					}
				}
			}

			// The flag flips once per call after all lands are processed, so successive calls
			// alternate between the two branches above.
			_showingAdjacency = !_showingAdjacency;
		}

		private Color GetLandColor(LandController land)
		{
			// Land types not listed in the switch below are drawn white.
			var landColor = Color.white;

			switch (land.LandType)
			{
				case LandType.Jungle: landColor = Color.green; break;
				case LandType.Mountain: landColor = Color.gray; break;
				case LandType.Sands: landColor = Color.white; break;
				case LandType.Wetland: landColor = Color.red; break;
				case LandType.Ocean: landColor = Color.blue; break;
			}

			return landColor;
		}
	}
}
