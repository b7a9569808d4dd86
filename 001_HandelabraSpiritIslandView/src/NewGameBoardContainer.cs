/*
 * Holds the pool of island boards not yet placed on the island during new-game setup. Configure
 * fills it with one item view per board controller, and GetBoardView looks one up by name or picks
 * one at random. Dropping a placed board here returns it to the pool. Items are named by board
 * identifier, which both the lookup and Sort rely on.
 */
using Handelabra;
using Handelabra.SpiritIsland.View;
using Handelabra.SpiritIsland.Engine.Model;
using UnityEngine;
using UnityEngine.EventSystems;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.View
{
    public class NewGameBoardContainer : MonoBehaviour, IDropHandler
    {
        public Transform ItemParent;
        public NewGameViewController NewGameViewController;
        public NewGameBoardItemView BoardItemPrefab;
        public FullCardPanel FullCardPanel;

        public void Configure(GameController gc)
        {
            Clear();

            // Configure all of the board items that don't go on the island
            foreach (var ibc in gc.IslandBoardControllers.Values)
            {
                var item = Instantiate(BoardItemPrefab, ItemParent);
                // Naming the item after its identifier lets GetBoardView find it with
                // Transform.Find.
                item.name = ibc.Identifier;
                item.Configure(ibc);
                item.ShowFullIslandBoard.FullCardPanel = this.FullCardPanel;
            }
        }

        public void Clear()
        {
            ItemParent.DestroyAllChildren();
        }

        public NewGameBoardItemView GetBoardView(string identifier)
        {
            if (identifier != null)
            {
                // Find searches direct children only, so a board already moved onto the island
                // returns null.
                var child = ItemParent.Find(identifier);
                if (child != null)
                {
                    return child.GetComponent<NewGameBoardItemView>();
                }
                else
                {
                    return null;
                }
            }

            // We're asking for a random board
            var index = Random.Range(0, ItemParent.childCount);
            return ItemParent.GetChild(index).GetComponent<NewGameBoardItemView>();
        }

        public void OnDrop(PointerEventData data)
        {
            var view = GetDroppedView(data);

            Debug.Log("NewGameBoardContainer view dropped: " + view.name, view);

            var bv = view as NewGameBoardItemView;
            // Only boards dragged in from elsewhere, not already in the pool, and currently
            // draggable are accepted.
            if (bv != null && bv.transform.parent != ItemParent && bv.CanBeDragged())
            {
                bv.transform.SetParent(ItemParent);
                bv.Clear();
                NewGameViewController.RemoveBoardFromIsland(bv);

                // Keep the balanced boards in the right order
                Sort();
            }
        }

        public void Sort()
        {
            foreach (var bn in GameConstants.AvailableBalancedBoards)
            {
                // GameObject.Find searches the scene by name; moving each found board last among
                // its siblings in list order leaves them in AvailableBalancedBoards order.
                var board = GameObject.Find(bn);
                if (board != null)
                {
                    board.transform.SetAsLastSibling();
                }
            }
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
    }
}
