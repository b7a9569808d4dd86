/*
 * After a power is used, waits for the island camera reset to finish, then passes the action to
 * the social helper.
 */
using System.Collections;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.View
{
    public class UsePowerActionView : GameActionView
    {
        public override bool ImplementsDidPerformAction { get { return true; } }
        public override IEnumerator DidPerformAction(GameAction action)
        {
            yield return StartCoroutine(IslandView.ResetCamera());

            SISocialHelper.CheckUsePowerAction(action as UsePowerAction);
        }
    }
}
