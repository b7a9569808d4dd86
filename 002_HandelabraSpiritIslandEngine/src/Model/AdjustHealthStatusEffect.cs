/*
 * Records a status effect that shifts the health of one piece type by HealthModifier in a fixed
 * set of lands, tagged with the model that caused it. Its Title and ToString show the same fields
 * for display.
 */
using System;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model.Definitions;

namespace Handelabra.SpiritIsland.Engine.Model
{
	[Serializable]
	public class AdjustHealthStatusEffect : StatusEffect
	{
		List<Land>               _landsToAffect;

		public int               HealthModifier     { get; private set; }
		public IslandPieceType   PieceType          { get; private set; }
		public IEnumerable<Land> LandsToAffect      => _landsToAffect;

		public override string   Title              => $"Adjust Health: Source-{ Source.Title } HealthModifier-{ HealthModifier } PieceType-{ PieceType } LandsToAffect-{ LandsToAffect.ToCommaList() }";

		public AdjustHealthStatusEffect( BaseModel source, int healthModifier, IslandPieceType pieceType, IEnumerable<Land> landsToAffect ) : base (source)
		{
			StatusEffectType = StatusEffectType.AdjustHealth;
			HealthModifier = healthModifier;
			PieceType = pieceType;
			// Copies the lands into a private list, so later changes to the caller's sequence do
			// not alter the effect. landsToAffect must not be null, because AddRange throws on
			// null.
			_landsToAffect = new List<Land>();
			_landsToAffect.AddRange(landsToAffect);
		}

		public override string ToString()
		{
			return $"[{nameof(AdjustHealthStatusEffect)}: Source={ Source.Title } HealthModifier={ HealthModifier } PieceType={ PieceType } " +
				   $"LandsToAffect={ LandsToAffect.ToCommaList() }]";
		}

	}
}
