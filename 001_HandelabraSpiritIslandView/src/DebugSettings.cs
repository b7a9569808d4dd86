/*
 * Editor-created asset of game setup values, serialized by Unity and edited in the inspector. It
 * holds data only, and how each field is applied depends on the code that reads the asset.
 */
using UnityEngine;

using System;
using Handelabra.SpiritIsland.Engine;

namespace Handelabra.SpiritIsland.View
{
	[CreateAssetMenu]
	public class DebugSettings : ScriptableObject
	{
		public String UserName;
		public Boolean ContinueGame;
		public String ContinueFile;
		public int RandomSeed;
		public Boolean Tutorial;
		public String[] Boards;
		public String[] LayoutKeys;
		public String[] LayoutValues;
		public String[] Spirits;
		public String[] SpiritsUsingProgression;
		public String Adversary;
		public int AdversaryLevel;
		public String Scenario;
		public Handelabra.SpiritIsland.Engine.PracticeModeType[] PracticeModes;
		public String[] StackedMinorPowers;
		public String[] StackedMajorPowers;
		public String[] StackedInvaderCards;
		public Boolean DiscardAllMinorPowers;
		public String[] PowersInHand;
		public Handelabra.SpiritIsland.Engine.ElementType[] InitialElements;
		public int InitialEnergy;
		public int InitialFear;
		public String[] EarnedFearCards;
		public String[] StackedFearCards;
		public int InitialTerrorLevel;

        /// <summary>
        /// These three initializers give a newly created asset its starting values; the other
        /// fields start at their type's default until edited.
        /// </summary>
        public BoardStyle BoardStyle = BoardStyle.Textured3D;
        public String BlightCard = "Blight";
        public bool StartGame = true;
    }
}
