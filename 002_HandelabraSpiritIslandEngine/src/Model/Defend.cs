/*
 * Records a defend amount placed on a land and the model it came from. All three values are fixed
 * once the object is constructed.
 */
using System;
using Handelabra.SpiritIsland.Engine.Model.Definitions;

namespace Handelabra.SpiritIsland.Engine.Model
{
	[Serializable]
	public class Defend: BaseModel
	{
		public Land OwnerLand { get; private set; }
		public BaseModel Source { get; private set; }
		public int Amount { get; private set; }
		/// <summary>
		/// Built from OwnerLand's ToString, so an amount of 2 gives a title ending in "-Defend-2".
		/// </summary>
		public override string Title => $"{OwnerLand}-Defend-{Amount}";

		public Defend(BaseModel source, Land ownerLand, int amount)
		{
			Source = source;
			OwnerLand = ownerLand;
			Amount = amount;
		}

		public override string ToString()
		{
			return $"[Defend: Source={Source}, OwnerLand={OwnerLand}, Amount={Amount}]";
		}
	}
}
