/*
 * Binds the invader inspector's explore, build, ravage and discard views to the matching game
 * slots through the base panel's registration. The high-immigration view appears only when the
 * fourth invader card slot carries that identifier; otherwise it is hidden.
 */
using System.Linq;
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public class InvaderInspectorPanel : MultiInspectorPanel
    {
        public LocationView ExploreSlotView;
        public LocationView BuildSlotView;
        public LocationView RavageSlotView;
        public LocationView DiscardView;
        public LocationView HighImmigrationSlotView;

        public override void Configure(GameController gc)
        {
            base.Configure(gc);

            ConfigureLocation(gc.ExploreSlot, ExploreSlotView);
            ConfigureLocation(gc.BuildSlot, BuildSlotView);
            ConfigureLocation(gc.RavageSlot, RavageSlotView);
            ConfigureLocation(gc.DiscardSlot, DiscardView);

            // Skip(3).First() takes the fourth entry of InvaderCardSlots; First throws if there
            // are three or fewer.
            LocationController highImmigrationSlot = gc.InvaderCardSlots.Skip(3).First();
            if (highImmigrationSlot.Identifier == "HighImmigrationSlot")
            {
                HighImmigrationSlotView.gameObject.SetActive(true);
                ConfigureLocation(highImmigrationSlot, HighImmigrationSlotView);
            }
            else
			{
                HighImmigrationSlotView.gameObject.SetActive(false);
            }
        }
    }
}
