using Handelabra.SpiritIsland.Engine.Model;
using System.Collections.Generic;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    /// <summary>
    /// Controller for a power card; the card's power is run by the power controller made for it.
    /// </summary>
    public class PowerCardController : CardController
    {
        public PowerCard PowerCard { get; private set; }

        public PowerController PowerController { get; private set; }

        /// <summary>
        /// The cost to pay, with the adjustments of GameController.GetEnergyCostOfPowerCard; it
        /// can be negative, which gains energy when played.
        /// </summary>
        public int EnergyCost => GameController.GetEnergyCostOfPowerCard(this, this);

        public IEnumerable<ElementType> ElementTypes => PowerCard.ElementTypes;

        public string ArtistName => PowerCard.ArtistName;

        public IEnumerable<string> PowerBody => PowerCard.Power.Body;

        public PowerType PowerType => PowerCard.Power.PowerType;

        /// <summary>
        /// True is fast, as the power controller reports it with speed changes applied.
        /// </summary>
        public bool Speed => PowerController.Speed;

        public bool IsFast => Speed;

        public bool IsSlow => !Speed;

        public bool IsMajor => PowerType == PowerType.Major;

        public bool IsMinor => PowerType == PowerType.Minor;

        public bool IsUnique => PowerType == PowerType.Unique;

        /// <summary>
        /// The spirit whose location holds the card; null while no spirit holds it.
        /// </summary>
        public SpiritController OwnerSpiritController => OwnerLocationController?.Owner as SpiritController;

        public PowerCardController(GameController gameController, PowerCard powerCard) : base(gameController, powerCard)
        {
            PowerCard = powerCard;
            PowerController = PowerControllerFactory.CreatePowerController(gameController, this, powerCard.Power);
        }
    }
}
