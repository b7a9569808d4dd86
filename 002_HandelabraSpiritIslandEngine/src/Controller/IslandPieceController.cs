/*
 * Controls an island piece that can both take and deal damage. Real damage lives in the model, and
 * this controller only reads it. A pretend-damage counter kept here lets callers try hypothetical
 * damage through TakePretendDamage and GetCurrentHealth(true) without touching the model, and
 * ResetPretendDamage clears it. The damage the piece deals, and whether a land is legal for it,
 * come from the GameController.
 */
using System;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class IslandPieceController : PieceController, DamageTargetController, DamageSource
    {

        public IslandPiece IslandPiece => (this.Piece as IslandPiece);

        public int MaxHealth => IslandPiece.MaxHealth;

        public int NormalMaxHealth => IslandPiece.NormalMaxHealth;

        public int DamageTaken => IslandPiece.DamageTaken;

        /// <summary>
        /// Adds the hypothetical amount to real damage; for example, 1 taken plus 2 pretend gives
        /// 3.
        /// </summary>
        public int PretendDamageTaken => DamageTaken + PretendDamage;

        /// <summary>
        /// Held only in this controller, not the model, and it accumulates across TakePretendDamage
        /// calls until ResetPretendDamage sets it back to 0.
        /// </summary>
        int PretendDamage { get; set; }

        public int CurrentHealth => IslandPiece.CurrentHealth;

        public int CurrentPretendHealth => CurrentHealth - PretendDamage;

        public IslandPieceType IslandPieceType => IslandPiece.IslandPieceType;

        public int? DamageToDeal => GameController.GetAmountOfDamageDealtByIslandPiece(this);

        public DamageTarget DamageTargetModel => IslandPiece;

        public bool IsLand => IslandPiece.IsLand;

        public bool IsSpirit => IslandPiece.IsSpirit;

        public bool IsPower => IslandPiece.IsPower;

        public bool IsScenario => IslandPiece.IsScenario;

        //Returns true if this piece is in play and on the island board.
        public override bool IsInPlay => base.IsInPlay && this.IsOnIsland;

        public override string Title
        {
            get
            {
                string baseTitle = base.Title;
                // Damage shows only when some has been taken; for example, a piece with 2 damage
                // gets " (2)" added to its title.
                if (this.DamageTaken > 0)
                {
                    baseTitle += String.Format(" ({0})", DamageTaken);
                }
                return baseTitle;
            }
        }

        #region Constructors

        public IslandPieceController(GameController gameController, IslandPiece piece)
            : base(gameController, piece)
        {
        }

        #endregion

        public void TakePretendDamage(int damage)
        {
            this.PretendDamage += damage;
        }

        public void ResetPretendDamage()
        {
            this.PretendDamage = 0;
        }

        public void SetDamageTaken(int damage)
        {
            // Only logs a warning and changes nothing, because damage can only be set in the
            // model.
            Log.Warning(GetType().Name + ".SetDamageTaken was called directly, but this change can only be done in the model.");
        }

        public void ModifyMaxHealth(int healthModifier)
        {
            this.IslandPiece.ModifyMaxHealth(healthModifier);
        }

        public bool IsLandLegalForIslandPiece(LandController land)
        {
            // A null or non-land controller is rejected before the game controller is asked.
            return (land != null && land.IsLand && GameController.IsLandInPlay(this, land));
        }

        public int GetCurrentHealth(bool usePretendHealth)
        {
            if(usePretendHealth)
            {
                return CurrentPretendHealth;
            }
            else
            {
                return CurrentHealth;
            }
        }
    }
}
