using Boomlagoon.JSON;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Model.Definitions
{
    // Scenarios, Aspects, Adversaries, levels all inherit from this and these can be applied in any combination
    public abstract class GameModifierDefinition : BaseDefinition
    {
        // In levels 3,5,6 this number adjusts how much blight we add for each player when
        // drawing blight cards during setup.
        public int? BlightCardBlightPerPlayerAdjustment { get; private set; }

        public int? AddTownToLandNumberOnEachBoard { get; private set; } 

        // Alternative for CampaignVariant Boss England
        public int? AddCityToLandNumberOnEachBoard { get; private set; }

        // Alternative for CampaignVariant Boss France
        public int? AddBlightToLandNumberOnEachBoard { get; private set; }

        // This usually moves the current card, but it can be passed multiple numbers for cycling invader cards,
        // like the Sacred River Scenario.
        public IEnumerable<int> MoveInvaderCard { get; private set; }

        /// <summary>
        /// Null when the JSON omits the key, which means no invader card is removed.
        /// </summary>
        public int? RemoveInvaderCard { get; private set; }
        public string AddInvaderSlotIdentifier { get; private set; }
        public string AddInvaderSlotTitle { get; private set; }
        public string AddInvaderSlotLeftOfPosition { get; private set; }

        /// <summary>
        /// Adjustments are nullable so a modifier that does not mention a value leaves it alone
        /// instead of forcing it to zero.
        /// </summary>
        public int? TownMaxHealthAdjustment { get; private set; }
        public int? CityMaxHealthAdjustment { get; private set; }

        public int? ExtraFearPerPlayer { get; private set; }

        // During setup, moved blight from a specific land number on each board to a new land.
        // This happens after we add all of the blight, so for example, on board A you coudl move
        // blight from land 2 to land 1. On board B if you did the same, it would move the blight twice.
        public IEnumerable<int> MoveBlightFromLandNumberToLandNumber { get; private set; }
        /// <summary>
        /// Like the health adjustments, null means this modifier does not change invader damage.
        /// </summary>
        public int? TownDamageAdjustment { get; private set; }
        public int? CityDamageAdjustment { get; private set; }

        // Used by Cruel France and Endless France
        public bool DiscardInvaderCardAddTownToLandWithFewestInvaders { get; private set; }
        /// <summary>
        /// Unlike the nullable adjustments, a missing key reads as false because GetBoolean is
        /// given a default.
        /// </summary>
        public bool RemoveAllTowns { get; private set; }

        // Used by the Bayou adversary to add an additional way the spirits could lose
        public string AdditionalLossCondition { get; protected set; }
        /// <summary>
        /// Read as an optional string, so it stays null when no extra loss condition exists.
        /// </summary>
        public string AdditionalLossConditionTitle { get; protected set; }

        public GameModifierDefinition() : base()
        {
        }

        public GameModifierDefinition(string identifier) : base(identifier)
        {
        }

        /// <summary>
        /// Every key here is optional, so a modifier that sets nothing loads with all adjustments
        /// null, arrays null and flags false.
        /// </summary>
        public override void LoadJSON(JSONObject jsonObject)
        {
            // this one can be set to null so we need to support that.
            BlightCardBlightPerPlayerAdjustment = GetInteger(jsonObject, "blightCardBlightPerPlayerAdjustment", true, null);

            AddTownToLandNumberOnEachBoard = GetInteger(jsonObject, "addTownToLandNumberOnEachBoard", true, null);

            AddCityToLandNumberOnEachBoard = GetInteger(jsonObject, "addCityToLandNumberOnEachBoard", true, null);

            AddBlightToLandNumberOnEachBoard = GetInteger(jsonObject, "addBlightToLandNumberOnEachBoard", true, null);

            // Null, not empty, when the key is absent, so callers must check for null before
            // enumerating.
            MoveInvaderCard = GetArrayInt(jsonObject, "moveInvaderCard", true);
            RemoveInvaderCard = GetInteger(jsonObject, "removeInvaderCard", true, null);

            AddInvaderSlotIdentifier = GetString(jsonObject, "addInvaderSlotIdentifier", true, false);
            AddInvaderSlotTitle = GetString(jsonObject, "addInvaderSlotTitle", true, false);
            AddInvaderSlotLeftOfPosition = GetString(jsonObject, "addInvaderSlotLeftOfPosition", true, false);
            // The three add-invader-slot fields only make sense together; a partial set is logged
            // as an error rather than rejected, and only the first missing field is reported.
            if (AddInvaderSlotIdentifier != null || AddInvaderSlotTitle != null || AddInvaderSlotLeftOfPosition != null)
            {
                if (AddInvaderSlotIdentifier == null)
                    Log.Error($"AdversaryList entry {this.Identifier} defined AddInvaderSlotTitle and/or AddInvaderSlotLeftOfPosition but not AddInvaderSlotIdentifier.");
                else if (AddInvaderSlotTitle == null)
                    Log.Error($"AdversaryList entry {this.Identifier} defined AddInvaderSlotIdentifier and/or AddInvaderSlotLeftOfPosition but not AddInvaderSlotTitle.");
                else if (AddInvaderSlotLeftOfPosition == null)
                    Log.Error($"AdversaryList entry {this.Identifier} defined AddInvaderSlotIdentifier and AddInvaderSlotTitle but not AddInvaderSlotLeftOfPosition.");
            }

            TownMaxHealthAdjustment = GetInteger(jsonObject, "townMaxHealthAdjustment", true, null);
            CityMaxHealthAdjustment = GetInteger(jsonObject, "cityMaxHealthAdjustment", true, null);

            ExtraFearPerPlayer = GetInteger(jsonObject, "extraFearPerPlayer", true, null);

            MoveBlightFromLandNumberToLandNumber = GetArrayInt(jsonObject, "moveBlightFromLandNumberToLandNumber", true);

            TownDamageAdjustment = GetInteger(jsonObject, "townDamageAdjustment", true, null);
            CityDamageAdjustment = GetInteger(jsonObject, "cityDamageAdjustment", true, null);

            RemoveAllTowns = GetBoolean(jsonObject, "removeAllTowns", true, false).Value;

            AdditionalLossCondition = GetString(jsonObject, "additionalLossCondition", true, false);
            AdditionalLossConditionTitle = GetString(jsonObject, "additionalLossConditionTitle", true, false);
        }
    }
}
