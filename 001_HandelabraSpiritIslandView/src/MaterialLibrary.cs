using UnityEngine;

using System;

using Rotorz.Extras.Collections;

namespace Handelabra.SpiritIsland.View
{
	/// <summary>
	/// Editable collection entry for <see cref="OrderedDictionary_string_Material"/>.
	/// </summary>
	public sealed class EditableOrderedDictionary_string_Material : EditableEntry<OrderedDictionary_string_Material> { }

	[Serializable]
	[EditableEntry(typeof(EditableOrderedDictionary_string_Material))]
	public sealed class OrderedDictionary_string_Material : OrderedDictionary<string, Material> { }

	/// <summary>
	/// Materials by identifier (a spirit's), set up as an asset.
	/// </summary>
	[CreateAssetMenu]
	public class MaterialLibrary : ScriptableObject
	{
		public OrderedDictionary_string_Material materials;
	}
}
