/*
 * Moves blight pieces from the blight card onto a land and then applies what follows from that
 * blight. The constructor decides whether a cascade will happen by looking at the land's blight
 * before anything is added. DoActionCoroutine records a journal entry and moves one piece per unit
 * of AmountOfBlight. AfterAction runs because ShouldCallAfterAction is true: it checks whether the
 * card has run out, destroys presence and starts any cascade. AddBlight raises the amount after
 * construction, so it must be called before the action runs to change how many pieces move.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class AddBlightAction : GameAction
    {
        public bool WillCascade { get; private set; }
        public int AmountOfBlight { get; private set; }

        public LandController LandDestination { get; protected set; }

        public override bool ShouldCallAfterAction
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// True when another land's cascade started this action; it only feeds the journal entry
        /// and does not change how pieces are moved.
        /// </summary>
        public bool IsFromCascade { get; private set; }

        public AddBlightAction(GameController gameController, BaseController source, LandController destination, bool isFromCascade = false)
            : base(gameController, source)
        {
            AmountOfBlight = 1;
            LandDestination = destination;
            IsFromCascade = isFromCascade;

            // Read at construction, before this action's own pieces arrive, so a land with no
            // blight never cascades from this action, and a land that already has blight cascades
            // even if AmountOfBlight is raised later.
            if (LandDestination.HasBlight)
            {
                WillCascade = true;
            }
        }

        public override IEnumerator DoActionCoroutine()
        {
            // The action counts as coming from a ravage whenever it has a SourceRavageAction; this
            // flag only feeds the journal entry.
            bool isFromRavage = false;
            if (SourceRavageAction != null)
            {
                isFromRavage = true;
            }

            // Recorded before the loop, so the count passed in is the land's blight before this
            // action's pieces are added.
            JournalIndex = Journal.RecordAddBlightJournalEntry(SourceModel, LandDestination.Land, AmountOfBlight, IsFromCascade, isFromRavage, LandDestination.NumberOfBlight);

            for (var i = 0; i < AmountOfBlight; i++)
            {
                // Checked before every piece, so the card can flip mid-loop when it runs out; no
                // piece is moved once the game is over or the card has no blight left, and the
                // game-over check after this rule action then ends the game.
                IEnumerator coroutine = GameController.CheckForNoMoreBlight(this);
                GameController.ExhaustCoroutine(coroutine);
                yield return GameController.StartCoroutine(coroutine);

                if (!GameController.IsGameOver && GameController.BlightCardController.BlightLocation.NumberOfBlight > 0)
                {
                    // Takes the first blight piece still on the card; the count check above
                    // guarantees there is one.
                    var blightCard = GameController.BlightCardController.BlightLocation.BlightPieceControllersInPlay.First();
                    var destination = LandDestination.Location;
                    if (destination != null)
                    {
                        destination.AddPiece(blightCard.Piece);
                    }
                    else
                    {
                        Log.Warning($"AddBlightAction could not find model ToLocationController: {LandDestination.Title}");
                    }
                }
            }
        }

        public override IEnumerator AfterAction()
        {
            // check for game over, since running out of blight ends the game
            IEnumerator coroutine = GameController.CheckForNoMoreBlight(this);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);

            // Skipped when the action was cancelled or otherwise not successful, so such an
            // addition neither destroys presence nor cascades.
            if (!GameController.IsGameOver && IsSuccessful)
            {
                if (LandDestination.IsLand)
                {
                    // destroy one presence of each spirit present in the land
                    var spiritsWithPresenceInDestination = LandDestination.PresenceControllersInPlay.Select(p => p.OwnerSpiritController).Distinct();
                    var presenceToRemove = new List<PresenceController>();
                    foreach (var spirit in spiritsWithPresenceInDestination)
                    {
                        // For example, if one spirit has two presence here and another has one,
                        // two pieces are destroyed: the first listed piece of each spirit.
                        presenceToRemove.Add(LandDestination.PresenceControllersInPlay.Where(p => p.OwnerSpiritController == spirit).First());
                    }

                    if (presenceToRemove.Any())
                    {
                        DestroyPiecesAction destroyPiecesAction = GameController.DestroyPieces(this, presenceToRemove);
                        coroutine = GameController.DoAction(destroyPiecesAction, true, true);
                        GameController.ExhaustCoroutine(coroutine);
                        yield return GameController.StartCoroutine(coroutine);
                    }
                }

                // Runs only after any presence has been destroyed; the target land comes from
                // LandDestination.ToLand(), and GameController.CascadeBlight carries out the
                // cascade.
                if (WillCascade)
                {
                    var toLandController = LandDestination.ToLand();

                    // add blight from cascade
                    coroutine = GameController.CascadeBlight(this, toLandController);
                    GameController.ExhaustCoroutine(coroutine);
                    yield return GameController.StartCoroutine(coroutine);
                }
            }
        }

        public override string ToFriendlyString(bool past)
        {
            return $"{AmountOfBlight} blight is added to {LandDestination.Title}. {LandDestination.Identifier} now has {LandDestination.NumberOfBlight}, and the {GameController.BlightCardController.Title} has {GameController.BlightCardController.BlightLocation.NumberOfBlight} blight.";
        }

        /// <summary>
        /// Adds to the current amount rather than replacing it, so starting from 1, AddBlight(2)
        /// makes DoActionCoroutine move 3 pieces; if the total drops to zero or below, no piece
        /// moves.
        /// </summary>
        public void AddBlight(int amount)
        {
            AmountOfBlight = AmountOfBlight + amount;
        }

        public override JournalEntry FindMatchingMidCoroutineJournalEntries()
        {
            // Matches on source, amount and land together and returns null when no entry fits, so
            // a raised AmountOfBlight only matches an entry recorded with the same raised amount.
            return Journal.FindMidCoroutineJournalEntries<AddBlightJournalEntry>(e =>
                e.Source == SourceController.BaseModel
                && e.AmountOfBlight == AmountOfBlight
                && e.LandDestination == LandDestination.Land).FirstOrDefault();
        }
    }
}
