/*
 * Status effect that lets a set of spirits share presence, optionally only for power targeting,
 * tagged with its source. The spirits are copied to a private list, and a null argument leaves
 * that list null. ForPowerTargetingOnly appears in neither Title nor ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model.Definitions;

namespace Handelabra.SpiritIsland.Engine.Model
{
	[Serializable]
	public class SharePresenceStatusEffect : StatusEffect
	{
		List<Spirit> _spiritsToSharePresence;

		public IEnumerable<Spirit> SpiritsToSharePresence => _spiritsToSharePresence;
		public bool ForPowerTargetingOnly { get; private set; }

		public override string Title => $"Sharing Presence: Source-{ Source.Title } Spirits-{ SpiritsToSharePresence.Select(s => s.Title).ToCommaList() }";

		public SharePresenceStatusEffect( BaseModel source, IEnumerable<Spirit> spiritsToSharePresence, bool forPowerOnly ) : base (source)
		{
			_spiritsToSharePresence = spiritsToSharePresence?.ToList();
			ForPowerTargetingOnly = forPowerOnly;
		}

		public override string ToString()
		{
			return $"[{GetType().Name}: Source={ Source.Title }, Spirits={ SpiritsToSharePresence.Select(s => s.Title).ToCommaList() }]";
		}

	}
}
