/*
 * Fills a terror level card's labels. A card with no victory conditions hides the title and level
 * and shows victory-when-revealed text; otherwise it shows the terror level name and builds one
 * template line per victory condition, keeping the explorer entry on the same line as the next
 * one. The built text is passed through TextHelper.ReplaceTemplates before display.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using System.Text;
using TMPro;

namespace Handelabra.SpiritIsland.View
{
    public class TerrorLevelCardView : CardView
    {
        public TextMeshProUGUI TerrorLevelLabel;

        public override void Configure(CardController card, bool frontSide)
        {
            base.Configure(card, frontSide);
            // Callers must pass a TerrorLevelCardController; other card types are not handled
            // here.
            TerrorLevelCardController tlc = card as TerrorLevelCardController;
            if (tlc.VictoryConditions == null)
            {
                TitleLabel.gameObject.SetActive(false);
                TerrorLevelLabel.gameObject.SetActive(false);
                BodyLabel.text = TextHelper.ReplaceTemplates("<size=75%>VICTORY</size>{BR}<size=25%>WHEN REVEALED</size>");
            }
            else
            {
                TitleLabel.text = "TERROR LEVEL";
                // TerrorLevel is one-based, so level 1 reads index 0 of TerrorLevelNames.
                TerrorLevelLabel.text = GameConstants.TerrorLevelNames[tlc.TerrorLevel - 1];

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("<size=35%>VICTORY CONDITION:</size>");

                foreach(var victory in tlc.VictoryConditions)
                {
                    string name = null;
                    bool newLine = true;
                    switch (victory)
                    {
                        case VictoryCondition.NoCities:
                            name = "City";
                            break;
                        case VictoryCondition.NoExplorers:
                            name = "Explorer";
                            newLine = false; // keep same line as town
                            break;
                        case VictoryCondition.NoTowns:
                            name = "Town";
                            break;
                    }

                    // Doubled braces give literal braces, e.g. City yields
                    // {City}<size=75%><space=-1.8em>{Without}<size=100%>: the Without template
                    // drawn smaller and pulled 1.8em left to overlap the piece.
                    var line = $"{{{name}}}<size=75%><space=-1.8em>{{Without}}<size=100%>";
                    sb.Append(line);

                    // No break after Explorer, so with the order Explorer, Town both entries share
                    // one line.
                    if (newLine)
                    {
                        sb.AppendLine();
                    }
                }
                BodyLabel.text = TextHelper.ReplaceTemplates(sb.ToString());
            }
        }
    }
}
