/*
 * Wraps one level of an adversary as a game modifier, exposing its definition's fear-card counts,
 * effect text and difficulty. It also holds a link back to the adversary that owns it. Its setup
 * behaviour comes unchanged from GameModifier, driven by this level's definition.
 */
using System;
using Handelabra.SpiritIsland.Engine.Model.Definitions;

namespace Handelabra.SpiritIsland.Engine.Model
{
	[Serializable]
	public class AdversaryLevel : GameModifier
	{
		public Adversary OwnerAdversary { get; private set; }

		public AdversaryLevelDefinition AdversaryLevelDefinition => BaseDefinition as AdversaryLevelDefinition;

		public override string
			Title =>
			AdversaryLevelDefinition
			.GameEffectTitle;

		///////////////////////////////
		//Constructors
		///////////////////////////////
		public AdversaryLevel() : base()
		{ }
		public AdversaryLevel( AdversaryLevelDefinition definition ) : base(definition)
		{ }
		/// <summary>
		/// Adversary.SetDefinition calls this for each level, so OwnerAdversary stays null until
		/// the owning adversary sets its definition.
		/// </summary>
		public void SetOwnerAdversary( Adversary adversary )
		{
			this.OwnerAdversary = adversary;
		}
		///////////////////////////////
		//Define what the card can access outside of the engine.
		///////////////////////////////
		public int    LevelNumber                => AdversaryLevelDefinition.LevelNumber;
		public int    StageIFearCards            => AdversaryLevelDefinition.StageIFearCards;
		public int    StageIIFearCards           => AdversaryLevelDefinition.StageIIFearCards;
		public int    StageIIIFearCards          => AdversaryLevelDefinition.StageIIIFearCards;
		public string GameEffectTitle            => AdversaryLevelDefinition.GameEffectTitle;
		public string GameEffectBody             => AdversaryLevelDefinition.GameEffectBody;
		/// <summary>
		/// Adversary.Difficulty reads this from the level whose LevelNumber matches the chosen
		/// level.
		/// </summary>
		public int    Difficulty                 => AdversaryLevelDefinition.Difficulty;
	}
}
