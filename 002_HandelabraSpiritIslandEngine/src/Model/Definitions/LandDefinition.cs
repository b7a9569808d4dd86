/*
 * Describes one land of an island board, parsed from an entry inside a board's "lands" array
 * rather than from a file of its own, so both JSON names are null. It records the land's number
 * and type and the starting count of each piece kind, including pieces with strife. It also
 * records adjacent lands as integers and the boards for which it is a corner land. Its Identifier
 * is built from type, board and number, so it is unique only while that triple is.
 */
using Boomlagoon.JSON;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Model.Definitions
{
    public class LandDefinition : BaseDefinition
    {
        /// <summary>
        /// Intentionally null so it doesn't try to load a set of JSON definitions
        /// automatically, which would fail since it isn't supported.
        /// </summary>
        public override string JSONFilename => null;
        public override string JSONBaseObjectName => null;

        public int Number { get; private set; }
        public LandType LandType { get; private set; }
        public int InitialDahan { get; private set; }
        public int InitialExplorers { get; private set; }
        public int InitialTowns { get; private set; }
        public int InitialCities { get; private set; }
        public int InitialBlight { get; private set; }

        public int InitialBeasts { get; private set; }
        public int InitialWilds { get; private set; }
        public int InitialDisease { get; private set; }

        public int InitialStrifeExplorers { get; private set; }
        public int InitialStrifeTowns { get; private set; }
        public int InitialStrifeCities { get; private set; }
        public IEnumerable<int> AdjacentLands { get; private set; }
        public IEnumerable<string> CornerLandForBoards { get; private set; }
        public string BoardIdentifier { get; private set; }
        public LandDefinition() : base()
        {
        }

        public LandDefinition(JSONObject jsonObject, string boardIdentifier) : base(jsonObject, false)
        {
        }

        public override void LoadJSON(JSONObject jsonObject)
        {
            // The board identifier and land type are required, and both are read before the
            // identifier is composed.
            BoardIdentifier = GetString(jsonObject, "boardIdentifier", false, false);
            Number = (int)GetInteger(jsonObject, "number", true, null);

            // .Value needs a non-null result from GetEnum, or it throws InvalidOperationException.
            LandType = GetEnum<LandType>(jsonObject, "landType", false, null).Value;
            // Joins the enum name, board identifier and number with no separator. A land of type T
            // on board "A" numbered 5 gets "TA5".
            Identifier = LandType.ToString() + BoardIdentifier + Number.ToString();

            // Each starting count passes 0 as the last argument. Number passes null instead, so
            // its cast to int needs a value from the JSON.
            InitialDahan = (int)GetInteger(jsonObject, "initialDahan", true, 0);
            InitialExplorers = (int)GetInteger(jsonObject, "initialExplorers", true, 0);
            InitialTowns = (int)GetInteger(jsonObject, "initialTowns", true, 0);
            InitialCities = (int)GetInteger(jsonObject, "initialCities", true, 0);
            InitialBlight = (int)GetInteger(jsonObject, "initialBlight", true, 0);

            InitialBeasts = (int)GetInteger(jsonObject, "initialBeasts", true, 0);
            InitialWilds = (int)GetInteger(jsonObject, "initialWilds", true, 0);
            InitialDisease = (int)GetInteger(jsonObject, "initialDisease", true, 0);

            InitialStrifeExplorers = (int)GetInteger(jsonObject, "initialStrifeExplorers", true, 0);
            InitialStrifeTowns = (int)GetInteger(jsonObject, "initialStrifeTowns", true, 0);
            InitialStrifeCities = (int)GetInteger(jsonObject, "initialStrifeCities", true, 0);
            // Adjacency is a required list of integers. Corner boards, read next, are optional
            // strings.
            AdjacentLands = GetArrayInt(jsonObject, "adjacentLands", false);
            CornerLandForBoards = GetArrayStr(jsonObject, "cornerLandForBoards", true);
        }
    }
}
