/*
 * Builds one Unity view per island board from an island controller, places each board against its
 * neighbour according to the island's board layout, then centres the result and sizes the camera
 * or scroll area to it. Configure fills the controller-to-view map that nearly every other method
 * reads. Later calls about lands, pieces and move-presence choices find the board view through the
 * land's owning board and hand the work to it. Zoom, follow and camera requests go to an optional
 * map animator and do nothing while it is null.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    /// <summary>
    /// Scene-side root of the island map; the public fields are set in the Unity inspector, and the
    /// per-count arrays are indexed by number of boards minus one.
    /// </summary>
    public class IslandView : MonoBehaviour
    {
        public BoardViewPrefabs BoardViewPrefabs;

        public IslandBoardView BoardViewPrefab;

        public Transform IslandBoardParent;

        public IslandCamera IslandCamera;

        public Camera Camera;

        /// <summary>
        /// Offsets from a bottom board to the board attached on one of its sides, in the bottom
        /// board's local space; Configure indexes it by the bottom land index, shifted by 3 or 6 in
        /// some cases.
        /// </summary>
        public Vector2[] AdjacentBoardPositions;
        /// <summary>
        /// Degrees of rotation per step between the two joined side indices; RotationOffsetAmount
        /// is added or subtracted when the two side indices have different parity.
        /// </summary>
        public int RotationIncrement;
        public int RotationOffsetAmount;

        /// <summary>
        /// Multiplies adjacent-board offsets and camera bounds whenever any board is thematic.
        /// </summary>
        public float ThematicMapFactor = 1;

        public IslandScrollRect IslandScrollRect;

        public Vector2 ScrollSizeFactor;

        public Vector3[] StartingCameraOffsets;

        public float[] StartingCameraFOVs;

        public float[] StartingZoomScales;

        public float[] StartingSizeFactors;

        /// <summary>
        /// Cleared by SetZoomAllowed(false); ZoomToObject, EnableFollowing and ZoomToLand do
        /// nothing while it is false, even when forced.
        /// </summary>
        private bool _zoomAllowed = true;

        [NonSerialized]
        protected Dictionary<IslandBoardController, IslandBoardView> _boardViews = new Dictionary<IslandBoardController, IslandBoardView>();

        /// <summary>
        /// Never assigned here, so it stays null unless a subclass sets it, and every animator call
        /// is skipped while null.
        /// </summary>
        protected IMapAnimator _mapAnimator;

        /// <summary>
        /// Only views still parented directly to IslandBoardParent are destroyed; any view parented
        /// elsewhere is left in the scene, though the map is still emptied.
        /// </summary>
        public void Clear()
        {
            foreach (IslandBoardView boardView in _boardViews.Values)
            {
                if (boardView.transform.parent == IslandBoardParent)
                {
                    boardView.transform.SetParent(null);
                    Destroy(boardView.gameObject);
                }
            }
            _boardViews.Clear();
        }

        /// <summary>
        /// Rebuilds all board views, so any earlier views are cleared first. Without a style, each
        /// prefab keeps its own material; Classic3D asks for the flat material and Textured3D for
        /// the non-flat one.
        /// </summary>
        public virtual void Configure(IslandController island, BoardStyle? boardStyle = null)
        {
            Clear();
            // Computed once because a single thematic board changes the offset row and scaling
            // used for every joined pair.
            bool hasThematic = island.IslandBoardControllers.Any(b => b.IsThematic);

            foreach (IslandBoardController ibc in island.IslandBoardControllers)
            {
                IslandBoardView boardViewPrefab = BoardViewPrefab;

                // A single BoardViewPrefab overrides the per-board lookup; only when it is unset
                // is the prefab chosen by board identifier.
                if (boardViewPrefab == null && BoardViewPrefabs.boards.ContainsKey(ibc.Identifier))
                {
                    boardViewPrefab = BoardViewPrefabs.boards[ibc.Identifier];
                }

                if (boardViewPrefab != null)
                {
                    IslandBoardView boardView = Instantiate(boardViewPrefab, IslandBoardParent);
                    boardView.name = ibc.Identifier;
                    _boardViews[ibc] = boardView;

                    if (boardStyle == BoardStyle.Classic3D)
                    {
                        boardView.SetFlatMaterial(true, ibc.IsThematic);
                    }
                    else if (boardStyle == BoardStyle.Textured3D)
                    {
                        boardView.SetFlatMaterial(false, ibc.IsThematic);
                    }
                }
                else
                {
                    Debug.LogError("No prefab available for board: " + ibc.Identifier);
                }
            }

            // BoardLayout = { {"A1", "B3"}, {"B1", "C5"}, {"C1", "A5"} };
            // Adds the Adjacent boards for the below theme in accordance to its layout.
            // The formula accounts for rotated boards and thus its ability to add adjacent boards on different
            // sides then the part "layout" would naturally indicate and calculates the needed rotation steps.
            if (island.Island.BoardLayout != null)
            {
                // Each entry joins one side of a bottom board to one side of a top board. A land
                // string is the board identifier followed by a one-digit side index, so "B3" gives
                // board "B" and side 3.
                foreach (var kvp in island.Island.BoardLayout)
                {
                    string bottomLand = kvp.Key;
                    string topLand = kvp.Value;

                    Debug.Log(String.Concat("LAYOUT: ", bottomLand, ",", topLand));

                    string bottomBoardID = bottomLand.Substring(0, bottomLand.Length - 1);
                    string topBoardID = topLand.Substring(0, topLand.Length - 1);

                    IslandBoardController bottomBoardController = island.IslandBoardControllers.FirstOrDefault(ib => ib.Identifier == bottomBoardID);
                    IslandBoardController topBoardController = island.IslandBoardControllers.FirstOrDefault(ib => ib.Identifier == topBoardID);

                    if (topBoardController != null && bottomBoardController != null)
                    {
                        IslandBoardView bottomBoard = _boardViews[bottomBoardController];
                        IslandBoardView topBoard = _boardViews[topBoardController];
                        // Only the last character is parsed, so side indices must be single
                        // digits; a negative result is treated as an unknown side and logged
                        // below.
                        int bottomLandIndex = bottomLand.Substring((bottomLand.Length - 1), 1).ToInt(-1);
                        int topLandIndex = topLand.Substring((topLand.Length - 1), 1).ToInt(-1);

                        // Both sides should be set if one is set but we are going to check for inconsistancies.
                        if ((bottomLandIndex >= 0) && (topLandIndex >= 0))
                        {
                            // Links are recorded on both boards so later repositioning can walk
                            // from either one.
                            bottomBoard.AdjacentBoards[bottomLandIndex] = topBoard;
                            topBoard.AdjacentBoards[topLandIndex] = bottomBoard;

                            // calculate the rotation steps on-the-fly
                            int bottomTopIndices = 2 + (topLandIndex - bottomLandIndex);

                            int rotateSteps = RotationIncrement * bottomTopIndices;

                            int adjacentBoardPosIndex = bottomLandIndex;

                            // For avoidance of odd relative positioning.
                            // Rotation offset correction.
                            if (hasThematic)
                            {
                                // Thematic layouts use a separate group of rows starting at index
                                // 6 and skip the parity correction entirely.
                                adjacentBoardPosIndex += 6;
                            }
                            else if (((bottomLandIndex + topLandIndex) % 2) == 1)
                            {
                                int rotationOffsetFactor = (bottomLandIndex % 2 == 1) ? 1 : -1;
                                // The offset sign follows the bottom side's parity and the sign of
                                // bottomTopIndices. Example: bottom 2 and top 3 sum to 5 (odd), so
                                // bottomTopIndices = 3, the factor is -1, rotateSteps = 3 ×
                                // RotationIncrement − RotationOffsetAmount, and row 2 + 3 = 5 is
                                // used.
                                rotateSteps = RotationIncrement * bottomTopIndices + RotationOffsetAmount * rotationOffsetFactor * (bottomTopIndices / Math.Abs(bottomTopIndices));
                                adjacentBoardPosIndex += 3;
                            }

                            // Prepares adjacent boards for the rotation.
                            List<IslandBoardView> markedIgnoredBoards = new List<IslandBoardView> { bottomBoard };
                            // Makes every board already attached to the top board a child of it,
                            // so they move and rotate with it; seeding the list with the bottom
                            // board keeps it from being pulled along.
                            PrepareAdjacentBoardsForReposition(topBoard, markedIgnoredBoards);

                            Vector2 newPosition = AdjacentBoardPositions[adjacentBoardPosIndex];

                            if (hasThematic)
                            {
                                newPosition *= ThematicMapFactor;
                            }

                            // The top board first copies the bottom board's pose, then moves by
                            // the offset in the bottom board's local axes and finally turns about
                            // its own z axis. Reordering these steps would change where it lands.
                            topBoard.transform.SetPositionAndRotation(bottomBoard.transform.position, bottomBoard.transform.rotation);
                            topBoard.transform.Translate(newPosition, bottomBoard.transform);
                            topBoard.transform.Rotate(0f, 0f, rotateSteps, Space.Self);

                            // Restores old parent-child relation.
                            markedIgnoredBoards.Clear();
                            markedIgnoredBoards.Add(bottomBoard);
                            // Walks the same chain again and returns every carried board to the
                            // top board's own parent, so the hierarchy is flat before the next
                            // layout pair is applied.
                            CleanupAdjacentBoardsAfterReposition(topBoard, markedIgnoredBoards, topBoard.transform.parent);
                        }
                        else if (bottomLandIndex < 0)
                        {
                            Debug.LogError("Bottom board side not found: " + bottomLand);
                        }
                        else
                        {
                            Debug.LogError("Top board side not found: " + topLand);
                        }
                    }
                    else if (bottomBoardController == null)
                    {
                        Debug.LogError("Bottom board identifier not found: " + bottomLand);
                    }
                    else
                    {
                        Debug.LogError("Top board identifier not found: " + topLand);
                    }
                }
            }


            // position the island, find its bounds and center it
            Vector3 position = Vector3.zero;
            // Starting from Rect.zero means the bounds always contain the world origin, even when
            // every board lies on one side of it.
            Rect bounds = Rect.zero;

            foreach (IslandBoardView boardView in _boardViews.Values)
            {
                // Averages board pivot positions rather than the bounds' centre; this average is
                // the point used to centre or offset the island.
                position += boardView.transform.position;

                RectTransform rt = boardView.GetComponent<RectTransform>();

                if (rt != null)
                {
                    Vector3[] corners = new Vector3[4];

                    rt.GetWorldCorners(corners);

                    bounds.xMin = Math.Min(corners.Select(c => c.x).Min(), bounds.xMin);
                    bounds.yMin = Math.Min(corners.Select(c => c.y).Min(), bounds.yMin);

                    bounds.xMax = Math.Max(corners.Select(c => c.x).Max(), bounds.xMax);
                    bounds.yMax = Math.Max(corners.Select(c => c.y).Max(), bounds.yMax);
                }
            }

            float numBoards = _boardViews.Count;

            position /= numBoards;
            // Flattened to z = 0 so centring and the camera offset only act in the board plane.
            position.z = 0;

            // When every board identifier contains "East", the whole island is turned 180 degrees
            // about the averaged centre.
            if (island.IslandBoardControllers.All(bc => bc.Identifier.Contains("East")))
            {
                foreach (KeyValuePair<IslandBoardController, IslandBoardView> kvp in _boardViews)
                {
                    kvp.Value.transform.RotateAround(position, Vector3.forward, 180);
                }
            }

            if (IslandCamera != null)
            {
                // Added to the camera's current position rather than assigned, so the camera keeps
                // its scene placement plus the island centre and a per-board-count offset.
                IslandCamera.transform.position += (position + StartingCameraOffsets[_boardViews.Count - 1]);
                IslandCamera.Camera.fieldOfView = StartingCameraFOVs[_boardViews.Count - 1];
                IslandCamera.IndicatorCamera.fieldOfView = IslandCamera.Camera.fieldOfView;

                // Bounds widen with board count. Example: two boards centred at x = 4 give
                // adjustedPosition.x = 2, so BoundsX[0] changes by 2 − 3 = −1 and BoundsX[1] by 2
                // + 2 = 4.
                Vector3 adjustedPosition = position / 2;
                IslandCamera.BoundsX[0] = IslandCamera.BoundsX[0] + adjustedPosition.x - (numBoards + 1);
                IslandCamera.BoundsX[1] = IslandCamera.BoundsX[1] + adjustedPosition.x + (numBoards);
                IslandCamera.BoundsY[0] = IslandCamera.BoundsY[0] + adjustedPosition.y * 1 - numBoards;
                IslandCamera.BoundsY[1] = IslandCamera.BoundsY[1] + adjustedPosition.y * 2 + (numBoards + 1);

                // Thematic is different and thus scaling the adjusted borders to meet the needs.
                if (hasThematic)
                {
                    IslandCamera.BoundsX[0] = IslandCamera.BoundsX[0] * ThematicMapFactor;
                    IslandCamera.BoundsX[1] = IslandCamera.BoundsX[1] * ThematicMapFactor;
                    IslandCamera.BoundsY[0] = IslandCamera.BoundsY[0] * ThematicMapFactor;
                    IslandCamera.BoundsY[1] = IslandCamera.BoundsY[1] * ThematicMapFactor;
                }
            }
            else
            {
                // no camera, so center islands at (0,0) as before
                foreach (IslandBoardView boardView in _boardViews.Values)
                {
                    // Only used without an IslandCamera; the boards themselves move so that their
                    // averaged centre sits at the origin.
                    boardView.transform.position -= position;
                }
            }

            if (IslandScrollRect != null)
            {
                // Note that this calls into the content size fitter, so it must be run after boards have been centered
                Vector2 sizeDelta = new Vector2(ScrollSizeFactor.x * bounds.width, ScrollSizeFactor.y * bounds.height);

                // Example: bounds of 20 × 10, ScrollSizeFactor (2, 2) and three boards with
                // StartingSizeFactors[2] = 1.5 give a content size of 60 × 30, with zoom taken
                // from StartingZoomScales[2].
                float zoom = StartingZoomScales[_boardViews.Count - 1];

                sizeDelta *= StartingSizeFactors[_boardViews.Count - 1];

                IslandScrollRect.ScrollRect.content.sizeDelta = sizeDelta;

                IslandScrollRect.ScrollRect.SetZoomImmediate(zoom);
            }
        }

        /// <summary>
        /// Hook for subclasses; the base version only logs.
        /// </summary>
        public virtual void FinishConfiguration()
        {
            Debug.Log("IslandView.FinishConfiguration");
        }

        /// <summary>
        /// Applies one flat setting to every board while each keeps its own thematic flag.
        /// </summary>
        public void SetFlatMaterial(bool flat)
        {
            Debug.Log("IslandView.SetFlatMaterial: " + flat);

            foreach (IslandBoardView boardView in _boardViews.Values)
            {
                boardView.SetFlatMaterial(flat, boardView.IslandBoard.IsThematic);
            }
        }

        public void SetBlockingPanels(BlockingPanel[] panels)
        {
            if (_mapAnimator != null)
            {
                _mapAnimator.SetBlockingPanels(panels);
            }
        }

        /// <summary>
        /// Delegates to the view of the land's owning board; fails for a land whose board has no
        /// view.
        /// </summary>
        public PieceView AddPiece(PieceController piece, LandController land, bool updateCountLabel)
        {
            return _boardViews[land.OwnerBoard].AddPiece(piece, land, updateCountLabel);
        }

        /// <summary>
        /// With a restricted destination, only the destination with that identifier is offered.
        /// Otherwise the set is every destination plus the land that holds each presence choice,
        /// lands only, each listed once, so both source and target lands get activated.
        /// </summary>
        private IEnumerable<LandController> FindLandChoicesForMovePresence(MovePresenceActivation activation, string restrictedDestination)
        {
            if (restrictedDestination != null)
            {
                return activation.DestinationChoices.Where(c => c.Identifier == restrictedDestination).Cast<LandController>();
            }
            else
            {
                return activation.DestinationChoices.Union(
                    activation.PresenceChoices.Where(p => p.OwnerLocationController.IsLand).Select(p => p.OwnerLocationController)
                    ).Where(l => l.IsLand).Cast<LandController>().Distinct();
            }
        }

        public void ActivateForMovePresence(MovePresenceActivation activation, MovePresenceActivationView activationView, string restrictedDestination, Action<PresenceController, LocationController> callback)
        {
            foreach (LandController land in FindLandChoicesForMovePresence(activation, restrictedDestination))
            {
                _boardViews[land.OwnerBoard].ActivateForMovePresence(activation, activationView, land, restrictedDestination, callback);
            }
        }

        public void DeactivateForMovePresence(MovePresenceActivation activation)
        {
            // Uses the unrestricted set of lands, so it also covers lands that were activated
            // under a restricted destination.
            foreach (LocationController location in activation.DestinationChoices.Union(
                    activation.PresenceChoices.Where(p => p.OwnerLocationController.IsLand).Select(p => p.OwnerLocationController)
                    ))
            {
                if (location.IsLand)
                {
                    // Land checks are needed here because destinations may include non-land
                    // locations, and ToLand is only called on lands.
                    _boardViews[location.ToLand().OwnerBoard].DeactivateForMovePresence(activation, location.ToLand());
                }
            }
        }

        public void UpdateDisplayForMovePresence(MovePresenceActivation activation, MovePresenceActivationView activationView, string restrictedChoice, string restrictedDestination, Action<PresenceController, LocationController> callback)
        {
            // Uses the same land set as activation, so updates reach exactly the lands a matching
            // activation touched.
            foreach (LandController land in FindLandChoicesForMovePresence(activation, restrictedDestination))
            {
                _boardViews[land.OwnerBoard].UpdateDisplayForMovePresence(activation, activationView, land, restrictedChoice, restrictedDestination, callback);
            }
        }

        public LandView FindLandView(LandController land)
        {
            return _boardViews[land.OwnerBoard].FindLandView(land);
        }

        /// <summary>
        /// Returns null when the owning land has no view or the piece is not under it.
        /// </summary>
        public PieceView FindPieceView(PieceController piece)
        {
            PieceView pieceView = null;

            if (piece.OwnerLandController != null)
            {
                LandView land = FindLandView(piece.OwnerLandController);

                if (land != null)
                {
                    pieceView = land.FindPieceView(piece);
                }
            }
            else
            {
                // shouldn't get here ... but we will for singletons :(
                Debug.LogWarning("Piece owner is null, using GetComponentsInChildren!");
                // Fallback scans every PieceView under this object and matches by controller; this
                // is slower than the land lookup.
                pieceView = GetComponentsInChildren<PieceView>().FirstOrDefault(v => v.Piece == piece);
            }

            return pieceView;
        }

        public IEnumerator ZoomToObject(Transform target, bool follow)
        {
            // Skipped when zoom is disabled here or the "BoardZooming" preference (default true)
            // is off; the coroutine then ends at once.
            if (_zoomAllowed && PlayerPrefsX.GetBool("BoardZooming", true))
            {
                if (_mapAnimator != null)
                {
                    yield return StartCoroutine(_mapAnimator.ZoomToObject(target, follow));
                }
            }
        }

        public void EnableFollowing(bool isEnabled)
        {
            if (_zoomAllowed && PlayerPrefsX.GetBool("BoardZooming", true))
            {
                if (_mapAnimator != null)
                {
                    _mapAnimator.EnableFollowing(isEnabled);
                }
            }
        }

        public IEnumerator ZoomToLand(LandController land, bool force = false)
        {
            if (_zoomAllowed)
            {
                // force bypasses only the player preference; SetZoomAllowed(false) still blocks
                // the zoom.
                if (force ||
                    PlayerPrefsX.GetBool("BoardZooming", true))
                {
                    if (_mapAnimator != null)
                    {
                        LandView landView = FindLandView(land);
                        yield return StartCoroutine(_mapAnimator.ZoomToLandView(landView));
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the zoom methods, this ignores _zoomAllowed. When zooming is turned off in
        /// preferences and not forced, it only clears the animator's animating flag.
        /// </summary>
        public IEnumerator ResetCamera(bool force = false)
        {
            if (_mapAnimator != null)
            {
                if (force ||
                PlayerPrefsX.GetBool("BoardZooming", true))
                {
                    yield return StartCoroutine(_mapAnimator.ResetCamera(force));
                }
                else
                {
                    _mapAnimator.SetAnimating(false);
                }
            }
        }

        public void SetAnimating(bool animating)
        {
            if (_mapAnimator != null)
            {
                _mapAnimator.SetAnimating(animating);
            }
        }

        public void SetZoomAllowed(bool allowed)
        {
            _zoomAllowed = allowed;
        }

        /// <summary>
        /// Depth-first walk over adjacency. The ignore list grows as boards are reached and is
        /// checked lazily by the Where filter, so a board found deeper in the walk is skipped when
        /// the outer loop reaches it, and cycles end.
        /// </summary>
        private void PrepareAdjacentBoardsForReposition(IslandBoardView rotatingBoard, List<IslandBoardView> ignoreBoards)
        {
            IEnumerable<IslandBoardView> adjacentBoards = rotatingBoard.AdjacentBoards.Where(b => (b != null) && !ignoreBoards.Contains(b));
            ignoreBoards.Add(rotatingBoard);

            foreach (IslandBoardView boardView in adjacentBoards)
            {
                boardView.transform.SetParent(rotatingBoard.transform);
                ignoreBoards.Add(boardView);
                PrepareAdjacentBoardsForReposition(boardView, ignoreBoards);
            }
        }

        /// <summary>
        /// Mirror of PrepareAdjacentBoardsForReposition with the same ignore rules; each board
        /// reachable from the rotating board is moved under the given parent.
        /// </summary>
        private void CleanupAdjacentBoardsAfterReposition(IslandBoardView rotatingBoard, List<IslandBoardView> ignoreBoards, Transform parent)
        {
            IEnumerable<IslandBoardView> adjacentBoards = rotatingBoard.AdjacentBoards.Where(b => (b != null) && !ignoreBoards.Contains(b));
            ignoreBoards.Add(rotatingBoard);

            foreach (IslandBoardView boardView in adjacentBoards)
            {
                boardView.transform.SetParent(parent);
                ignoreBoards.Add(boardView);
                CleanupAdjacentBoardsAfterReposition(boardView, ignoreBoards, parent);
            }
        }

        public void ShowLandNumbers(bool show)
        {
            foreach (IslandBoardView boardView in _boardViews.Values)
            {
                boardView.ShowLandNumbers(show);
            }
        }

        /// <summary>
        /// Only boards whose view carries a ShowFullIslandBoard component receive the panel; the
        /// others are skipped.
        /// </summary>
        public void SetFullCardPanel(FullCardPanel fullCardPanel)
        {
            foreach (IslandBoardView boardView in _boardViews.Values)
            {
                ShowFullIslandBoard boardIndicator = boardView.GetComponent<ShowFullIslandBoard>();

                if (boardIndicator != null)
                {
                    boardIndicator.FullCardPanel = fullCardPanel;
                }
            }
        }
    }
}
