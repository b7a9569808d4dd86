using System.Globalization;
using UnityEngine;

namespace Handelabra
{
    /// <summary>
    /// Converts between colours and hex strings such as "EB3234" (RGB) or "EB3234FF" (RGBA).
    /// </summary>
    public static class HexColor
    {
        /// <summary>
        /// A leading '#' is allowed; without an alpha part the colour is opaque.
        /// </summary>
        public static Color HexToRGB(string hex)
        {
            hex = hex.TrimStart('#');
            float r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber) / 255f;
            float g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber) / 255f;
            float b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber) / 255f;
            float a = hex.Length >= 8 ? byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) / 255f : 1f;
            return new Color(r, g, b, a);
        }

        /// <summary>
        /// Six hex digits, without alpha or '#'.
        /// </summary>
        public static string RGBToHex(Color color)
        {
            int r = Mathf.RoundToInt(Mathf.Clamp(color.r, 0f, 1f) * 255f);
            int g = Mathf.RoundToInt(Mathf.Clamp(color.g, 0f, 1f) * 255f);
            int b = Mathf.RoundToInt(Mathf.Clamp(color.b, 0f, 1f) * 255f);
            return r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
        }
    }
}
