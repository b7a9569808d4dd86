/*
 * Status effect tied to one presence-track node and the model that caused it. ToString tolerates a
 * null Source.
 */
using System;

namespace Handelabra.SpiritIsland.Engine.Model
{
	[Serializable]
	public class ChooseElementsStatusEffect : StatusEffect
	{
		public PresenceTrackNode  PresenceTrackNode { get; private set; }

		public override string
			Title =>
			"Choose Elements Status Effect";

		public ChooseElementsStatusEffect( BaseModel source, PresenceTrackNode node ) : base(source)
		{
			PresenceTrackNode = node;
		}

		public override string ToString()
		{
			return $"[{GetType().Name}: Source={ Source?.Title }]";
		}

	}
}
