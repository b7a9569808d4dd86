using UnityEngine;

using System;

using Rotorz.Extras.Collections;

namespace Handelabra.SpiritIsland.View
{
	/// <summary>
	/// Editable collection entry for <see cref="OrderedDictionary_string_Color"/>.
	/// </summary>
	public sealed class EditableOrderedDictionary_string_Color : EditableEntry<OrderedDictionary_string_Color> { }

	[Serializable]
	[EditableEntry(typeof(EditableOrderedDictionary_string_Color))]
	public sealed class OrderedDictionary_string_Color : OrderedDictionary<string, Color> { }

	/// <summary>
	/// Colours by identifier (a spirit's or an adversary's), set up as an asset.
	/// </summary>
	[CreateAssetMenu]
	public class ColorLibrary : ScriptableObject
	{
		public OrderedDictionary_string_Color colors;
	}
}
