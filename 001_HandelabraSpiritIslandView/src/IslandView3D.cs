/*
 * Configures the 3D island display, using the island camera as map animator. When any board is
 * thematic it applies a thematic background material and sky color. Finishing configuration
 * refreshes each board's placements while the land mesh colliders of the other boards with
 * placement updaters are off, configures every board view, then turns those colliders back on.
 */
using System.Linq;
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class IslandView3D : IslandView
    {
        public MeshRenderer Background;

        public Material ThematicBackgroundMaterial;

        public Color ThematicSkyColor;

        public override void Configure(IslandController island, BoardStyle? boardStyle = null)
        {
            // Assigned before base.Configure so it is already set when the base setup runs.
            _mapAnimator = IslandCamera;
            base.Configure(island, boardStyle);
            if (Background != null)
            {
                if (island.IslandBoardControllers.Any(b => b.IsThematic))
                {
                    Background.material = ThematicBackgroundMaterial;
                    // The material and sky color change together; with no thematic board neither
                    // is touched.
                    IslandCamera.Camera.backgroundColor = ThematicSkyColor;
                }
            }
        }

        public override void FinishConfiguration()
        {
            base.FinishConfiguration();

            // Disable the land colliders of any boards with placement updaters
            foreach (var entry in _boardViews)
            {
                if (entry.Value.PlacementUpdater != null)
                {
                    foreach (var landView in entry.Value.LandViews)
                    {
                        landView.GetComponent<MeshCollider>().enabled = false;
                    }
                }
            }
            // Each updater board's colliders are enabled only around its own RefreshPlacements
            // call and disabled right after. So at refresh time the only enabled colliders among
            // updater boards are that board's; boards without an updater are never touched.
            foreach (var entry in _boardViews)
            {
                IslandBoardView boardView = entry.Value;
                if (boardView.PlacementUpdater != null)
                {
                    foreach (var landView in entry.Value.LandViews)
                    {
                        landView.GetComponent<MeshCollider>().enabled = true;
                    }
                    boardView.PlacementUpdater.RefreshPlacements();
                    foreach (var landView in entry.Value.LandViews)
                    {
                        landView.GetComponent<MeshCollider>().enabled = false;
                    }
                }

                // Every board view is configured here, whether or not it has an updater.
                boardView.Configure(entry.Key);
            }

            // Restores the colliders the passes above left disabled.
            foreach (var entry in _boardViews)
            {
                if (entry.Value.PlacementUpdater != null)
                {
                    foreach (var landView in entry.Value.LandViews)
                    {
                        landView.GetComponent<MeshCollider>().enabled = true;
                    }
                }
            }
        }
    }
}
