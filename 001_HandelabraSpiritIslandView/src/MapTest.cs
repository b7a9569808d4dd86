/*
 * Fills each active island board with a fixed set of test pieces when the scene starts, and logs
 * the name of whatever object a left click hits. Start walks the board views, refreshes placements
 * where an updater exists, then hands each board to TestFillingMap. TestFillingMap builds
 * throwaway games only so it can create piece controllers, and puts presence, blight and every
 * island piece type into every land through LandView.AddPiece. AddPresence then moves each
 * presence into a chosen slot, so each spirit's presence lands in its own slot.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using System.Linq;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class MapTest : MonoBehaviour
    {
        /// <summary>
        /// Turns the mouse position into a ray in Update; it must be assigned for click logging to
        /// work.
        /// </summary>
        public Camera Camera;

        public IslandBoardView[] IslandBoardViews;

        /// <summary>
        /// When false, every island piece type is added three times; when true, towns get four and
        /// dahan six.
        /// </summary>
        public bool Overfill = true;

        private void Start()
        {
            foreach( var boardView in IslandBoardViews)
            {
                // Inactive board views are skipped entirely, including the placement refresh.
                if( boardView.gameObject.activeSelf)
                {
                    if( boardView.PlacementUpdater != null)
                    {
                        boardView.PlacementUpdater.RefreshPlacements();
                    }

                    TestFillingMap(boardView);
                }
            }
        }

        private void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                RaycastHit hit;
                // Only objects with colliders can be hit and logged.
                if (Physics.Raycast(Camera.ScreenPointToRay(Input.mousePosition), out hit))
                {
                    Debug.Log("Click hit object: " + hit.transform.name, hit.transform);
                }
            }
        }

        /// <summary>
        /// Adds one presence to the land, then moves the returned view from whatever slot it was
        /// placed in to the sibling slot at `index` under the same parent. Both slots' count labels
        /// are refreshed afterwards. `index` must be below the parent's child count, or GetChild
        /// throws.
        /// </summary>
        private void AddPresence(PresenceController presence, LandView landView, int index)
        {
            var customPresence = landView.AddPiece(presence, true);
            if (customPresence != null)
            {
                var customSlot = customPresence.GetComponentInParent<PlacementSlot>();
                if (customSlot != null)
                {
                    var otherSlot = customSlot.transform.parent.GetChild(index);
                    // If the piece already sits in the target slot, nothing is moved and no labels
                    // are refreshed.
                    if (otherSlot != customSlot)
                    {
                        customPresence.transform.SetParent(otherSlot);
                        customSlot.UpdateCountLabel();
                        otherSlot.GetComponent<PlacementSlot>().UpdateCountLabel();
                    }
                }
            }
        }

        private void TestFillingMap(IslandBoardView boardView)
        {
            for (int i = 0; i < boardView.LandViews.Length; i++)
            {
                var landView = boardView.LandViews[i];
                landView.ShowLandNumber(true);
                landView.LandNumberLabel.text = landView.name;

                // A new one-spirit game is made for each of the first four available spirit
                // identifiers; the game left from the last pass (j = 3) is reused below for blight
                // and island pieces.
                Game game = null;
                for (int j = 0; j < 4; j++)
                {
                    game = new Game(new[] { "A" }, null, Constants.AvailableSpiritIdentifiers.Skip(j).Take(1));
                    var presenceController = new GameController(game).SpiritControllers.First().PresenceControllers.First();

                    AddPresence(presenceController, landView, j);
                    // Called twice with the same index, so slot j ends up holding two presence of
                    // spirit j.
                    AddPresence(presenceController, landView, j);
                }

                for (int j = 0; j < 3; j++)
                {
                    var blightPiece = new BlightPiece(game, game.OutOfGame);
                    var blightPieceController = new BlightPieceController(null, blightPiece);
                    landView.AddPiece(blightPieceController, true);
                }

                foreach (IslandPieceType type in typeof(IslandPieceType).GetEnumValues())
                {
                    // Defaults for any piece type not named in the switch: three pieces, 1 health,
                    // no damage.
                    int count = 3;
                    int hp = 1;
                    bool damage = false;
                    switch (type)
                    {
                        case IslandPieceType.Town:
                            count = 4;
                            hp = 4;
                            damage = true;
                            break;
                        case IslandPieceType.Dahan:
                            count = 6;
                            hp = 6;
                            damage = true;
                            break;
                        case IslandPieceType.City:
                            hp = 3;
                            damage = true;
                            break;
                    }

                    // Turning Overfill off only caps the count; health and damage settings stay as
                    // the switch set them.
                    if (!Overfill)
                    {
                        count = 3;
                    }

                    for (int j = 0; j < count; j++)
                    {
                        var islandPiece = new IslandPiece(game, game.OutOfGame, type, hp);
                        if (damage)
                        {
                            // Damage equals the loop index, so pieces show a rising damage range;
                            // for example, an overfilled Town with 4 health gets damage 0, 1, 2
                            // and 3.
                            islandPiece.SetDamageTaken(j);
                        }
                        var islandPieceController = new IslandPieceController(null, islandPiece);
                        landView.AddPiece(islandPieceController, true);
                    }
                }

                // Turns on every effect indicator of the land's defend indicator, when it has one.
                if (landView.DefendIndicator != null)
                {
                    for (int j = 0; j < landView.DefendIndicator.EffectIndicators.Length; j++)
                    {
                        landView.DefendIndicator.EffectIndicators[j].gameObject.SetActive(true);
                    }
                }
            }
        }
    }
}
