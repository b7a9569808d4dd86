/*
 * Creates a piece view from a 2D or 3D prefab set, which is loaded from Resources on first use and
 * then cached in static fields. The piece's kind flags choose the prefab. That prefab is
 * instantiated under the given parent, then activated and configured. Null is returned with a
 * warning when no prefab matches.
 */
using Handelabra.SpiritIsland.Engine.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public static class PieceViewFactory
    {

        public static PieceViewPrefabs PieceViewPrefabs2D;
        public static PieceViewPrefabs PieceViewPrefabs3D;

        public static PieceView CreatePieceView(PieceController piece, Transform parent, bool use3D)
        {
            PieceViewPrefabs prefabs;
            if (use3D == true)
            {
                if (PieceViewPrefabs3D == null)
                    PieceViewPrefabs3D = Resources.Load<PieceViewPrefabs>("PieceViewPrefabs3D");
                prefabs = PieceViewPrefabs3D;
            }
            else
            {
                if (PieceViewPrefabs2D == null)
                    PieceViewPrefabs2D = Resources.Load<PieceViewPrefabs>("PieceViewPrefabs2D");
                prefabs = PieceViewPrefabs2D;
            }
            PieceView prefab = null;

            // Flags are tested in the order blight, city, dahan, explorer, presence, town, and the
            // first true one wins. A piece with none of them gets no prefab.
            if (piece.IsBlight)
                prefab = prefabs.BlightPrefab;
            else if (piece.IsCity)
                prefab = prefabs.CityPrefab;
            else if (piece.IsDahan)
                prefab = prefabs.DahanPrefab;
            else if (piece.IsExplorer)
                prefab = prefabs.ExplorerPrefab;
            else if (piece.IsPresence)
                prefab = prefabs.PresencePrefab;
            else if (piece.IsTown)
                prefab = prefabs.TownPrefab;

            if (prefab != null)
            {
                PieceView view = GameObject.Instantiate(prefab, parent);
                // The instance is activated regardless of the prefab's own active state.
                view.gameObject.SetActive(true);
                if (piece != null)
                {
                    view.Configure(piece);
                    // A piece with identifier X gives an object named "PieceView X".
                    view.name = "PieceView " + piece.Identifier;
                }
                return view;
            }
            else
            {
                Debug.LogWarning("Prefab for piece view is null!");
                return null;
            }
        }

    }

}
