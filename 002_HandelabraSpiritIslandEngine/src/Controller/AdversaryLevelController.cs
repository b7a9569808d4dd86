/*
 * Exposes one adversary level's fear card counts and game effect text, and answers damage
 * adjustment questions for that level. Town or city pieces that deal damage get the level's town
 * or city value when that value is set. Any other source falls back to the base answer of null.
 */
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class AdversaryLevelController : BaseController
    {
        public override BaseModel BaseModel => AdversaryLevel;
        public AdversaryLevel AdversaryLevel { get; private set; }

        public override string Title => AdversaryLevel.GameEffectTitle;

        public int LevelNumber => AdversaryLevel.LevelNumber;
        public int StageIFearCards => AdversaryLevel.StageIFearCards;
        public int StageIIFearCards => AdversaryLevel.StageIIFearCards;
        public int StageIIIFearCards => AdversaryLevel.StageIIIFearCards;
        public string GameEffectTitle => AdversaryLevel.GameEffectTitle;
        public string GameEffectBody => AdversaryLevel.GameEffectBody;

        public int? TownDamageAdjustment => AdversaryLevel.TownDamageAdjustment;
        public int? CityDamageAdjustment => AdversaryLevel.CityDamageAdjustment;

        public AdversaryLevelController(GameController gameController, AdversaryLevel level) : base(gameController)
        {
            AdversaryLevel = level;
        }

        /// <summary>
        /// The town check runs before the city check, and each one needs its adjustment set and the
        /// source to be an island piece. Example: with TownDamageAdjustment 1 and
        /// CityDamageAdjustment null, a town source returns 1, while a city source falls through to
        /// the base and returns null.
        /// </summary>
        public override int? AskForDamageAmountAdjustment(DamageSource damageSource)
        {
            if (TownDamageAdjustment != null && damageSource.IsIslandPiece && (damageSource as IslandPieceController).IsTown)
            {
                return TownDamageAdjustment.Value;
            }
            if (CityDamageAdjustment != null && damageSource.IsIslandPiece && (damageSource as IslandPieceController).IsCity)
            {
                return CityDamageAdjustment.Value;
            }
            return base.AskForDamageAmountAdjustment(damageSource);
        }
    }
}
