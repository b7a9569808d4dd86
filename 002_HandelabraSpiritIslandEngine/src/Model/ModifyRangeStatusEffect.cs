/*
 * Status effect that changes the range of a set of spirits by RangeModifier, tagged with its
 * source. The spirits are copied to a private list, and a null argument leaves that list null
 * rather than empty. Title and ToString both show the spirits by their titles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model.Definitions;

namespace Handelabra.SpiritIsland.Engine.Model
{
	[Serializable]
	public class ModifyRangeStatusEffect : StatusEffect
	{
		List<Spirit> _spiritsToModify;

		public IEnumerable<Spirit> SpiritsToModify => _spiritsToModify;
		public int  RangeModifier          { get; private set; }

		public override string  Title      => $"Modify Range: Source-{ Source.Title } Spirits-{ SpiritsToModify.Select(s => s.Title).ToCommaList() } Range-{ RangeModifier }";

		public ModifyRangeStatusEffect( BaseModel source, IEnumerable<Spirit> spiritsToModify, int rangeModifier ) : base (source)
		{
			_spiritsToModify = spiritsToModify?.ToList();
			RangeModifier = rangeModifier;
		}

		public override string ToString()
		{
			return $"[{GetType().Name}: Source={ Source.Title }, Spirits={ SpiritsToModify.Select(s => s.Title).ToCommaList() }, RangeModifier={ RangeModifier }]";
		}

	}
}
