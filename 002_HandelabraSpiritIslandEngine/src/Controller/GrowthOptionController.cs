using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    /// <summary>
    /// A wrapper for the engine Growth Option class that implements game-specific logic and provides a simpler, more user-friendly interface.
    /// </summary>
    public class GrowthOptionController : BaseController
    {
        /// <inheritdoc/>
        public override BaseModel BaseModel => GrowthOption;

        /// <summary>
        /// Gets the underlying Growth Option class wrapped by the controller.
        /// </summary>
        public GrowthOption GrowthOption { get; private set; }

        /// <summary>
        /// Gets the type of growth.
        /// </summary>
        public GrowthType GrowthType => GrowthOption.GrowthType;

        /// <summary>
        /// Gets the number of presence if the growth type is add presence, otherwise null.
        /// </summary>
        public int? Number => GrowthOption.Number;

        /// <summary>
        /// Wraps the given growth option; type and number are read from it live, and Number is null
        /// for growth types other than add presence.
        /// </summary>
        public GrowthOptionController(GameController gameController, GrowthOption growthOption)
            : base(gameController)
        {
            GrowthOption = growthOption;
        }
    }
}
