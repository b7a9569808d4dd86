/*
 * Animates a batch of piece moves one after another, then refreshes every location the batch
 * touched.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class MovePiecesActionView : GameActionView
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
            MovePiecesAction move = action as MovePiecesAction;

            // Held in a set, so a location touched by several movements is refreshed once. Moving
            // two pieces from A to B collects {A, B} and gives two refreshes rather than four.
            HashSet<LocationController> locationsToUpdate = new HashSet<LocationController>();

            foreach (Tuple<PieceController, LocationController, LocationController> set in move.PieceMovements)
            {
                PieceController piece = set.Item1;
                LocationController from = set.Item2;
                LocationController to = set.Item3;

                locationsToUpdate.Add(to);
                locationsToUpdate.Add(from);

                // Each animation is awaited before the next movement starts.
                yield return StartCoroutine(AnimateMovingPiece(move, piece, from, to));
            }

            // Refreshes run only after all the animations have finished.
            foreach (LocationController loc in locationsToUpdate)
            {
                UpdateLandViewIfNecessary(loc);
            }
        }
    }
}
