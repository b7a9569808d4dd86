/*
 * Holds one island board from the "boards" array of IslandBoardList. It keeps its titles, the
 * board on its flip side and an optional ordering number. It also keeps its lands and sides as
 * nested definitions, and the board sides it may sit next to. The file and array names are also
 * public constants, so they can be read without an instance.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model.Definitions
{
    public class IslandBoardDefinition : BaseDefinition
    {
        public const string IslandBoardDefinitionFilename = "IslandBoardList";
        public const string IslandBoardDefinitionBaseObjectName = "boards";

        public override string JSONFilename => IslandBoardDefinitionFilename;
        public override string JSONBaseObjectName => IslandBoardDefinitionBaseObjectName;

        public string Title { get; private set; }
        public string ShortTitle { get; private set; }
        public string FlipSide { get; private set; }
        public IEnumerable<LandDefinition> LandDefinitions { get; private set; }
        public IEnumerable<SideDefinition> SideDefinitions { get; private set; }
        public int? ThematicBoardOrdering { get; private set; }
        public IEnumerable<string> AllowedAdjacentBoardSides { get; private set; }

        public IslandBoardDefinition() : base()
        {
        }

        public IslandBoardDefinition(string identifier) : base(identifier)
        {
        }

        public override void LoadJSON(JSONObject jsonObject)
        {
            // The identifier is read from the JSON here as an optional string.
            Identifier = GetString(jsonObject, "identifier", true, false);
            Title = GetString(jsonObject, "title", true, false);
            FlipSide = GetString(jsonObject, "flipSide", true, false);
            ThematicBoardOrdering = GetInteger(jsonObject, "thematicBoardOrdering", true, null);

            // Falls back to Title when no short title is given, so ShortTitle is null only when
            // Title is too.
            ShortTitle = GetString(jsonObject, "shortTitle", true, false); // a short title for use in special cases.
            if (ShortTitle == null)
            {
                ShortTitle = Title;
            }

            // Each entry of "lands" becomes a LandDefinition and each entry of "sides" a
            // SideDefinition. Lands are required and sides are optional.
            LandDefinitions = GetArrayDefinition<LandDefinition>(jsonObject, "lands", false);
            SideDefinitions = GetArrayDefinition<SideDefinition>(jsonObject, "sides", true);
            AllowedAdjacentBoardSides = GetArrayStr(jsonObject, "allowedAdjacentBoardSides", true);
        }
    }
}
