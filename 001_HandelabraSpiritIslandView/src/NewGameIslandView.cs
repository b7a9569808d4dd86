/*
 * Lets the player build an island on the new-game screen by dropping board and spirit item views
 * onto it. Configure pairs each board view with a spirit view. While a board is dragged,
 * OnBoardDragged asks GetSidePairs for a snapped placement and highlights the sides that would
 * meet. OnDrop then adds, repositions or swaps through NewGameViewController, working on the
 * shared _boardViews dictionary and NewGameDataContainer. Side matching moves the dragged board's
 * transform for a trial, tests BoxCollider2D overlaps between "Side" and "Slot" children, and puts
 * the transform back before returning.
 */
using DG.Tweening;
using Handelabra.SpiritIsland;
using Handelabra.SpiritIsland.Engine.Controller;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    /// <summary>
    /// Receives pointer enter, exit and drop callbacks from Unity's EventSystem for the island area
    /// of the setup screen.
    /// </summary>
    public class NewGameIslandView : IslandView, IPointerEnterHandler, IPointerExitHandler, IDropHandler
    {
        public NewGameViewController NewGameViewController;
        public NewGameSpiritItemView SpiritItemPrefab;
        /// <summary>
        /// Distance from the average position of the other boards inside which a dropped board asks
        /// for a full default layout instead of snapping to a side.
        /// </summary>
        public float IslandCenterRadius;
        /// <summary>
        /// Largest distance between another board's side transform and the dragged board's position
        /// for that side to be tried as a snap target.
        /// </summary>
        public float BoardSideSnapDistance;
        public float BoardSideTouchingDistance;

        /// <summary>
        /// Pairs boards and spirits by position: the n-th board controller gets the n-th spirit
        /// controller, so there must be at least as many spirits as boards or ElementAt throws.
        /// Base Configure has to fill _boardViews first, because the loop looks up each board's
        /// view there.
        /// </summary>
        public override void Configure(IslandController island, BoardStyle? boardStyle = null)
        {
            base.Configure(island);

            // Get the spirit controller that corresponds to this board controller
            for (int boardIndex = 0; boardIndex < island.IslandBoardControllers.Count(); boardIndex++)
            {
                IslandBoardController boardController = island.IslandBoardControllers.ElementAt(boardIndex);
                SpiritController spiritController = island.GameController.SpiritControllers.ElementAt(boardIndex);

                NewGameBoardItemView view = _boardViews[boardController] as NewGameBoardItemView;

                // Create a spirit item view for it
                NewGameSpiritItemView spiritItemView = Instantiate(SpiritItemPrefab, view.SpiritParent);
                // The GameObject name is set to the spirit identifier because OnDrop later passes
                // SpiritItemView.name back as that identifier when it re-adds a moved board.
                spiritItemView.name = spiritController.Identifier;
                spiritItemView.Configure(spiritController, NewGameViewController.FullCardPanel);
                spiritItemView.TitleLabel.gameObject.SetActive(false);

                view.SpiritItemView = spiritItemView;
            }
        }

        public override void FinishConfiguration()
        {
            // The base setup runs first, and then every board view is configured again with its
            // own controller from _boardViews.
            base.FinishConfiguration();

            foreach (KeyValuePair<IslandBoardController, IslandBoardView> entry in _boardViews)
            {
                entry.Value.Configure(entry.Key);
            }
        }

        public void RotateBoard(NewGameBoardItemView view)
        {
            // Plays the rotate effect before the controller changes the board.
            EffectsHelper.PlayEffect("Board-Rotate");
            NewGameViewController.RotateBoard(view);
        }

        // Verifies that the current default board layout is valid for the number of boards
        public bool ValidateLayout(out List<KeyValuePair<string, string>> layout)
        {
            // Stays true until a side pairing breaks the ocean rule; the loop then keeps going so
            // every bad contact is logged.
            bool valid = true;
            // Brings collider positions up to date with any transform changes made since the last
            // physics step, so the overlap queries below see the boards where they are now drawn.
            Physics2D.SyncTransforms();
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            foreach (NewGameBoardItemView boardView in _boardViews.Values)
            {
                foreach (Transform side in boardView.Sides)
                {
                    // Builds a side ID by putting the board identifier in place of "Side": a side
                    // named "Side2" on board "A" gives "A2". The same scheme with "Slot" is used
                    // for the touching collider.
                    string sideID = side.name.Replace("Side", boardView.IslandBoard.Identifier);

                    // A side counts as ocean when its ID contains "3".
                    bool sideIsOcean = sideID.Contains("3");
                    
                    Debug.Log("Checking Side " + sideID, side);
                    BoxCollider2D sideCollider = side.GetComponent<BoxCollider2D>();

                    List<Collider2D> overlappedColliders = new List<Collider2D>();

                    sideCollider.OverlapCollider(new ContactFilter2D(), overlappedColliders);

                    // Only colliders named with "Slot" count, and those under the same parent as
                    // this side are skipped, so a board is never paired with its own slots.
                    foreach (Collider2D c in overlappedColliders.Where(c => c.name.Contains("Slot") && c.transform.parent != side.parent))
                    {
                        string otherID = c.name.Replace("Slot", c.GetComponentInParent<NewGameBoardItemView>().IslandBoard.Identifier);

                        bool otherIsOcean = otherID.Contains("3");

                        Debug.Log("Touching other Side " + otherID, c);

                        // Only keys are checked. If A1 is paired with B2, then later B's side B2
                        // touching A's slot A1 is skipped because A1 is already a key, so each
                        // contact is stored once.
                        if (!pairs.ContainsKey(sideID) && !pairs.ContainsKey(otherID))
                        {
                            // Exactly one ocean side in the contact makes the layout invalid, and
                            // that pair is not recorded. Two ocean sides pass this test and are
                            // recorded.
                            if (sideIsOcean ^ otherIsOcean)
                            {
                                Debug.LogError("Invalid board, ocean touching non-ocean side: " + sideID + ":" + otherID);
                                valid = false;
                            }
                            else
                            {
                                pairs.Add(sideID, otherID);
                            }
                        }
                    }
                }
            }

            // The pairs are handed back even when the layout is invalid, so callers must check the
            // return value before they use them.
            layout = pairs.ToList();
            Physics2D.SyncTransforms();
            return valid;
        }

        /// <summary>
        /// Boards are matched with the previous island view by GameObject name. Each matched board
        /// jumps to its old counterpart's position and rotation and then tweens back to its own
        /// over half a second. The board just added counts as the counterpart when the old island
        /// has none.
        /// </summary>
        public void AnimateFromIsland(NewGameIslandView islandView, NewGameBoardItemView addedBoardView)
        {
            float duration = 0.5f;

            foreach (KeyValuePair<IslandBoardController, IslandBoardView> entry in _boardViews)
            {
                IslandBoardView view = entry.Value;
                IslandBoardView from = islandView._boardViews.Values.Where(v => v.name == view.name).FirstOrDefault();

                // A board that has no match in the old island and is not the added board gets no
                // tween and shows up in place at once.
                if (from == null && addedBoardView != null && addedBoardView.name == view.name)
                {
                    from = addedBoardView;
                }

                if (from != null)
                {
                    Vector3 originalPosition = view.transform.position;
                    Quaternion originalRotation = view.transform.rotation;
                    view.transform.SetPositionAndRotation(from.transform.position, from.transform.rotation);

                    // The DOTween move and rotation tweens start together and run at the same
                    // time.
                    view.transform.DOMove(originalPosition, duration);
                    view.transform.DORotateQuaternion(originalRotation, duration);
                }
            }
        }

        public void OnBoardDragged(NewGameBoardItemView view)
        {
            // Thematic boards and empty islands get no snap highlighting.
            if (_boardViews.Any() && !view.IslandBoard.IsThematic)
            {
                List<IslandBoardView> highlightedViews = new List<IslandBoardView>();

                // GetSidePairs moves the dragged board while it tests placements but always
                // restores it, so dragging is not disturbed. Its reset flag is not used here.
                Dictionary<string, string> boardSidePairs = GetSidePairs(view, out bool resetToDefaultLayout);
                if (boardSidePairs != null && boardSidePairs.Any())
                {
                    Debug.Log("OnBoardDragged boardSidePairs: " + boardSidePairs.Select(kvp => kvp.Key + ":" + kvp.Value).ToRecursiveString(", "));
                    // Highlight all sides that match up
                    foreach (KeyValuePair<string, string> entry in boardSidePairs)
                    {
                        // Both halves of every pair are lit. HighlightSide returns the view it lit
                        // so that view is left out of the final clear-all loop.
                        IslandBoardView highlightedView = HighlightSide(entry.Key, view);
                        if (highlightedView != null)
                        {
                            highlightedViews.Add(highlightedView);
                        }

                        highlightedView = HighlightSide(entry.Value, view);
                        if (highlightedView != null)
                        {
                            highlightedViews.Add(highlightedView);
                        }
                    }

                    // Unhighlight any sides that are not currently being supported
                    for (int sideIndex = 0; sideIndex < 3; sideIndex++)
                    {
                        string sideID = view.name + sideIndex;
                        if (!boardSidePairs.Any(p => p.Key == sideID || p.Value == sideID))
                        {
                            view.SetHighlighted(false, sideIndex);
                        }

                        foreach (IslandBoardView cantTouchView in _boardViews.Values)
                        {
                            sideID = cantTouchView.name + sideIndex;
                            if (!boardSidePairs.Any(p => p.Key == sideID || p.Value == sideID))
                            {
                                cantTouchView.SetHighlighted(false, sideIndex);
                            }
                        }
                    }
                }
                else
                {
                    // With no valid placement, the dragged board loses every highlight.
                    view.SetHighlighted(false);
                }

                // Unhighlight all other boards
                foreach (IslandBoardView unhighlightedView in _boardViews.Values.Except(highlightedViews))
                {
                    unhighlightedView.SetHighlighted(false);
                }
            }
        }

        /// <summary>
        /// Splits a side ID into a board ID (everything but the last character) and a single-digit
        /// side index: "B12" gives board "B1" and side 2. int.Parse throws if the last character is
        /// not a digit.
        /// </summary>
        private IslandBoardView HighlightSide(string side, IslandBoardView extraView)
        {
            string boardID = side.Substring(0, side.Length - 1);
            int sideIndex = int.Parse(side.Substring(side.Length - 1, 1));
            IslandBoardView linkedView = null;

            // The dragged board is checked first because a board dragged in from outside the
            // island is not in _boardViews yet.
            if (extraView.name == boardID)
            {
                linkedView = extraView;
            }
            else
            {
                linkedView = _boardViews.Values.FirstOrDefault(b => b.name == boardID);
            }

            if (linkedView != null)
            {
                linkedView.SetHighlighted(true, sideIndex);
            }
            // Null when no view has the board ID as its name; callers skip null.
            return linkedView;
        }

        /// <summary>
        /// Clears every highlight on the dragged board and on all island boards once dragging ends.
        /// </summary>
        public void OnBoardEndDrag(NewGameBoardItemView view)
        {
            view.SetHighlighted(false);

            foreach (IslandBoardView dragView in _boardViews.Values)
            {
                dragView.SetHighlighted(false);
            }
        }

        public void OnDrop(PointerEventData data)
        {
            Debug.Log("NewGameIslandView.OnDrop: " + name, this);

            NewGameDataContainer dataContainer = NewGameDataContainer.Instance;

            // Null when nothing is being dragged or the dragged object has no BaseView, and
            // AcceptsDroppedView then rejects it.
            BaseView view = GetDroppedView(data);

            if (AcceptsDroppedView(view))
            {
                Debug.Log("View dropped: " + view.name, view);

                switch (view)
                {
                    // The first board dropped on an empty island is added with no side pairs and
                    // no spirit.
                    case NewGameBoardItemView boardView when boardView.CanBeDragged():
                        if (!_boardViews.Any())
                        {
                            NewGameViewController.AddBoardToIsland(boardView.name, null, null, boardView);
                        }
                        else if (_boardViews.Values.Contains(boardView))
                        {
                            // A board already on the island is only moved when it is non-thematic
                            // and at least one other board remains. Otherwise the drop does
                            // nothing.
                            if (!boardView.IslandBoard.IsThematic && _boardViews.Count > 1)
                            {
                                // Special case: Repositioning a board already in the island
                                Debug.LogWarning("Repositioning board: " + boardView.name);

                                // Save copies of the data state
                                List<string> boardIdentifiers = dataContainer.Boards.ToList();
                                // Copies are taken with ToList so the old state survives the
                                // RemoveBoard and RemoveSpirit calls below and can be put back if
                                // the move fails.
                                List<string> spiritIdentifiers = dataContainer.Spirits.ToList();
                                List<KeyValuePair<string, string>> layout = dataContainer.BoardLayout.ToList();

                                // Remove this board's data from the data container and this island view
                                dataContainer.RemoveBoard(boardView.name);
                                dataContainer.RemoveSpirit(boardView.SpiritItemView.name);
                                // Taking the board out of _boardViews keeps it out of
                                // GetSidePairs' other boards and island center, so it cannot snap
                                // to its own old position.
                                _boardViews.Remove(boardView.IslandBoard);

                                // Unlink the adjacent boards
                                for (int sideIndex = 0; sideIndex < boardView.AdjacentBoards.Length; sideIndex++)
                                {
                                    IslandBoardView adjacentBoard = boardView.AdjacentBoards[sideIndex];
                                    if (adjacentBoard != null)
                                    {
                                        for (int otherIndex = 0; otherIndex < adjacentBoard.AdjacentBoards.Length; otherIndex++)
                                        {
                                            if (adjacentBoard.AdjacentBoards[otherIndex] == boardView)
                                            {
                                                adjacentBoard.AdjacentBoards[otherIndex] = null;
                                            }
                                        }
                                        boardView.AdjacentBoards[sideIndex] = null;
                                    }
                                }

                                // Now that we've unlinked this board from the rest of the island, recompute the links
                                bool addedBoard = AddDroppedBoardView(boardView, boardView.SpiritItemView.name);

                                // If for some reason we are unable to add the board back it, we need to cancel the move
                                if (!addedBoard)
                                {
                                    Debug.LogWarning("Cancelling reposition!");
                                    // Reset the data context to before the repositioning
                                    dataContainer.Boards = boardIdentifiers;
                                    // The saved lists are written back, and then RefreshIslandView
                                    // rebuilds the view from that restored data.
                                    dataContainer.Spirits = spiritIdentifiers;
                                    dataContainer.BoardLayout = layout;

                                    // Reset the island view
                                    NewGameViewController.RefreshIslandView(false, null);
                                }

                                // Make sure we detroy the dragged board view after we are completely done
                                Destroy(boardView.gameObject);
                            }
                        }
                        else
                        {
                            Debug.Log("Adding new board: " + boardView.name);

                            // A board from outside the island is added with no spirit identifier.
                            // If it lands too far away to snap or reset, AddDroppedBoardView does
                            // nothing.
                            AddDroppedBoardView(boardView, null);
                        }
                        break;
                    case NewGameSpiritItemView spiritView when _boardViews.Any():
                        // The spirit goes to the board whose center is closest to where the spirit
                        // view was dropped. First cannot fail because the case guard requires at
                        // least one board.
                        NewGameBoardItemView closeView = _boardViews.Values.OrderBy(v => Vector3.Distance(v.transform.position, view.transform.position)).First() as NewGameBoardItemView;

                        // Dropping a spirit onto the board it is already on does nothing.
                        if (closeView.SpiritItemView != spiritView)
                        {
                            NewGameViewController.ReplaceSpiritOnBoard(closeView, spiritView);
                        }
                        break;
                }
            }

            // Logs the resulting layout after every drop, accepted or not.
            if (dataContainer != null)
            {
                Debug.Log("Current Board Layout: " + ((dataContainer.BoardLayout == null) ? "null" : dataContainer.BoardLayout.ToCommaList()));
            }
        }

        // Figure out which board sides match up with each other and return a dictionary
        private Dictionary<string, string> GetSidePairs(NewGameBoardItemView boardView, out bool resetToDefaultLayout)
        {
            Dictionary<string, string> boardSidePairs = null;
            resetToDefaultLayout = false;
            // The starting position and rotation are saved so every trial placement can be undone.
            Vector3 localPosition = boardView.transform.position;
            Quaternion localRotation = boardView.transform.localRotation;

            // Get all other board views
            IEnumerable<NewGameBoardItemView> otherBoards = _boardViews.Values.Where(v => v != boardView).Cast<NewGameBoardItemView>();

            // Get all other board sides they are touching, until we find one that works
            IEnumerable<Transform> otherBoardSides = otherBoards.SelectMany(b => b.Sides).OrderBy(s => Vector3.Distance(s.transform.position, boardView.transform.position)).Where(s => Vector3.Distance(s.transform.position, boardView.transform.position) < BoardSideSnapDistance);

            // Clear debug images
            boardView.ResetDebugImages();
            foreach (NewGameBoardItemView otherBoard in otherBoards)
            {
                otherBoard.ResetDebugImages();
            }

            // Find out where the center of the island is
            Vector3 islandCenter = Vector3.zero;
            foreach (NewGameBoardItemView boardItemView in otherBoards)
            {
                islandCenter += boardItemView.transform.position;
            }
            // Averages the other boards' positions. With no other boards the count is zero and the
            // division gives non-finite components, so neither distance comparison below succeeds
            // and null is returned.
            islandCenter = islandCenter / otherBoards.Count();

            float centerDistance = Vector3.Distance(boardView.transform.position, islandCenter);

            Debug.Log(string.Format("CENTER-DISTANCE: {0}", centerDistance));
            Debug.Log("Viable other sides: " + otherBoardSides.Select(s => s.name).ToRecursiveString(", "));

            // Iterate over every other available side
            bool success = false;
            // Candidate sides are tried nearest first, and the search stops at the first placement
            // whose surroundings pass every check.
            if (centerDistance > IslandCenterRadius && otherBoardSides.Any())
            {
                foreach (Transform otherSide in otherBoardSides)
                {
                    Transform targetSide = otherSide;
                    NewGameBoardItemView nearestBoard = targetSide.GetComponentInParent<NewGameBoardItemView>();
                    // On the dragged board, the side closest to the target board's center is the
                    // one that faces it.
                    Transform boardSide = boardView.Sides.OrderBy(s => Vector3.Distance(nearestBoard.transform.position, s.transform.position)).First();

                    bool flipped = false;
                    // flipped marks the dragged board's Side3 being swapped for Side1, and
                    // boardFlipped marks the same swap on the target board. Either one adds a
                    // 180-degree turn to the placement.
                    bool boardFlipped = false;

                    // If one of the sides is attached to the side 3...
                    if (boardSide.name == "Side3")
                    {
                        // Get the reverse side (mirrored)
                        boardSide = boardSide.parent.GetComponentsInChildren<Transform>().Where(t => t.name == "Side1").First();
                        flipped = true;
                    }
                    if (targetSide.name == "Side3")
                    {
                        // Get the reverse side (mirrored)
                        targetSide = targetSide.parent.GetComponentsInChildren<Transform>().Where(t => t.name == "Side1").First();
                        boardFlipped = true;
                    }

                    // Builds the ID in the same form ValidateLayout uses, with the board
                    // identifier in place of "Side".
                    string targetSideID = targetSide.name.Replace("Side", nearestBoard.IslandBoard.Identifier);
                    string boardSideID = boardSide.name.Replace("Side", boardView.IslandBoard.Identifier);

                    // Determine how many sides this other board has linked to other boards
                    NewGameBoardItemView otherBoardItem = nearestBoard;
                    NewGameBoardItemView draggedBoard = boardView;

                    // Ignore any sides that would result in making it a linear path
                    int otherBoardOdd = targetSideID.Substring(1, 1).ToInt(0);
                    int draggedBoardOdd = boardSideID.Substring(1, 1).ToInt(0);

                    success = false;
                    IslandBoardView otherBoardAdjacentView = otherBoardItem.AdjacentBoards[otherBoardOdd];
                    IslandBoardView draggedBoardAdjacentView = draggedBoard.AdjacentBoards[draggedBoardOdd];
                    // A pairing is allowed only when both sides are free, or already linked to
                    // each other, as happens while an island board is dragged before its links are
                    // cleared.
                    if ((otherBoardAdjacentView == null && draggedBoardAdjacentView == null)
                        || (otherBoardAdjacentView == draggedBoard && draggedBoardAdjacentView == otherBoardItem))
                    {
                        success = true;
                    }

                    if (success)
                    {
                        boardSidePairs = new Dictionary<string, string>();

                        // Add the pair so we can check it against its surroundings
                        boardSidePairs.Add(targetSideID, boardSideID);
                        Debug.Log("Board side pairs: " + boardSidePairs.ToCommaList());

                        int sideIndex = boardView.Sides.IndexOf(boardSide).Value;
                        // The debug images show the chosen sides: green for the dragged side and
                        // red for the target side.
                        boardView.SideDebugImages[sideIndex].color = new Color(0f, 1f, 0f, 0.7f);
                        int otherSideIndex = nearestBoard.Sides.IndexOf(targetSide).Value;
                        nearestBoard.SideDebugImages[otherSideIndex].color = new Color(1f, 0f, 0f, 0.7f);

                        // Worked placement: the board is put on the target's center, turned 180
                        // degrees if either side was flipped, then moved by
                        // AdjacentBoardPositions[posIndex] in the target board's local space.
                        // posIndex is the target side index, plus 3 when the two indices differ in
                        // parity: target 1 with dragged 2 gives 4, and target 2 with dragged 0
                        // gives 2.
                        int rotation = 0;
                        if (flipped || boardFlipped)
                        {
                            rotation = 180;
                        }

                        // Move the dragged board to an area adjacent to the target board
                        // First move it next to the board
                        boardView.transform.position = nearestBoard.transform.position;
                        boardView.transform.Rotate(new Vector3(0, 0, rotation));

                        int posIndex = otherBoardOdd;
                        if ((draggedBoardOdd + otherBoardOdd) % 2 == 1)
                        {
                            posIndex += 3;
                        }
                        boardView.transform.Translate((Vector3)AdjacentBoardPositions[posIndex], nearestBoard.transform);

                        // Finally check collisions against its surroundings
                        Physics2D.SyncTransforms();
                        // Every other side of the dragged board is checked against the slots of
                        // other boards. A duplicate ID, an ocean side meeting a non-ocean one, or
                        // two ocean sides meeting marks failure. Checking goes on after a failure,
                        // but a later good contact never sets success back to true.
                        foreach (Transform side in boardView.Sides.Where(s => s != boardSide))
                        {
                            string sideID = side.name.Replace("Side", boardView.IslandBoard.Identifier);

                            bool sideIsOcean = sideID.Contains("3");
                            
                            Debug.Log("Checking Side " + sideID, side);
                            BoxCollider2D sideCollider = side.GetComponent<BoxCollider2D>();

                            List<Collider2D> overlappedColliders = new List<Collider2D>();

                            sideCollider.OverlapCollider(new ContactFilter2D(), overlappedColliders);

                            foreach (Collider2D c in overlappedColliders.Where(c => c.name.Contains("Slot") && c.transform.parent != side.parent))
                            {
                                NewGameBoardItemView touchingBoardView = c.GetComponentInParent<NewGameBoardItemView>();

                                string otherID = c.name.Replace("Slot", touchingBoardView.IslandBoard.Identifier);

                                bool otherIsOcean = otherID.Contains("3");

                                Debug.Log("Touching other Side " + otherID, c);

                                // No duplicate ids
                                if (boardSidePairs.ContainsKey(sideID))
                                {
                                    Debug.LogWarning("Board side pairs already has " + sideID);
                                    success = false;
                                }
                                else if (boardSidePairs.ContainsKey(otherID))
                                {
                                    Debug.LogWarning("Board side pairs already has " + otherID);
                                    success = false;
                                }
                                // Can't touch a non-ocean side with an ocean side
                                else if (sideIsOcean ^ otherIsOcean)
                                {
                                    Debug.LogWarning("Ocean touching non-ocean side: " + sideID + ":" + otherID);
                                    success = false;
                                }
                                // Can't touch an ocean side with another ocean side
                                else if (sideIsOcean && otherIsOcean)
                                {
                                    Debug.LogWarning("Ocean touching ocean: " + sideID + ":" + otherID);
                                    success = false;
                                }
                                else
                                {
                                    Debug.Log("Adding side pair: " + sideID + ":" + otherID);
                                    // Only include it if its not already there
                                    boardSidePairs.Add(sideID, otherID);

                                    sideIndex = boardView.Sides.IndexOf(side).Value;
                                    // In the debug images, blue marks a dragged side that found a
                                    // match and cyan marks the slot it touches.
                                    boardView.SideDebugImages[sideIndex].color = new Color(0f, 0f, 1f, 0.7f);
                                    int otherViewSideIndex = touchingBoardView.Slots.IndexOf(c).Value;
                                    touchingBoardView.SlotDebugImages[otherViewSideIndex].color = new Color(0f, 1f, 1f, 0.7f);
                                }
                            }
                        }

                        // On success the loop stops, and the pairs are kept along with this
                        // trial's placement until the restore below.
                        if (success)
                        {
                            break;
                        }

                        // Invalid layout, move back and keep looking
                        boardSidePairs = null;

                        // Rotate back to original position
                        if (flipped || boardFlipped)
                        {
                            boardView.transform.Rotate(new Vector3(0, 0, -rotation));
                        }
                        boardView.transform.position = localPosition;
                    }
                }
            }
            else if (centerDistance <= IslandCenterRadius)
            {
                // A board dropped close to the island center asks for a default layout instead of
                // a snapped one.
                resetToDefaultLayout = true;
            }

            // Move the board back to where it originally was
            boardView.transform.rotation = localRotation;
            boardView.transform.position = localPosition;

            Debug.Log("GetSidePairs result: " + ((boardSidePairs == null) ? null : boardSidePairs.ToCommaList()));

            return boardSidePairs;
        }

        /// <summary>
        /// Returns true when the board was handed to the controller. The three outcomes are a
        /// direct add (first or thematic board), an add with side pairs, and a full default-island
        /// rebuild. It returns false when the board is outside the center radius and matches no
        /// side.
        /// </summary>
        private bool AddDroppedBoardView(NewGameBoardItemView boardView, string spiritIdentifier)
        {
            bool added = false;

            // If its a thematic board, or the first board we've added to the island, just add it
            if (!_boardViews.Any() || boardView.IslandBoard.IsThematic)
            {
                NewGameViewController.AddBoardToIsland(boardView.name, null, spiritIdentifier, boardView);
                added = true;
            }
            else
            {
                bool resetToDefaultLayout;
                Dictionary<string, string> sidePairs = GetSidePairs(boardView, out resetToDefaultLayout);
                if (sidePairs != null)
                {
                    // Add the dropped thing to the island, include hostSideIdentifier for a redundant link between boards
                    NewGameViewController.AddBoardToIsland(boardView.name, sidePairs, spiritIdentifier, boardView);
                    added = true;
                }
                else if (resetToDefaultLayout)
                {
                    Debug.Log("Resetting to default board layout!");
                    // Reset the entire island to default
                    List<string> boards = _boardViews.Keys.Select(b => b.Identifier).ToList();
                    boards.Add(boardView.IslandBoard.Identifier);
                    List<string> spirits = NewGameDataContainer.Instance.Spirits.ToList();
                    if (boardView.SpiritItemView != null)
                    {
                        spirits.Add(boardView.SpiritItemView.name);
                    }
                    NewGameViewController.SetupDefaultIsland(true, boards, spirits, null, boardView);
                    added = true;
                }
                else
                {
                    Debug.Log("AddDroppedBoardView dropped too far away, doing nothing");
                }
            }

            return added;
        }

        public void OnPointerEnter(PointerEventData data)
        {
            BaseView droppedView = GetDroppedView(data);
            // The result is thrown away; any visible effect comes from AcceptsDroppedView or an
            // override of it.
            AcceptsDroppedView(droppedView);
        }

        public void OnPointerExit(PointerEventData data)
        {
            BaseView droppedView = GetDroppedView(data);
            AcceptsDroppedView(droppedView);
        }

        private BaseView GetDroppedView(PointerEventData data)
        {
            BaseView view = null;
            if (data != null && data.pointerDrag != null)
            {
                view = data.pointerDrag.GetComponent<BaseView>();
            }
            return view;
        }

        public virtual bool AcceptsDroppedView(BaseView draggedView)
        {
            // Only board and spirit item views are accepted. A null view fails both type tests and
            // is rejected.
            bool value = draggedView is NewGameBoardItemView || draggedView is NewGameSpiritItemView;

            if (value)
            {
                if (draggedView is NewGameBoardItemView boardView)
                {
                    // The thematic check only runs when the island has exactly one board. The pair
                    // is refused when both identifiers are in {"NorthEast", "West"} or both are in
                    // {"East", "NorthWest"}. For example, a "West" island board and a dragged
                    // "NorthEast" board are rejected, and so is "West" with "West", since All
                    // holds for both.
                    if (boardView.IslandBoard.IsThematic && _boardViews.Count == 1)
                    {
                        List<string> currentBoards = new List<string>();
                        currentBoards.Add(boardView.IslandBoard.Identifier);
                        currentBoards.Add(_boardViews.Keys.First().Identifier);

                        if (currentBoards.All(b => b == "NorthEast" || b == "West")
                            || currentBoards.All(b => b == "East" || b == "NorthWest"))
                        {
                            Debug.Log("Illegal map, not accepted!");
                            value = false;
                        }
                    }
                }
            }

            return value;
        }
    }
}
