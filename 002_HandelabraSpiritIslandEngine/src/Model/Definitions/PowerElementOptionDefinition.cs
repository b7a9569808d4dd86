/*
 * Reads an element-cost option for a power: eight element counts, a required body text and a flag.
 * LoadJSON sets each missing cost to 0. It then overwrites Identifier with a name built from the
 * costs, so options are known by their cost mix rather than by any "identifier" key in the JSON.
 */
using Boomlagoon.JSON;

namespace Handelabra.SpiritIsland.Engine.Model.Definitions
{
    /// <summary>
    /// Each representation of an element layout for a given power card.
    /// </summary>
    public class PowerElementOptionDefinition : BaseDefinition
    {
        public override string JSONFilename { get { return null; } }
        public override string JSONBaseObjectName { get { return null; } }
        
        public int CostSun { get; private set; }
        public int CostMoon { get; private set; }
        public int CostFire { get; private set; }
        public int CostAir { get; private set; }
        public int CostWater { get; private set; }
        public int CostEarth { get; private set; }
        public int CostPlant { get; private set; }
        public int CostAnimal { get; private set; }

        /// <summary>
        /// Extra modifier to the power, such as "Gain 2 Fear".
        /// </summary>
        public string Body {get; private set;}

        public bool RequiresAnotherElementOption { get; private set; }

        public PowerElementOptionDefinition()
        { }

        /// <summary>
        /// The parameter named Body hides the property, hence this.Body below. With this
        /// constructor, Identifier stays null and RequiresAnotherElementOption stays false.
        /// </summary>
        public PowerElementOptionDefinition(int costSun, int costMoon, int costFire, int costAir, int costWater, int costEarth, int costPlant, int costAnimal, string Body)
        {
            CostSun = costSun;
            CostMoon = costMoon;
            CostFire = costFire;
            CostAir = costAir;
            CostWater = costWater;
            CostEarth = costEarth;
            CostPlant = costPlant;
            CostAnimal = costAnimal;
            this.Body = Body;
        }

        public override void LoadJSON(JSONObject jsonObject)
        {
            CostSun = (int)GetInteger(jsonObject, "costSun", true, 0);
            CostMoon = (int)GetInteger(jsonObject, "costMoon", true, 0);
            CostFire = (int)GetInteger(jsonObject, "costFire", true, 0);
            CostAir = (int)GetInteger(jsonObject, "costAir", true, 0);
            CostWater = (int)GetInteger(jsonObject, "costWater", true, 0);
            CostEarth = (int)GetInteger(jsonObject, "costEarth", true, 0);
            CostPlant = (int)GetInteger(jsonObject, "costPlant", true, 0);
            CostAnimal = (int)GetInteger(jsonObject, "costAnimal", true, 0);
            // Required: a missing "body" key throws from GetString.
            Body = GetString(jsonObject, "body", false);

            // Defaults to false when the key is absent.
            RequiresAnotherElementOption = (bool)GetBoolean(jsonObject, "requiresAnotherElementOption", true, false);
            
            // Must run after the costs are read. For costSun 1 and costFire 2 with the rest
            // absent, this gives Sun1-Moon0-Fire2-Air0-Water0-Earth0-Plant0-Animal0. Two options
            // with equal costs get the same identifier whatever their body.
            Identifier = string.Format("Sun{0}-Moon{1}-Fire{2}-Air{3}-Water{4}-Earth{5}-Plant{6}-Animal{7}", CostSun, CostMoon, CostFire, CostAir, CostWater, CostEarth, CostPlant, CostAnimal);
        }
    }
}
