using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.Engine.Model.Definitions;
using System.Collections.Generic;
using System.Linq;

namespace Handelabra.SpiritIsland.Engine
{
    public static class PieceFactory
    {
        /// <summary>
        /// Create an enumerable set of instances of the given type
        /// </summary>
        /// <param name="type"></param>
        /// <param name="numberOfPieces"></param>
        /// <param name="game"></param>
        /// <returns></returns>
        public static IEnumerable<IslandPiece> CreateIslandPieces(IslandPieceType type, int numberOfPieces, Game game)
        {
            List<IslandPiece> result = new List<IslandPiece>();
            for (int i = 0; i < numberOfPieces; i++)
            {
                result.Add(CreateIslandPiece(type, game));
            }
            return result;
        }

        /// <summary>
        /// Create a single island piece of the given type
        /// </summary>
        /// <param name="type"></param>
        /// <param name="game"></param>
        /// <returns></returns>
        public static IslandPiece CreateIslandPiece(IslandPieceType type, Game game)
        {
            // Any type not listed in the switch returns null.
            IslandPiece result = null;

            // Health is the piece's maximum health. For example, a town with one modifier of +1
            // gets 2 + 1 = 3.
            int health = 0;

            switch (type)
            {
                case IslandPieceType.Dahan:
                    // game.OutOfGame is read without a null check here and below, so the game !=
                    // null checks for towns and cities do not make a null game usable.
                    result = new IslandPiece(game, game.OutOfGame, type, 2);
                    break;
                case IslandPieceType.Explorer:
                    result = new IslandPiece(game, game.OutOfGame, type, 1);
                    break;
                case IslandPieceType.Town:
                    health = 2;
                    if (game != null)
                    {
                        // Add health for each game modifier that adjusts it
                        foreach (GameModifier modifier in game.GameModifiers)
                        {
                            if (modifier.TownMaxHealthAdjustment != null)
                            {
                                health += modifier.TownMaxHealthAdjustment.Value;
                            }
                        }
                    }
                    // Adjustments from every modifier are added up. They can be negative, and
                    // nothing clamps the result.
                    result = new IslandPiece(game, game.OutOfGame, type, health);
                    break;
                case IslandPieceType.City:
                    health = 3;
                    if (game != null)
                    {
                        foreach (GameModifier modifier in game.GameModifiers)
                        {
                            if (modifier.CityMaxHealthAdjustment != null)
                            {
                                health += modifier.CityMaxHealthAdjustment.Value;
                            }
                        }
                    }
                    result = new IslandPiece(game, game.OutOfGame, type, health);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Create numberOfPresence Presence pieces for the given spirit
        /// </summary>
        /// <param name="spirit"></param>
        /// <param name="numberOfPresence"></param>
        /// <returns></returns>
        public static IEnumerable<Presence> CreatePresenceForSpirit(Spirit spirit, int numberOfPresence)
        {
            List<Presence> tokens = new List<Presence>();
            for (int i = 0; i < numberOfPresence; i++)
            {
                // Presence numbers run from 1 to numberOfPresence, in creation order.
                tokens.Add(new Presence(spirit.OutOfGame, spirit, i + 1));
            }
            return tokens;
        }

        /// <summary>
        /// Create a blight card given the identifier. If the identifier is null, select from the remaining random list of blight cards.
        /// </summary>
        /// <param name="identifier"></param>
        /// <returns></returns>
        public static BlightCard CreateBlightCard(System.Random rng, string identifier)
        {
            // A null or empty identifier picks one available blight card at random, using the
            // given rng.
            if (string.IsNullOrEmpty(identifier))
            {
                identifier = Constants.AvailableBlightCardIdentifiers
                    .TakeRandom(1, rng)
                    .First();
            }
            else if (!Constants.AvailableBlightCardIdentifiers.Contains(identifier) && identifier != "Blight")
            {
                Log.Warning($"Unknown blight card identifier: {identifier} - using no blight card.");
                identifier = "Blight";
            }

            return new BlightCard(new BlightCardDefinition(identifier));
        }

        /// <summary>
        /// Create numberOfBlight BlightPiece pieces
        /// </summary>
        /// <param name="game"></param>
        /// <param name="numberOfBlight"></param>
        /// <returns></returns>
        public static IEnumerable<BlightPiece> CreateBlightPieces(Game game, int numberOfBlight)
        {
            List<BlightPiece> tokens = new List<BlightPiece>();
            for (int i = 0; i < numberOfBlight; i++)
            {
                tokens.Add(new BlightPiece(game, game.OutOfGame));
            }
            return tokens;
        }

        /// <summary>
        /// Create the given number of ramdomly selected Fear Cards, optionally specifying a set of fear cards to include versus selecting cards at random from all cards.
        /// </summary>
        /// <param name="rng"></param>
        /// <param name="numberToCreate"></param>
        /// <param name="includeFearCardIdentifiers"></param>
        /// <returns></returns>
        public static IEnumerable<FearCard> CreateRandomFearCards(System.Random rng, int numberToCreate, IEnumerable<string> includeFearCardIdentifiers)
        {
            List<FearCard> result = new List<FearCard>();
            // remainingIdentifiers shrinks as cards are chosen, which avoids repeats when the pool
            // is large enough.
            List<string> remainingIdentifiers = Constants.AvailableFearCardIdentifiers.ToList();
            List<string> includeFearCardIdentifiersCopy = null;
            if (includeFearCardIdentifiers != null)
            {
                // Warn about any identifiers in the list passed that are not available; they cannot be included.
                foreach (string identifier in includeFearCardIdentifiers)
                {
                    if (!Constants.AvailableFearCardIdentifiers.Contains(identifier))
                    {
                        Log.Warning($"PieceFactory.CreateRandomFearCards cannot include Fear Card {identifier} because it is not in AvailableFearCardIdentifiers.");
                    }
                }

                // Use a separate list just for managing a deck of Fear Cards to include
                includeFearCardIdentifiersCopy = remainingIdentifiers.Where(s => includeFearCardIdentifiers.Contains(s)).ToList();
            }

            // Create numberToCreate FearCard instances either from remaining Fear Cards that need to be included in the deck, or from the complete remaining AvailableFearCardIdentifiers list.
            for (int ii = 0; ii < numberToCreate; ii++)
            {
                string identifier = null;
                // Requested cards are used up first, in random order. Random picks from the pool
                // start once they run out.
                if (includeFearCardIdentifiersCopy != null && includeFearCardIdentifiersCopy.Any())
                {
                    identifier = includeFearCardIdentifiersCopy.TakeRandom(1, rng).First();
                    includeFearCardIdentifiersCopy.Remove(identifier);
                }
                else
                {
                    // TakeRandom on an empty pool would leave First() with nothing, so
                    // numberToCreate must not be larger than what can be drawn.
                    identifier = remainingIdentifiers.TakeRandom(1, rng).First();
                }

                // Only avoid repeats when there are enough Fear Cards available to create the requested number.
                if (Constants.AvailableFearCardIdentifiers.Count() >= numberToCreate)
                {
                    remainingIdentifiers.Remove(identifier);
                }
                FearCardDefinition definition = new FearCardDefinition(identifier);
                result.Add(new FearCard(definition));
            }
            return result;
        }

        /// <summary>
        /// Create an enumerable set of instances representing all Terror Level Cards in the base game
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<TerrorLevelCard> CreateTerrorLevelCards()
        {
            List<TerrorLevelCard> result = new List<TerrorLevelCard>();
            foreach (string identifier in Constants.AvailableTerrorLevelCardIdentifiers)
            {
                TerrorLevelCardDefinition definition = new TerrorLevelCardDefinition(identifier);
                result.Add(new TerrorLevelCard(definition));
            }
            return result;
        }

        /// <summary>
        /// Creates Invader Cards of the given stage by randomly choosing from the appropriate list of identifiers
        /// </summary>
        /// <param name="rng"></param>
        /// <param name="stage"></param>
        /// <param name="numberOfCards"></param>
        /// <returns></returns>
        public static IEnumerable<InvaderCard> CreateRandomInvaderCards(System.Random rng, int stage, int numberOfCards, IEnumerable<string> includeInvaderCards = null)
        {
            List<InvaderCard> result = new List<InvaderCard>();
            // Stage is matched by the identifier's last characters, so an identifier ending in "1"
            // counts as stage 1. A two-digit stage would also match suffix collisions.
            List<string> remainingIdentifiers = Constants.AvailableInvaderCardIdentifiers.Where(i => i.EndsWith(stage.ToString())).ToList();
            List<string> includeInvaderCardsCopy = null;
            if (includeInvaderCards != null)
            {
                includeInvaderCardsCopy = remainingIdentifiers.Where(s => includeInvaderCards.Contains(s)).ToList();
            }

            for (int i = 0; i < numberOfCards; i++)
            {
                string identifier = "";
                if (includeInvaderCardsCopy != null && includeInvaderCardsCopy.Any())
                {
                    identifier = includeInvaderCardsCopy.TakeRandom(1, rng).First();
                    includeInvaderCardsCopy.Remove(identifier);
                }
                else
                {
                    identifier = remainingIdentifiers.TakeRandom(1, rng).First();
                }
                // Invader cards never repeat. If numberOfCards exceeds the stage pool, the draw
                // from an emptied list will fail.
                remainingIdentifiers.Remove(identifier);
                InvaderCardDefinition definition = new InvaderCardDefinition(identifier);
                result.Add(new InvaderCard(definition));
            }
            return result;
        }

        /// <summary>
        /// Create a PowerCard with the given Power Card identifier
        /// </summary>
        /// <param name="powerCardIdentifier"></param>
        /// <param name="ownerSpirit"></param>
        /// <returns></returns>
        public static PowerCard CreatePowerCard(string powerCardIdentifier, Spirit ownerSpirit)
        {
            // Returns null when the definition has no power, so callers and CreatePowerCards can
            // receive null entries.
            PowerCardDefinition definition = new PowerCardDefinition(powerCardIdentifier);
            if (definition != null && definition.PowerDefinition != null)
            {
                return new PowerCard(definition, ownerSpirit);
            }
            return null;
        }

        /// <summary>
        /// Create a set of PowerCards from the given enumerable set of power card identifiers
        /// </summary>
        /// <param name="powerCardIdentifiers"></param>
        /// <param name="numberOfCards"></param>
        /// <param name="ignoredIdentifiers"></param>
        /// <param name="ownerSpirit"></param>
        /// <returns></returns>
        public static IEnumerable<PowerCard> CreatePowerCards(IEnumerable<string> powerCardIdentifiers, int? numberOfCards = null, IEnumerable<string> ignoredIdentifiers = null, Spirit ownerSpirit = null)
        {
            List<PowerCard> result = new List<PowerCard>();
            foreach (string identifier in powerCardIdentifiers)
            {
                // Ignored identifiers are skipped in the first pass only.
                if (ignoredIdentifiers == null || !ignoredIdentifiers.Contains(identifier))
                {
                    result.Add(CreatePowerCard(identifier, ownerSpirit));
                }
            }

            if (numberOfCards != null)
            {
                // If we need a certain number of cards, we just repeat the list until we satisfy the number of cards requested.
                int i = 0;
                // The padding pass cycles through all identifiers, ignored ones included. If
                // numberOfCards is below the first-pass count, the list is not trimmed. With an
                // empty identifier list the modulo divides by zero.
                while (result.Count < numberOfCards)
                {
                    // Mod is used to wrap around the list indefinitely
                    int index = i % powerCardIdentifiers.Count();
                    string identifier = powerCardIdentifiers.ElementAt(index);
                    // A null from CreatePowerCard still counts toward numberOfCards. If every
                    // identifier yields null, the loop still ends, because null entries are added
                    // too.
                    result.Add(CreatePowerCard(identifier, ownerSpirit));
                    i++;
                }
            }

            return result;
        }
    }
}
