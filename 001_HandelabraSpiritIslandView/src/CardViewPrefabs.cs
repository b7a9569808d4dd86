/*
 * Asset holding the card, spirit panel and innate power view prefabs. It is created from the
 * Create asset menu and filled in the Unity inspector, and it has no logic of its own.
 */
using UnityEngine;

using Handelabra.SpiritIsland.Engine;

namespace Handelabra.SpiritIsland.View
{
	[CreateAssetMenu]
	public class CardViewPrefabs : ScriptableObject
	{
		/// <summary>
		/// Several card kinds have both a full-size and a small prefab, and some also have separate
		/// front and back prefabs.
		/// </summary>
		public CardView PowerCardFrontPrefab;
		public CardView PowerSmallCardFrontPrefab;
		public CardView FearCardFrontPrefab;
		public CardView FearSmallCardFrontPrefab;
		public CardView InvaderCardFrontPrefab;
		public CardView InvaderCardBackPrefab;
		public CardView InvaderSmallCardFrontPrefab;
		public CardView InvaderSmallCardBackPrefab;
		public CardView BlightCardPrefab;
		public CardView BlightSmallCardPrefab;
		public CardView TerrorLevelCardPrefab;
		public CardView TerrorLevelSmallCardPrefab;
		public CardView ScenarioCardFrontPrefab;
		public CardView ScenarioCardBackPrefab;
		public CardView AdversaryCardFrontPrefab;
		public CardView AdversaryCardBackPrefab;
		public CardView FullCardBackPrefab;
		public CardView SmallCardBackPrefab;

		public SpiritView SpiritPanelFrontPrefab;
		public SpiritView SpiritPanelBackPrefab;
		public PowerView InnatePowerSmallPrefab;
	}
}
