/*
 * Describes one tutorial popup built from a JSON object for a given TutorialMoment: its text, its
 * display options, the state, action or activation it belongs to, and the lands, pieces and
 * interface elements it highlights or unhighlights. Optional keys left out of the JSON stay null,
 * or false for the flags. HasBeenShown, WillBeShown and HasBeenClosed are plain settable flags
 * kept in memory. The persisted "shown" flag lives in PlayerPrefs under a key built from the
 * action or activation and the variant.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boomlagoon.JSON;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;

namespace Handelabra.SpiritIsland.View
{
	public class TutorialPopup
	{
		public TutorialMoment Moment { get; private set; }

		public string Text { get; set; }
        // Another text maybe, for the portrait popup - if there isn't one then we will use this.Text
        public string PortraitText { get; set; }
		public string Sprite { get; set; }
		public bool IsModal { get; private set; }
		public bool ShrinkAfter { get; private set; }
		public bool IsLastGuided { get; private set; }
		public bool RequireClick { get; private set; }
		public float? Y { get; private set; }

		public StateType? State { get; private set; }
		public string Action { get; private set; }
		public string Variant { get; private set; }
		public string Activation { get; private set; }
		public string ZoomToLand { get; private set; }
		public bool ResetZoom { get; private set; }
		public IEnumerable<string> HighlightLands { get; private set; }
		public IEnumerable<string> UnhighlightLands { get; private set; }
		public IEnumerable<string> HighlightPieces { get; private set; }
		public IEnumerable<string> UnhighlightPieces { get; private set; }
		public IEnumerable<string> AllowActivations { get; private set; }
		public string HighlightInterface { get; private set; }
		public string UnhighlightInterface { get; private set; }

		public bool HasBeenShown { get; set; }
		public bool WillBeShown { get; set; }
		public bool HasBeenClosed { get; set; }

		public TutorialPopup(JSONObject jsonObject, TutorialMoment moment)
		{
			this.Moment = moment;
			// "text" is read without a presence check, unlike every other key.
			this.Text = jsonObject.GetString("text");
            if (jsonObject.ContainsKey("portraitText")) {
                this.PortraitText = jsonObject.GetString("portraitText");
            } else {
                this.PortraitText = this.Text;
            }
			if (jsonObject.ContainsKey("sprite"))
			{
				this.Sprite = jsonObject.GetString("sprite");
			}
			if (jsonObject.ContainsKey("modal"))
			{
				this.IsModal = jsonObject.GetBoolean("modal");
			}
			if (jsonObject.ContainsKey("shrinkAfter"))
			{
				this.ShrinkAfter = jsonObject.GetBoolean("shrinkAfter");
			}
			if (jsonObject.ContainsKey("lastGuided"))
			{
				this.IsLastGuided = jsonObject.GetBoolean("lastGuided");
			}
			if (jsonObject.ContainsKey("requireClick"))
			{
				this.RequireClick = jsonObject.GetBoolean("requireClick");
			}
			if (jsonObject.ContainsKey("y"))
			{
				// The JSON number is narrowed to float; when the key is absent, Y stays null.
				this.Y = (float)jsonObject.GetNumber("y");
			}
			if (jsonObject.ContainsKey("state"))
			{
				// Enum.Parse throws if the string does not name a StateType member, exactly as
				// spelled.
				this.State = (StateType)Enum.Parse(typeof(StateType), jsonObject.GetString("state"));
			}
			if (jsonObject.ContainsKey("action"))
			{
				this.Action = jsonObject.GetString("action");
			}
			if (jsonObject.ContainsKey("variant"))
			{
				this.Variant = jsonObject.GetString("variant");
			}
			if (jsonObject.ContainsKey("activation"))
			{
				this.Activation = jsonObject.GetString("activation");
			}
			if (jsonObject.ContainsKey("zoomToLand"))
			{
				this.ZoomToLand = jsonObject.GetString("zoomToLand");
			}
			if (jsonObject.ContainsKey("resetZoom"))
			{
				this.ResetZoom = jsonObject.GetBoolean("resetZoom");
			}
			if (jsonObject.ContainsKey("highlightLands"))
			{
				this.HighlightLands = jsonObject.GetArray("highlightLands").Select(o => o.Str).ToList();
			}
			if (jsonObject.ContainsKey("unhighlightLands"))
			{
				this.UnhighlightLands = jsonObject.GetArray("unhighlightLands").Select(o => o.Str).ToList();
			}
			if (jsonObject.ContainsKey("highlightPieces"))
			{
				this.HighlightPieces = jsonObject.GetArray("highlightPieces").Select(o => o.Str).ToList();
			}
			if (jsonObject.ContainsKey("unhighlightPieces"))
			{
				this.UnhighlightPieces = jsonObject.GetArray("unhighlightPieces").Select(o => o.Str).ToList();
			}
			// The JSON key is "allows", not "allowActivations".
			if (jsonObject.ContainsKey("allows"))
			{
				this.AllowActivations = jsonObject.GetArray("allows").Select(o => o.Str).ToList();
			}
			if (jsonObject.ContainsKey("highlightInterface"))
			{
				this.HighlightInterface = jsonObject.GetString("highlightInterface");
			}
			if (jsonObject.ContainsKey("unhighlightInterface"))
			{
				this.UnhighlightInterface = jsonObject.GetString("unhighlightInterface");
			}
		}

		/// <summary>
		/// Prefers Activation over Action for the label; for example, a non-modal popup with Action
		/// "Grow", no Activation and Variant "A" prints Popup (Grow-A): "text".
		/// </summary>
		public override string ToString()
		{
			string type = this.IsModal ? "Modal Popup" : "Popup";
			string phase = "";
			if (this.Action != null || this.Activation != null)
			{
				phase = $" ({this.Activation ?? this.Action}-{this.Variant})";
			}
			return $"{type}{phase}: \"{this.Text}\"";
		}

		/// <summary>
		/// Prefers Action over Activation, the reverse of ToString. With Action "Grow" and Variant
		/// "A", the key is "PopupShown-GrowA". Popups sharing the same action, or activation, and
		/// variant therefore share one stored flag. When both names are null, the key is just
		/// "PopupShown-" followed by the variant.
		/// </summary>
		public string PlayerPrefsKey()
		{
			string actionName = Action ?? Activation;
			return $"PopupShown-{actionName}{Variant}";
		}

		/// <summary>
		/// Writes under the same derived key that GetShownInPlayerPrefs reads, so both must see the
		/// same Action, Activation and Variant.
		/// </summary>
		public void SetShownInPlayerPrefs(bool shown)
		{
			PlayerPrefsX.SetBool(this.PlayerPrefsKey(), shown);
		}

		public bool GetShownInPlayerPrefs()
		{
			return PlayerPrefsX.GetBool(this.PlayerPrefsKey());
		}
	}
}
