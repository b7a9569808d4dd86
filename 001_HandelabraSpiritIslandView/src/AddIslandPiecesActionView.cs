/*
 * Animates pieces the engine has placed on lands, choosing the animation by what caused the
 * addition: an explore, a build, or a new Dahan joining another Dahan already in that land. For
 * each movement that ends on a land, a piece view is created first. The camera then zooms to it
 * while the piece stays hidden, and the piece is shown in front. Camera following is paused while
 * the piece emerges and turned back on before the camera reset. Nothing is animated for
 * unsuccessful actions or for destinations that are not lands. Additions matching none of the
 * three causes only log a warning and refresh the count label.
 */
using DG.Tweening;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class AddIslandPiecesActionView : GameActionView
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
            AddIslandPiecesAction addPieces = action as AddIslandPiecesAction;
           
            // An unsuccessful action ends the coroutine without touching any view.
            if(addPieces.IsSuccessful)
            {
                foreach(var movement in addPieces.PieceMovements)
                {
                    // Each movement is a tuple of piece, origin location and destination location.
                    // The origin is read but not used in any of the animations below.
                    var piece = movement.Item1;
                    var fromLoc = movement.Item2;
                    var toLoc = movement.Item3;

                    if (toLoc.IsLand)
                    {
                        LandController to = toLoc.ToLand();
                        PieceView pieceView = IslandView.AddPiece(piece, to, false);
                        Debug.Log($"Added piece at {pieceView.transform.position}", pieceView);

                        // An explored piece starts at the town or city of the explore's source
                        // land and travels to the spot AddPiece gave it in the target land. If
                        // SourceLand is null, the piece gets no animation and no label refresh.
                        if(action.SourceGameAction is ExploreAction explore)
                        {
                            if(explore.SourceLand != null)
                            {
                                Debug.Log("Source land: " + explore.SourceLand.Identifier);
                                // The target is captured before the piece is moved away, because
                                // it is where the final move must end.
                                Vector3 targetLocalPos = pieceView.transform.localPosition;
                                LandView sourceLandView = IslandView.FindLandView(explore.SourceLand);
                                var townOrCityWorldPos = sourceLandView.FindTownOrCityPosition();

                                Debug.Log($"Source pos: {townOrCityWorldPos}", sourceLandView);
                                // The town or city position is in world space, so it is converted
                                // into the piece's parent space. Its z is then replaced by the
                                // piece's own ZOffset so the piece keeps its usual depth.
                                Vector3 sourceLocalPos = pieceView.transform.parent.InverseTransformPoint(townOrCityWorldPos);
                                sourceLocalPos.z = pieceView.ZOffset;
                                Vector3 originalScale = pieceView.transform.localScale;

                                pieceView.transform.localPosition = sourceLocalPos;
                                // The piece is hidden during the zoom so it cannot be seen sitting
                                // at the source before its emerge begins.
                                pieceView.gameObject.SetActive(false);

                                yield return StartCoroutine(IslandView.ZoomToObject(pieceView.transform, true));

                                pieceView.gameObject.SetActive(true);
                                pieceView.SetInFront(true);
                                IslandView.EnableFollowing(false);

                                float emergeDuration = GameConstants.PieceEmergeDuration;

                                // From an ocean source, a 3D piece rises up out of the land
                                // surface. Otherwise it grows from 1% while moving a tenth of the
                                // way toward the target.
                                if(explore.SourceLand.LandType == LandType.Ocean && pieceView.MeshRenderer != null)
                                {
                                    // The 3D ocean case starts half a unit back of the source
                                    // point and moves straight to the source's x and y at the
                                    // target's z, so it rises into place without travelling
                                    // sideways during the emerge.
                                    pieceView.transform.localPosition = sourceLocalPos + Vector3.back * .5f; 
                                    Vector3 landMeshPos = sourceLocalPos;
                                    landMeshPos.z = targetLocalPos.z;

                                    EffectsHelper.PlayEffect("Explore-Emerge-Ocean");
                                    pieceView.transform.DOLocalMove(landMeshPos, emergeDuration);
                                }
                                else
                                {
                                    // Lerp at 0.1 places the end of the emerge a tenth of the way
                                    // to the target. With source x 0 and target x 10, the piece
                                    // grows while drifting to x 1.
                                    pieceView.transform.localScale = originalScale * 0.01f;
                                    EffectsHelper.PlayEffect("Explore-Emerge-City");
                                    pieceView.transform.DOLocalMove(Vector3.Lerp(sourceLocalPos, targetLocalPos, .1f), emergeDuration);
                                    pieceView.transform.DOScale(originalScale, emergeDuration);
                                }
                                
                                // The emerge and a pause both finish before following is turned
                                // back on and the main move starts.
                                yield return new WaitForSeconds(emergeDuration);
                                yield return new WaitForSeconds(GameConstants.PauseDuration);
                                IslandView.EnableFollowing(true);

                                float moveDuration = GameConstants.PieceMoveDuration;
                                pieceView.transform.DOLocalMove(targetLocalPos, moveDuration);

                                // Footstep effects depend on each land. If either land has no
                                // effect, the whole move instead plays the single "Explore" effect
                                // once.
                                string firstStepsEffect = EffectsHelper.GetExploreEffectForLand(explore.SourceLand);
                                string lastStepsEffect = EffectsHelper.GetExploreEffectForLand(explore.LandTargetForInvaderAction);

                                if(firstStepsEffect != null && lastStepsEffect != null)
                                {
                                    // There are 3 footsteps normally, 4 when AnimationSpeedFactor
                                    // is 0.7 or less, and 2 when it is 2 or more. The move time is
                                    // split evenly among them, so a 1.2 s move with 4 steps plays
                                    // one every 0.3 s.
                                    int footsteps = 3;
                                    if(GameConstants.AnimationSpeedFactor <= 0.7)
                                    {
                                        footsteps += 1;
                                    }
                                    else if(GameConstants.AnimationSpeedFactor >= 2)
                                    {
                                        footsteps -= 1;
                                    }
                                    float stepDuration = moveDuration / footsteps;
                                    for(int i = 0; i < footsteps; i++)
                                    {
                                        // The first step uses the source land's effect, and with
                                        // four steps the second does too. The remaining steps use
                                        // the target land's effect: with 3 steps this gives
                                        // source, target, target, and with 2 steps source, target.
                                        if(i == 0 || (i == 1 && footsteps == 4))
                                        {
                                            EffectsHelper.PlayEffect(firstStepsEffect);
                                        }
                                        else
                                        {
                                            EffectsHelper.PlayEffect(lastStepsEffect);
                                        }
                                        yield return new WaitForSeconds(stepDuration);
                                    }
                                }
                                else
                                {
                                    EffectsHelper.PlayEffect("Explore");
                                    yield return new WaitForSeconds(moveDuration);
                                }

                                pieceView.UpdateCountLabel();
                                yield return new WaitForSeconds(GameConstants.PauseDuration);
                                pieceView.SetInFront(false);

                                // The camera reset is awaited, so the next movement in the list is
                                // not handled until it finishes.
                                yield return StartCoroutine(IslandView.ResetCamera());
                            }
                        }
                        else if(action.SourceGameAction is BuildAction build)
                        {
                            Debug.Log("Build!");

                            // A built piece emerges at its own spot rather than travelling from
                            // anywhere. Its position is saved before the zoom so the 3D rise can
                            // end there.
                            Vector3 localPos = pieceView.transform.localPosition;
                            pieceView.gameObject.SetActive(false);

                            yield return StartCoroutine(IslandView.ZoomToObject(pieceView.transform, true));

                            IslandView.EnableFollowing(false);
                            pieceView.gameObject.SetActive(true);
                            pieceView.SetInFront(true);

                            float emergeDuration = GameConstants.PieceEmergeDuration;
                            if(pieceView.MeshRenderer != null)
                            {
                                // A 3D building starts a full unit back, twice the offset used for
                                // blight, and slides forward to its place.
                                pieceView.transform.localPosition = localPos + Vector3.back * 1f; 
                                pieceView.transform.DOLocalMove(localPos, emergeDuration);
                            }
                            else if(pieceView.Image != null)
                            {
                                Color col = pieceView.Image.color;
                                col.a = 0;
                                pieceView.Image.color = col;
                                pieceView.Image.DOFade(1f, emergeDuration);

                                Vector3 scale = pieceView.transform.localScale;
                                pieceView.transform.localScale = scale * .01f;
                                pieceView.transform.DOScale(scale, emergeDuration);
                            }
                            yield return new WaitForSeconds(emergeDuration);

                            // The count label updates after the emerge and before the build sound.
                            // Only Town and City get a sound; other building types play none.
                            pieceView.UpdateCountLabel();

                            if(build.BuildingType == IslandPieceType.Town)
                            {
                                EffectsHelper.PlayEffect("Build-Town");
                            }
                            else if(build.BuildingType == IslandPieceType.City)
                            {
                                EffectsHelper.PlayEffect("Build-City");
                            }

                            yield return new WaitForSeconds(GameConstants.PauseDuration);

                            IslandView.EnableFollowing(true);
                            // Here the camera reset is awaited before SetInFront(false), the
                            // opposite order from the explore and Dahan paths.
                            yield return StartCoroutine(IslandView.ResetCamera());
                            pieceView.SetInFront(false);
                        }
                        else if(piece is IslandPieceController targetIsland && targetIsland.IslandPieceType == IslandPieceType.Dahan)
                        {
                            // A new Dahan is animated from the first other Dahan in the same land.
                            // If there is none, the piece gets no animation and its count label is
                            // not updated.
                            PieceController otherCurrentDahan = piece.OwnerLandController.Dahan.FirstOrDefault(d => d != piece);

                            if(otherCurrentDahan != null)
                            {
                                PieceView otherDahanView = IslandView.FindPieceView(otherCurrentDahan);

                                Debug.Log("Adding new Dahan from other Dahan: " + otherDahanView.name, otherDahanView);

                                Vector3 otherDahanWorldPos = otherDahanView.transform.position;
                                // The other Dahan's world position is converted into this piece's
                                // parent space so both positions can be interpolated in one space.
                                Vector3 sourceLocalPos = pieceView.transform.parent.InverseTransformPoint(otherDahanWorldPos);

                                Vector3 originalLocalPos = pieceView.transform.localPosition;
                                Vector3 originalScale = pieceView.transform.localScale;

                                pieceView.transform.localPosition = sourceLocalPos;
                                pieceView.gameObject.SetActive(false);

                                yield return StartCoroutine(IslandView.ZoomToObject(pieceView.transform, true));

                                pieceView.gameObject.SetActive(true);
                                pieceView.SetInFront(true);
                                IslandView.EnableFollowing(false);

                                float emergeDuration = GameConstants.PieceEmergeDuration;
                                pieceView.transform.localScale = originalScale * .01f;
                                // The piece grows while covering 30% of the way from the other
                                // Dahan to its own spot. After the pause, it moves the remaining
                                // distance.
                                pieceView.transform.DOLocalMove(Vector3.Lerp(sourceLocalPos, originalLocalPos, 0.3f), emergeDuration);
                                pieceView.transform.DOScale(originalScale, emergeDuration);

                                EffectsHelper.PlayEffect("Dahan-Add");

                                yield return new WaitForSeconds(emergeDuration);
                                
                                yield return new WaitForSeconds(GameConstants.PauseDuration);
                                IslandView.EnableFollowing(true);

                                float moveDuration = GameConstants.PieceMoveDuration;
                                pieceView.transform.DOLocalMove(originalLocalPos, moveDuration);
                                yield return new WaitForSeconds(moveDuration);

                                pieceView.UpdateCountLabel();
                                yield return new WaitForSeconds(GameConstants.PauseDuration);

                                yield return StartCoroutine(IslandView.ResetCamera());
                                pieceView.SetInFront(false);
                            }
                        }
                        else
                        {
                            // This branch is the only one that refreshes the label without any
                            // animation.
                            Debug.LogWarning($"No animation handled for AddIslandPiecesActionView: {action}");
                            pieceView.UpdateCountLabel();
                        }
                    }
                }
            }
        }
    }
}
