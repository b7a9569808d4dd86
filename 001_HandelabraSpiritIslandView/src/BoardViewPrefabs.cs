/*
 * Serializable asset mapping string keys to island board view prefabs. Unity serializes the
 * concrete non-generic OrderedDictionary subclass, and the EditableEntry attribute links it to its
 * editor entry type.
 */
using UnityEngine;

using System;
using Handelabra.SpiritIsland.Engine;

using Rotorz.Extras.Collections;

namespace Handelabra.SpiritIsland.View
{
	/// <summary>
	/// Editable collection entry for <see cref="OrderedDictionary_string_IslandBoardView"/>.
	/// </summary>
	public sealed class EditableOrderedDictionary_string_IslandBoardView : EditableEntry<OrderedDictionary_string_IslandBoardView> { }


	[Serializable]
	[EditableEntry(typeof(EditableOrderedDictionary_string_IslandBoardView))]
	public sealed class OrderedDictionary_string_IslandBoardView : OrderedDictionary<string, IslandBoardView> { }

	[CreateAssetMenu]
	public class BoardViewPrefabs : ScriptableObject
	{
		public OrderedDictionary_string_IslandBoardView boards;
	}
}
