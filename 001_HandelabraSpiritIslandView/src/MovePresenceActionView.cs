/*
 * Animates presence moves one at a time and draws the spirit's presence onto the island. A
 * presence moving between lands uses the shared piece animation. A presence placed on a land from
 * elsewhere gets a new piece view, and when the spirit's presence panel is open, the panel's
 * presence view flies to that piece's on-screen position and hands over to it. After each move the
 * affected land views, destroyed presence, energy per turn and card plays are refreshed.
 */
using DG.Tweening;
using Handelabra.SpiritIsland.Engine.Controller;
using System;
using System.Collections;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    /// <summary>
    /// Custom because we want presences to show up above other pieces
    /// </summary>
    public class MovePresenceActionView : GameActionView
    {
        public override bool ImplementsDidPerformAction
        {
            get
            {
                return true;
            }
        }
        public override IEnumerator DidPerformAction(GameAction action)
        {
            MovePresenceAction move = action as MovePresenceAction;

            foreach (Tuple<PieceController, LocationController, LocationController> set in move.PieceMovements)
            {
                PresenceController presence = set.Item1.ToPresence();
                LocationController from = set.Item2;
                LocationController to = set.Item3;

                SpiritView spiritView = this.GameViewController.FindSpiritView(presence.OwnerSpiritController);

                if (to.IsLand)
                {
                    LandController land = to.ToLand();
                    LandView landView = this.IslandView.FindLandView(land);

                    if (from.IsLand)
                    {
                        Debug.Log("Moving presence between lands!");
                        yield return StartCoroutine(AnimateMovingPiece(move, presence, from, to));

                        UpdateLandViewIfNecessary(from);
                        UpdateLandViewIfNecessary(to);
                    }
                    else
                    {
                        // add piece which is being placed on the board
                        PieceView pieceView = this.IslandView.AddPiece(presence, land, true);

                        // place the presence above the other pieces
                        if (spiritView.PresencePanel.gameObject.activeSelf)
                        {
                            // The target sits half the piece's ZOffset away from the piece along
                            // Vector3.back. With a ZOffset of 0.2, it lies 0.1 units along
                            // Vector3.back.
                            Vector3 targetWorldPosition = pieceView.transform.position + Vector3.back * pieceView.ZOffset / 2.0f;
                            // The island camera projects the target to screen space, and the UI
                            // camera later turns that back into a world position, so the panel's
                            // presence view can fly to where the piece appears.
                            Vector3 screenPosition = this.IslandView.Camera.WorldToScreenPoint(targetWorldPosition);

                            // The real piece stays hidden until the flying presence view arrives.
                            pieceView.gameObject.SetActive(false);

                            PresenceView presenceView = spiritView.FindPresenceView(presence);
                            presenceView.SetInFront(true, 1);
                            presenceView.IgnoreLayout(true);
                            presenceView.SetHighlighted(false, null, true);

                            Vector3 pieceHomeWorldPosition = this.GameViewController.UICamera.ScreenToWorldPoint(screenPosition);

                            // Of the 0.7-second flight, the first 0.525 seconds is plain movement.
                            // The last 0.175 seconds adds a 65-degree tilt and a dimmer fade to
                            // 0.3 when the view has a mesh renderer.
                            float moveDuration = 0.7f;

                            presenceView.transform.DOMove(pieceHomeWorldPosition, moveDuration);

                            yield return new WaitForSeconds(moveDuration * 0.75f);

                            if (presenceView.MeshRenderer != null)
                            {
                                presenceView.transform.DORotate(new Vector3(65, 0, 0), moveDuration * 0.25f);
                                presenceView.DimmerImage.DOFade(0.3f, moveDuration * 0.25f);
                            }

                            yield return new WaitForSeconds(moveDuration * 0.25f);

                            // With zero duration, the image fade and the wait below take effect at
                            // once, so the piece reappears as the presence view vanishes.
                            float pieceFadeDuration = 0.0f;
                            presenceView.Image.DOFade(0, pieceFadeDuration);

                            pieceView.gameObject.SetActive(true);

                            yield return new WaitForSeconds(pieceFadeDuration);

                            // The flown presence view is hidden and detached from its parent.
                            presenceView.gameObject.SetActive(false);

                            presenceView.transform.SetParent(null);
                        }

                        // Runs whether or not the presence panel was open.
                        pieceView.UpdateCountLabel();
                    }
                    
                    // Runs after both the land-to-land path and the placement path.
                    landView.UpdateAllPieceViews();
                    landView.UpdateDefendIndicator();
                }

                // not targeting Out Of Game
                if (!to.IsOutOfGame && from.IsLand)
                {
                    // When both ends are lands, the source land gets this refresh in addition to
                    // the one after the animation.
                    LandView landView = this.IslandView.FindLandView(from.ToLand());
                    landView.UpdateAllPieceViews();
                    landView.UpdateDefendIndicator();
                }

                // wait to make sure piece view exists to get its position
                yield return null;

                // The spirit's panels are refreshed once per movement, after the frame wait.
                spiritView.PresencePanel.UpdateDestroyedPresence();
                spiritView.UpdateEnergyPerTurn(move, true);
                spiritView.UpdateCardPlays(move, null, true);
            }
        }
    }
}
