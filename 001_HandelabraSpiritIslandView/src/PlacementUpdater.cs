/*
 * Rebuilds the placement points on every land of an island board by casting a grid of rays and
 * keeping only interior hits. Old placements are destroyed first. Then each ray along negative z
 * that hits a collider spawns a placement prefab at the hit point, parented to the hit object. For
 * each land view, the new placements on its four edges are found by FindBorder and destroyed, and
 * the rest are stored in the land's placement list.
 */
using UnityEngine;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.View
{
    public class PlacementUpdater : MonoBehaviour
    {

        public IslandBoardView IslandBoardView;

        public Vector3 RaycastOrigin;

        public Transform PlacementPrefab;

        public float RaycastInterval;

        public Vector3 RaycastSize;

        public void RefreshPlacements()
        {
            foreach (var landView in IslandBoardView.LandViews)
            {
                foreach (Placement item in landView.PiecePlacements)
                {
                    // Detached before Destroy because Destroy only takes effect at the end of the
                    // frame; otherwise GetComponentsInChildren below would still find the old
                    // placements.
                    item.transform.SetParent(null);
                    Destroy(item.gameObject);
                }
                landView.PiecePlacements.Clear();
            }

            Vector3 position = RaycastOrigin + transform.position;
            int width = (int)RaycastSize.x;
            int height = (int)RaycastSize.y;
            HashSet<Placement> _toDestroy = new HashSet<Placement>();

            // The grid spans -width to width-1 on x and -height to height-1 on y, spaced
            // RaycastInterval apart. For example, a size of 2 by 1 gives 4 by 2 rays; size
            // components are truncated to whole numbers.
            for (int x = -width; x < width; x++)
            {
                for (int y = -height; y < height; y++)
                {
                    var offsetPosition = position + new Vector3(x * RaycastInterval, y * RaycastInterval);
                    Ray ray = new Ray(offsetPosition, Vector3.back);
                    // Only the nearest hit of each ray spawns a placement.
                    if (Physics.Raycast(ray, out RaycastHit hit))
                    {
                        var addedTransform = Instantiate(PlacementPrefab, hit.transform);
                        addedTransform.position = hit.point;
                        addedTransform.name = string.Format("Placement {0} {1}", x, y);
                    }
                }
            }

            foreach (var view in IslandBoardView.LandViews)
            {

                // PiecePlacements was cleared above, so this yields every placement spawned under
                // the land. The transform filter drops a Placement sitting on the land object
                // itself, which GetComponentsInChildren also returns.
                List<Placement> toBeRemoved = view.GetComponentsInChildren<Placement>()
                    .Except(view.PiecePlacements)
                    .Where(t => t.transform != view.transform)
                    .ToList();

                // Border placements from all four sides collect into one set shared across lands,
                // and each is destroyed once after the loop.
                _toDestroy.UnionWith(FindBorder(toBeRemoved, true, null));
                _toDestroy.UnionWith(FindBorder(toBeRemoved, false, null));
                _toDestroy.UnionWith(FindBorder(toBeRemoved, null, true));
                _toDestroy.UnionWith(FindBorder(toBeRemoved, null, false));

                view.PiecePlacements.AddRange(toBeRemoved.Except(_toDestroy));
            }

            foreach (var item in _toDestroy)
            {
                item.transform.SetParent(null);
                Destroy(item.gameObject);
            }
        }

        /// <summary>
        /// For one side, sorts the placements from that edge inward and keeps the first placement
        /// met in each column (bottom or top) or row (left or right). Positions within a quarter of
        /// the ray spacing count as the same column or row. With interval 1, placements at x 0.1
        /// and 0.2 share a column, so only the lower one is kept when bottom is true.
        /// </summary>
        IEnumerable<Placement> FindBorder(IEnumerable<Placement> transforms, bool? bottom, bool? left)
        {
            IEnumerable<Placement> sorted = null;
            if (bottom == true)
                sorted = transforms.OrderBy(t => t.transform.position.y);
            else if (bottom == false)
                sorted = transforms.OrderByDescending(t => t.transform.position.y);
            else if (left == true)
                sorted = transforms.OrderBy(t => t.transform.position.x);
            else if (left == false)
                sorted = transforms.OrderByDescending(t => t.transform.position.x);

            float epsilon = RaycastInterval / 4;

            var toKeep = new HashSet<Placement>();

            foreach (var t in sorted)
            {
                if (bottom != null &&
                    !toKeep.Any(m => Mathf.Abs(m.transform.position.x - t.transform.position.x) < epsilon))
                {
                    toKeep.Add(t);
                }
                else if (left != null &&
                    !toKeep.Any(m => Mathf.Abs(m.transform.position.y - t.transform.position.y) < epsilon))
                {
                    toKeep.Add(t);
                }
            }
            return toKeep;
        }

    }
}
