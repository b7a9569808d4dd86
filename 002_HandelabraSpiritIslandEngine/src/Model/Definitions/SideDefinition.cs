/*
 * Describes one side of an island board, read from an entry in a board's "sides" array. It holds
 * the board and side number, start and end marks, and a land identifier, and computes its title on
 * each access.
 */
using Boomlagoon.JSON;

namespace Handelabra.SpiritIsland.Engine.Model.Definitions
{
    public class SideDefinition : BaseDefinition
    {
        /// <summary>
        /// Intentionally null so it doesn't try to load a set of JSON definitions
        /// automatically, which would fail since it isn't supported.
        /// </summary>
        public override string JSONFilename => null;
        public override string JSONBaseObjectName => null;

        /// <summary>
        /// Board "A", side 2 and land "L" give "Side A-2-L".
        /// </summary>
        public string Title => "Side " + BoardIdentifier + "-" + SideNumber.ToString() + "-" + LandIdenifier;

        public int SideNumber { get; private set; }
        public int StartMark { get; private set; }
        public int EndMark { get; private set; }
        public string LandIdenifier { get; private set; }
        public string BoardIdentifier { get; private set; }

        public SideDefinition() : base()
        {
        }

        public SideDefinition(JSONObject jsonObject) : base(jsonObject, false)
        {
        }

        public override void LoadJSON(JSONObject jsonObject)
        {
            BoardIdentifier = GetString(jsonObject, "boardIdentifier", true, false);
            // The cast to int throws if GetInteger returns null, and the same holds for both marks
            // below.
            SideNumber = (int)GetInteger(jsonObject, "number", true, null);

            // Joins board and side number with no separator, so board "A" side 2 gives "A2". It is
            // composed only after both are read.
            Identifier = BoardIdentifier + SideNumber.ToString();

            StartMark = (int)GetInteger(jsonObject, "startMark", true, null);
            EndMark = (int)GetInteger(jsonObject, "endMark", true, null);
            LandIdenifier = GetString(jsonObject, "landIdentifier", true, false);
        }
    }
}
