/*
 * Lets the player drag a board tile around the new-game island, and shows a rotate button when the
 * board touches exactly one neighbour. A drag is refused when lifting the board would cut its
 * neighbours off from each other; CanBeDragged checks this by searching through AdjacentBoards
 * while skipping the dragged board. While a drag is under way, each move is reported to the
 * scene's NewGameIslandView. The drag can end through OnEndDrag, or be forced to end in Update.
 * Either way it runs PerformEndDrag, which puts the board back where it started while
 * ShouldResetOnEndDrag is still set, and then clears the base class's dragging state.
 */
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.Engine.Controller;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
	public class NewGameBoardItemView : IslandBoardView, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		public UnityEngine.UI.Image ClickImage;
		public UnityEngine.UI.Image MainImage;
		public UnityEngine.U2D.SpriteAtlas MainImageAtlas;
		public UnityEngine.UI.Button RotateButton;

		public NewGameSpiritItemView SpiritItemView;

		public Transform SpiritParent;

		public ShowFullIslandBoard ShowFullIslandBoard;

		public bool ShouldResetOnEndDrag;

		protected bool _draggingActualBoard;

		protected Vector3 _startDragLocalPosition;

		public Transform[] Sides;
		public Image[] SideDebugImages;

		public BoxCollider2D[] Slots;

		public Image[] SlotDebugImages;

		private int _endDragCount;

		void Start()
        {
			for(int i = 0; i < SideDebugImages.Length; i++)
            {
				SideDebugImages[i].gameObject.SetActive(false);
				SlotDebugImages[i].gameObject.SetActive(false);
            }

			ResetDebugImages();
        }

		public override void Configure(IslandBoardController board)
		{
			base.Configure(board);
			// Setting the world rotation to identity keeps the title and the spirit area upright,
			// whatever rotation the board's own transform has.
			TitleLabel.transform.rotation = Quaternion.identity;
			TitleLabel.text = board.ShortTitle;
			SpiritParent.transform.rotation = Quaternion.identity;
			MainImage.sprite = MainImageAtlas.GetSprite(board.Identifier);

			UpdateRotateButton();
			
			if (board.IsThematic)
			{
				ClickImage.transform.localScale = new Vector3(1.0f, -1.0f, 1.0f);
			}
		}	

		public void ResetDebugImages()
        {
			Color color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
			for (int i = 0; i < SideDebugImages.Length; i++)
			{
				SideDebugImages[i].color = color;
				SlotDebugImages[i].color = color;
			}
		}

		public void UpdateRotateButton()
        {
			// The button appears only on a non-thematic board with exactly one occupied neighbour
			// slot. A board with zero, two or more neighbours gets no rotate button.
			bool activate = !IslandBoard.IsThematic && AdjacentBoards.Count(b => b != null) == 1;
			RotateButton.gameObject.SetActive(activate);
		}

		public void RotateClicked()
        {
			FindObjectOfType<NewGameIslandView>().RotateBoard(this);
        }

		public void Clear()
        {
			Debug.Log("Clear board view: " + name, this);
			transform.rotation = Quaternion.identity;
			TitleLabel.transform.rotation = Quaternion.identity;
			SpiritParent.transform.rotation = Quaternion.identity;
			RotateButton.gameObject.SetActive(false);
			for (int i = 0; i < AdjacentBoards.Length; i++)
				AdjacentBoards[i] = null;
		}

		protected override void Update()
		{
			base.Update();
			// Catches a drag whose end event never arrived: if this view still holds the drag but
			// the left mouse button is up, the drag ends here. Unlike OnEndDrag, this path sends
			// no OnBoardEndDrag notification.
			if (_draggingView == this && !Input.GetMouseButton(0))
			{
				Debug.Log("Update");
				Debug.LogWarning("NewGameBoardItemView.Update forcing end drag: " + name, this);
				PerformEndDrag();
				_draggingView = null;
				_draggingActualBoard = false;
			}
		}

		/// <summary>
		/// True when the board has at most one neighbour. Otherwise every other neighbour must
		/// still be reachable from the first one without passing through this board. For a chain
		/// A-B-C, dragging B fails because A reaches C only through B. In a ring A-B-C-A it
		/// succeeds, since A touches C directly.
		/// </summary>
		public bool CanBeDragged()
		{
			bool result = true;

			var adjacentBoards = AdjacentBoards.Where(b => b != null).Cast<NewGameBoardItemView>();
			if (adjacentBoards.Count() > 1)
			{
				var first = adjacentBoards.First();
				result = adjacentBoards.Skip(1).All(a => first.CanReachBoard(a, this));
			}

			return result;
		}

		/// <summary>
		/// Depth-first search through AdjacentBoards that never steps back to fromView.
		/// Boards already searched are skipped, so rings of boards are walked only once.
		/// </summary>
		protected bool CanReachBoard(NewGameBoardItemView view, NewGameBoardItemView fromView)
        {
			return CanReachBoard(view, fromView, new HashSet<NewGameBoardItemView> { fromView });
		}

		/// <summary>
		/// Marks this board as visited, then succeeds at once if view is a direct neighbour.
		/// Otherwise it recurses into neighbours not yet visited, passing itself as the board not
		/// to step back to. The dragged board is in visited from the start, so no path can run
		/// through it.
		/// </summary>
		private bool CanReachBoard(NewGameBoardItemView view, NewGameBoardItemView fromView, HashSet<NewGameBoardItemView> visited)
        {
			bool result = false;
			visited.Add(this);

			var adjacentBoards = AdjacentBoards.Where(b => b != null && b != fromView).Cast<NewGameBoardItemView>();
			if (adjacentBoards.Contains(view))
            {
				result = true;
            }
			else foreach (var adjacent in adjacentBoards.Where(b => b != view && !visited.Contains(b)))
				{
					if (adjacent.CanReachBoard(view, this, visited))
					{
						result = true;
						break;
					}
				}

			return result;
		}

		public virtual void OnBeginDrag(PointerEventData eventData)
		{
			if (_draggingView == null)
			{
				if (CanBeDragged())
				{
					EffectsHelper.PlayEffect("Piece-BeginDrag");

					Debug.Log("NewGameBoardItemView.OnBeginDrag: " + name, this);

					// Set on every drag start, so PerformEndDrag returns the board to
					// _startDragLocalPosition unless something clears this public flag before the
					// drag ends.
					ShouldResetOnEndDrag = true;

					SetInFront(true, 1);
					IgnoreLayout(true);
					_startDragLocalPosition = transform.localPosition;
					SetDraggedPosition(eventData, RectTransform);

					_draggingView = this;
					_draggingActualBoard = true;
				}
				else
				{
					eventData.dragging = false;
				}
			}
		}

		public virtual void OnDrag(PointerEventData eventData)
		{
			if (_draggingView == this && _draggingActualBoard)
			{
				SetDraggedPosition(eventData, RectTransform);
				RectTransform.MoveOnScreen(eventData.pressEventCamera);
				FindObjectOfType<NewGameIslandView>().OnBoardDragged(this);
			}
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			// _endDragCount starts at zero, so the end-drag effect plays on every end after the
			// first one.
			if (_endDragCount > 0)
            {
				Debug.Log("_endDragCount: " + _endDragCount);
				EffectsHelper.PlayEffect("Piece-EndDrag");
			}
			++_endDragCount;
			gameObject.SetActive(false);
			gameObject.SetActive(true);
			if (_draggingView == this)
			{
				Debug.Log("NewGameBoardItemView.OnEndDrag: " + name, this);
				PerformEndDrag();
				_draggingView = null;
				_draggingActualBoard = false;

				FindObjectOfType<NewGameIslandView>().OnBoardEndDrag(this);
			}
		}

		protected virtual void PerformEndDrag()
		{
			// Only a real drag with ShouldResetOnEndDrag still set is undone. The front ordering
			// and the layout are restored, and the board goes back to its saved local position.
			if (_draggingActualBoard && ShouldResetOnEndDrag)
			{
				SetInFront(false, 1);
				IgnoreLayout(false);
				transform.localPosition = _startDragLocalPosition;

				gameObject.SetActive(false);
				gameObject.SetActive(true);
			}
		}
	}
}
