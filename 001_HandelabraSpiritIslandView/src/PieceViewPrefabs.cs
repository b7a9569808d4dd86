/*
 * Asset holding one view prefab per piece type, created from the asset menu and assigned in the
 * inspector; it has no logic.
 */
using UnityEngine;

using Handelabra.SpiritIsland.Engine;

namespace Handelabra.SpiritIsland.View
{
	/// <summary>
	/// Prefab container for piece views.
	/// </summary>
	[CreateAssetMenu]
	public class PieceViewPrefabs : ScriptableObject
	{
		public ExplorerView ExplorerPrefab;
		public TownView TownPrefab;
		public CityView CityPrefab;
		public DahanView DahanPrefab;
		public PresenceView PresencePrefab;
		public BlightView BlightPrefab;
	}
}
