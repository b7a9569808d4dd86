/*
 * Turns card text with brace templates into rich text with sprite, colour, size and indent tags.
 * ReplaceTemplates first resolves {BR} and {OR} by plain replacement, then runs a regex over every
 * remaining {...} token and maps keywords, tokens ending in digits, and other names to markup
 * tinted with the given colour; on mobile it also rewrites mouse wording to touch wording.
 * GetElementText builds an element cost string by feeding count-prefixed element tokens back
 * through ReplaceTemplates.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Handelabra.SpiritIsland.View
{
    public static class TextHelper
    {
        public static string ReplaceTemplates(string text, string hexColor = null, bool shortText = false, bool flavorText = false)
        {
            // Null and empty text are returned unchanged.
            if (String.IsNullOrEmpty(text))
                return text;

            // Default tint is white; the value is a hex string without '#', since the markup below
            // adds 'color=#' before it.
            if (hexColor == null)
                hexColor = "FFFFFF";

            // Flavour text keeps line breaks out by turning {BR} into a space.
            if (flavorText)
                text = text.Replace("{BR}", " ");
            else
                text = text.Replace("{BR}", Environment.NewLine);

            // Because the uppercase {BR} and {OR} are replaced here first, the evaluator's br and
            // or branches only see other letter cases such as {or}.
            if (shortText)
                text = text.Replace("{OR}", "/");
            else
                text = text.Replace("{OR}", "<b>OR</b>");

            MatchEvaluator evaluator = delegate (Match match)
            {
                string matchString = match.Value.Trim(new char[] { '{', '}' });

                if (matchString.ToLower() == "br")
                    return Environment.NewLine;
                else if (matchString.ToLower() == "or")
                    return "<size=125%><sprite name=\"SquiggleLeft\"> " +
                    "<color=#9B7451><b><i>or</i></b></color>" +
                    " <sprite name=\"SquiggleRight\"></size>";
                else if (matchString.ToLower() == "bullet")
                    return "•<indent=15>";
                else if (matchString.ToLower() == "endbullet")
                    return "</indent>";

                // HACK: we're just going to assume that if there's a number we're dealing with an element
                int elementNum;
                // A token whose last two characters parse as a number, e.g. {Fire12}, becomes the
                // Fire sprite overlaid by sprites named 1 and 2, each pulled left with negative
                // space so they overlap.
                bool isElement = Int32.TryParse(matchString.Substring(matchString.Length - 2), out elementNum);
                if (isElement)
                {
                    string type = matchString.Substring(0, matchString.Length - 2);
                    char firstNum = elementNum.ToString().First();
                    char secondNum = elementNum.ToString().Last();
                    return string.Format("<sprite name=\"{0}\" color=#{1}><space=-0.95em><sprite name=\"{2}\" color=#{3}><space=-0.55em><sprite name=\"{4}\" color=#{5}>", type, hexColor, firstNum, hexColor, secondNum, hexColor);
                }

                // Otherwise a single trailing digit, e.g. {Sun3}, gives the Sun sprite followed by
                // the plain text 3 pulled left under it.
                isElement = Int32.TryParse(matchString.Substring(matchString.Length - 1), out elementNum);
                if (isElement)
                {
                    string type = matchString.Substring(0, matchString.Length - 1);
                    return string.Format("<sprite name=\"{0}\" color=#{1}><space=-0.85em>{2}", type, hexColor, elementNum);
                }

                // default case is an icon
                return "<sprite name=\"" + matchString + "\" color=#" + hexColor + ">";
            };

            // Lazy match, so each {...} is replaced separately rather than as one span from the
            // first { to the last }.
            string regex = @"{.*?}";
            string newString = Regex.Replace(text, regex, evaluator);

            // Order matters: the right click and hover phrases are replaced before the general
            // click rules, which would otherwise turn right click into right tap.
            if (Application.isMobilePlatform)
            {
                newString = newString.Replace("right click ", "double tap ").Replace("right clicked ", "double tapped ").Replace("Right click ", "Double tap ");
                newString = newString.Replace("hover over ", "tap and hold ").Replace("Hover over ", "Tap and hold ");
                newString = newString.Replace("click ", "tap ").Replace("click.", "tap.").Replace("clicks", "taps").Replace("Click ", "Tap ").Replace("clicked", "tapped").Replace("clicking", "tapping");
            }

            return newString;
        }

        public static string GetElementText(PowerElementOption option)
        {
            StringBuilder builder = new StringBuilder();

            bool isFirst = true;
            // Elements follow their enum order, zero counts are skipped, and entries are separated
            // by single spaces.
            foreach (ElementType type in option.CostElements.Keys.OrderBy(c => c))
            {
                int count = option.CostElements[type];
                if (count > 0)
                {
                    if (!isFirst)
                    {
                        builder.Append(" ");
                    }
                    isFirst = false;
                    // Doubled braces emit literal braces, so count 2 with element type T gives
                    // 2{T}, whose token becomes the default icon sprite named after the element.
                    string elementText = ReplaceTemplates(string.Format("{0}{{{1}}}", count, type));
                    builder.Append(elementText);
                }
            }

            return builder.ToString();
        }
    }
}
