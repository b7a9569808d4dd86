/*
 * Builds one draggable spirit item per spirit controller under ItemParent and names each item
 * after its spirit identifier. GetSpiritView and Sort both find items by those names, so Configure
 * must run first.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model.Definitions;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class NewGameSpiritContainer : MonoBehaviour
    {
        public Transform ItemParent;

        public NewGameViewController NewGameViewController;
        public NewGameSpiritItemView SpiritItemPrefab;
        public FullCardPanel FullCardPanel;

        public void Configure(GameController gc)
        {
            // Clearing first means items from any earlier Configure call are not kept.
            ItemParent.DestroyAllChildren();

            foreach (SpiritController spiritController in gc.SpiritControllers)
            {
                NewGameSpiritItemView item = Instantiate(SpiritItemPrefab, ItemParent);
                // The name is set before Configure because the item reads its progression
                // preference by its own name.
                item.name = spiritController.Identifier;
                item.Configure(spiritController, FullCardPanel);
            }
        }

        public NewGameSpiritItemView GetSpiritView(string identifier)
        {
            Transform spirit = ItemParent.Find(identifier);
            if (spirit != null)
                return spirit.GetComponent<NewGameSpiritItemView>();

            return null;
        }

        public void Sort()
        {
            // Each found object is moved to the end in list order, so the items end up in
            // AvailableSpirits order; ids with no active object are skipped.
            foreach (string id in GameConstants.AvailableSpirits)
            {
                GameObject obj = GameObject.Find(id);
                if (obj != null)
                {
                    obj.transform.SetAsLastSibling();
                }
            }
        }
    }
}
