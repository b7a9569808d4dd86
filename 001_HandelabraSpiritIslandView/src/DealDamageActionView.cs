/*
 * After damage is dealt, plays an attack animation on each island piece that was a damage source,
 * then marks the damaged targets. A target is marked only when it was given more than zero damage
 * in the distribution, has DamageTaken above zero and still has CurrentHealth above zero. Sources
 * and targets without a view are skipped. The social helper is notified and one frame is yielded.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class DealDamageActionView : GameActionView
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
            DealDamageAction dealDamageAction = action as DealDamageAction;

            foreach(var source in dealDamageAction.DamageSources)
            {
                // Damage sources that are not island pieces get no animation.
                if(source is IslandPieceController damageIsland)
                {
                    var pieceView = IslandView.FindPieceView(damageIsland);

                    if(pieceView != null)
                    {
                        pieceView.AnimateDealingDamage();
                    }
                }
            }

            foreach(KeyValuePair<DamageTargetController, int> target in dealDamageAction.DamageDistribution)
            {
                if(target.Value > 0)
                {
                    // Targets that are not island pieces, and pieces whose CurrentHealth is zero,
                    // are never marked.
                    if(target.Key is IslandPieceController targetIsland && targetIsland.DamageTaken > 0 && targetIsland.CurrentHealth > 0)
                    {
                        Debug.Log("Damaged piece: " + targetIsland.Identifier);
                        var pieceView = IslandView.FindPieceView(targetIsland);

                        if (pieceView != null)
                        {
                            pieceView.ShowDamage(true);
                        }
                    }
                }
            }

            SISocialHelper.CheckDealDamageAction(action as DealDamageAction);
            yield return null;
        }
    }
}
