using Handelabra.SpiritIsland.Engine.Model;

// A factory class which instantiates the LocationController for a given Location.
namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class LocationControllerFactory
    {
        /// <summary>
        /// Always creates the base LocationController; there is no per-location lookup.
        /// </summary>
        public static LocationController CreateLocationController(GameController gameController, Location location)
        {
            return new LocationController(gameController, location);
        }
    }
}
