/*
 * On Awake, once, rewrites the attached TextMeshPro label's text through TextHelper template
 * replacement, colouring symbols with SymbolColor as hex.
 */
using UnityEngine;
using TMPro;

namespace Handelabra.SpiritIsland.View
{
	[RequireComponent(typeof(TextMeshProUGUI))]
	public class TemplateReplacer : MonoBehaviour
	{
		void Awake()
		{
			var text = GetComponent<TextMeshProUGUI>();
			text.text = TextHelper.ReplaceTemplates(text.text, HexColor.RGBToHex(SymbolColor), false, false);
		}

		public Color SymbolColor = Color.white;
	}
}
