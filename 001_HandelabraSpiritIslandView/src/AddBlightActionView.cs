/*
 * Animates blight being added to a land once the engine has done it. The HUD blight count is
 * refreshed first. Then, if the land has a view, each new blight piece gets a view and emerges one
 * after another, and its count label updates only after its emerge time has passed. The social
 * helper is told about the action in every case, even when no land view was found.
 */
using DG.Tweening;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class AddBlightActionView : GameActionView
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
            AddBlightAction abp = action as AddBlightAction;
            HUDView.UpdateBlight(action.GameController.BlightCardController);
            LandView landView = IslandView.FindLandView(abp.LandDestination);

            if (landView != null)
            {
                for (int i = 0; i < abp.AmountOfBlight; i++)
                {
                    // The newest blight pieces sit at the end of the land's list, so Reverse then
                    // Skip(i) picks the i-th newest. With AmountOfBlight 2, the loop takes the
                    // last piece and then the second-to-last.
                    BlightPieceController pieceController = abp.LandDestination.AllBlightPieceControllers.Reverse().Skip(i).First();
                    PieceView pieceView = landView.AddPiece(pieceController, true);

                    EffectsHelper.PlayEffect("Blight-Add");

                    float duration = GameConstants.PieceEmergeDuration;

                    if(pieceView.MeshRenderer != null)
                    {
                        // A 3D piece is pushed half a unit back along z and then slides forward by
                        // the same half unit, so it ends where AddPiece placed it.
                        pieceView.transform.localPosition += Vector3.back * .5f; 
                        pieceView.transform.DOBlendableLocalMoveBy(Vector3.forward * .5f, duration);
                    }
                    else if(pieceView.Image != null)
                    {
                        // A 2D piece has no mesh, so instead it fades in from fully transparent
                        // while growing from 1% of its scale.
                        Color col = pieceView.Image.color;
                        col.a = 0;
                        pieceView.Image.color = col;
                        pieceView.Image.DOFade(1f, duration);

                        Vector3 scale = pieceView.transform.localScale;
                        pieceView.transform.localScale = scale * .01f;
                        pieceView.transform.DOScale(scale, duration);
                    }

                    // Waiting out the emerge before the next iteration makes pieces appear one at
                    // a time rather than all at once.
                    yield return new WaitForSeconds(duration);
                    pieceView.UpdateCountLabel();
                }
            }

            SISocialHelper.CheckAddBlightAction(action as AddBlightAction);
        }
    }
}
