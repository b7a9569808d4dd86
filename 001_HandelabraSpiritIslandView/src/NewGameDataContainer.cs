/*
 * Collects the settings for a new game on one scene object reached through the static Instance,
 * which stays null until CreateInstance runs and is replaced on each later call. The settings are
 * the spirits, which of them use power progression, the boards, how board sides join, the
 * adversary and its level, the scenario, the practice modes, the seed and fixed deck orders. The
 * fields are filled by ConfigureFromGame, ConfigureForQuickPlay, ConfigureForTutorial or the Add,
 * Remove, Replace and Swap edits, and CreateGame hands them to the engine's Game constructor.
 * Whether a spirit uses progression is saved per spirit in PlayerPrefsX under "PowerProgression-"
 * plus its identifier, and AddSpirit and ReplaceSpirit read that back.
 */
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.Engine.Model.Definitions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{

    public class NewGameDataContainer : MonoBehaviour
    {
        public static NewGameDataContainer Instance { get; private set; }

        public List<string> Spirits = new List<string>();
        public List<string> ProgressionSpirits = new List<string>();
        public List<string> Boards = new List<string>();

        /// <summary>
        /// Each pair names two board sides that touch. A side name is a board identifier followed
        /// by a side index such as 0, 1 or 2.
        /// </summary>
        public List<KeyValuePair<string, string>> BoardLayout; // key is bottom side, value is topside
        public List<PracticeModeType> PracticeModes = new List<PracticeModeType>();
        public string Adversary;
        /// <summary>
        /// Null means no adversary level; quick play leaves it null when it rolls level zero.
        /// </summary>
        public int? AdversaryLevel;
        public string Scenario;
        public bool IsTutorial;
        public int? RandomSeed;
        public IEnumerable<string> RequiredInvaderCards;
        public IEnumerable<string> RequiredFearCards;

        /// <summary>
        /// Destroys the previous instance's object before making a new one. Unity carries out
        /// Destroy at the end of the frame, so the old object can linger until then. With
        /// dontDestroy set, the new container survives scene loads.
        /// </summary>
        public static NewGameDataContainer CreateInstance(bool dontDestroy = false)
        {
            if (Instance != null)
            {
                Destroy(Instance.gameObject);
                Instance = null;
            }

            GameObject container = new GameObject("NewGameDataContainer");
            Instance = container.AddComponent<NewGameDataContainer>();

            if (dontDestroy)
            {
                DontDestroyOnLoad(container);
            }

            Instance.Clear();

            return Instance;
        }

        /// <summary>
        /// Keeps the adversary, scenario, practice modes, tutorial flag and seed, so only the
        /// spirit lineup, boards and layout start over.
        /// </summary>
        public void ClearBoardsAndSpirits()
        {
            Spirits.Clear();
            ProgressionSpirits.Clear();
            Boards.Clear();

            BoardLayout = null;
        }

        /// <summary>
        /// Resets everything to a blank setup except RequiredInvaderCards and RequiredFearCards,
        /// which keep their values.
        /// </summary>
        public void Clear()
        {
            Spirits.Clear();
            ProgressionSpirits.Clear();
            Boards.Clear();

            BoardLayout = null;
            IsTutorial = false;
            Adversary = null;
            AdversaryLevel = null;
            Scenario = null;
            RandomSeed = null;
            PracticeModes.Clear();
        }

        /// <summary>
        /// Copies the spirit, board, layout, adversary, scenario and practice mode choices out of
        /// an existing game. The progression list is the subset of spirits flagged
        /// SpiritUsesPowerProgression. RandomSeed stays null after Clear.
        /// </summary>
        public void ConfigureFromGame(Game game)
        {
            Clear();

            Spirits.AddRange(game.Spirits.Select(s => s.Identifier));
            ProgressionSpirits.AddRange(game.Spirits.Where(s => s.SpiritUsesPowerProgression).Select(s => s.Identifier));
            Boards.AddRange(game.Island.IslandBoards.Select(b => b.Identifier));


            if (game.BoardLayout != null)
            {
                // A fresh list is built, so later edits here leave the game's own layout
                // collection unchanged.
                BoardLayout = new List<KeyValuePair<string, string>>();
                BoardLayout.AddRange(game.BoardLayout);
            }

            Adversary = game.Adversary?.Identifier;
            AdversaryLevel = game.Adversary?.Level;
            Scenario = game.Scenario?.Identifier;
            PracticeModes.AddRange(game.PracticeModeTypes);
        }

        /// <summary>
        /// Being an iterator, this body runs only when it is enumerated, for example by
        /// StartCoroutine, and each rejected difficulty roll yields one frame. A negative minimum
        /// and maximum together mean the player's experience-level bounds are used. Zero for both
        /// means no adversary or scenario at all. A maximum of -1 leaves the upper bound open.
        /// </summary>
        public IEnumerator ConfigureForQuickPlay(int players, int minDifficulty, int maxDifficulty)
        {
            Clear();

            // The file time is cast to int, which keeps only its low 32 bits as the seed.
            System.Random rng = new System.Random((int)DateTime.Now.ToFileTimeUtc());

            var level = GameConstants.GetPlayerExperienceLevel();
            var maxSpirits = GameConstants.MaxSpiritsByExperienceLevel[(int)level];
            var maxComplexity = GameConstants.MaxComplexityByExperienceLevel[(int)level];

            if (minDifficulty < 0 && maxDifficulty < 0)
            {
                minDifficulty = GameConstants.MinDifficultyByExperienceLevel[(int)level];
                maxDifficulty = GameConstants.MaxDifficultyByExperienceLevel[(int)level];
            }

            // A random count from 1 up to the level's maximum, replaced by players whenever a
            // positive count is given.
            int numSpirits = rng.Next(1, maxSpirits + 1);

            if (players >= 1)
            {
                numSpirits = players;
            }
            
            // Only spirits whose complexity is within the player's level are candidates.
            Spirits.AddRange(GameConstants.AvailableSpirits.Select(s => DefinitionCache.FindDefinitionByIdentifier<SpiritDefinition>(s))
                                                            .Where(s => s.Complexity <= maxComplexity)
                                                            .Select(s => s.Identifier)
                                                            .TakeRandom(numSpirits, rng));

            // With four boards, GetDefaultBoardLayout reorders this balanced list in place to
            // match the layout it builds. Thematic boards are drawn up front too, so either set is
            // ready when the loop decides.
            var balancedBoards = GameConstants.AvailableBalancedBoards.TakeRandom(numSpirits, rng).ToList();
            var layout = GetDefaultBoardLayout(Spirits, balancedBoards);
            var thematicBoards = GameConstants.AvailableThematicBoards.TakeRandom(numSpirits, rng);
            if (minDifficulty != 0 || maxDifficulty != 0)
            {
                int sanity = 0;
                //generate a game until it's in the right range of difficulty
                Debug.Log($"Looking for a game with difficulty between {minDifficulty} and {maxDifficulty}");

                while (true)
                {
                    Adversary = null;
                    AdversaryLevel = null;
                    Scenario = null;

                    int difficulty = 0;
                    // Each attempt rolls an adversary and a level from 0 to MaxAdversaryLevel.
                    // Level 0 leaves AdversaryLevel null and counts 1. A higher level adds that
                    // level's Difficulty, read at index level - 1.
                    int random = rng.Next(GameConstants.AvailableAdversaries.Length);
                    Adversary = GameConstants.AvailableAdversaries[random];
                    int adversaryLevel = rng.Next(0, GameConstants.MaxAdversaryLevel + 1);
                    if (adversaryLevel > 0)
                    {
                        AdversaryLevel = adversaryLevel;
                        var chosenLevel = DefinitionCache.FindDefinitionByIdentifier<AdversaryDefinition>(Adversary).AdversaryLevelDefinitions.ElementAt(adversaryLevel - 1);
                        difficulty += chosenLevel.Difficulty;
                    }
                    else
                    {
                        difficulty += 1;
                    }

                    // About half the attempts also add a random scenario and its Difficulty.
                    if (rng.Next() % 2 == 0)
                    {
                        random = rng.Next(GameConstants.AvailableScenarios.Length);
                        Scenario = GameConstants.AvailableScenarios[random];
                        var chosenScenario = DefinitionCache.FindDefinitionByIdentifier<ScenarioDefinition>(Scenario);
                        difficulty += chosenScenario.Difficulty;
                    }

                    // make the games more difficult with the thematic mode
                    bool usingThematicMode = false;
                    // Thematic mode adds 3 and is rolled only when the upper bound is open or at
                    // least 4. For example, if the level's Difficulty were 4 and a scenario's 2,
                    // thematic mode makes 9. That total is accepted for bounds 5 to 10 but
                    // rejected for 5 to 8.
                    if (maxDifficulty == -1 || maxDifficulty >= 4)
                    {
                        usingThematicMode = rng.Next() % 2 == 0;
                        if (usingThematicMode)
                        {
                            difficulty += 3;
                        }
                    }

                    Debug.Log($"Made a setup with difficulty {difficulty} - {Adversary} {AdversaryLevel} {Scenario} thematic: {usingThematicMode}");

                    // On success, the thematic choice is saved to PlayerPrefsX and decides the
                    // boards: thematic boards with no layout, or the balanced boards with their
                    // default layout.
                    if (difficulty >= minDifficulty && (maxDifficulty == -1 || difficulty <= maxDifficulty))
                    {
                        PlayerPrefsX.SetBool("UsingThematicMap", usingThematicMode);
                        if (usingThematicMode)
                        {
                            Boards = thematicBoards?.ToList();
                            BoardLayout = null;
                        }
                        else
                        {
                            Boards = balancedBoards;
                            BoardLayout = layout?.ToList();
                        }
                        Debug.Log("Success!");
                        break;
                    }
                    // After 100 misses the loop settles on the balanced boards. It keeps the
                    // adversary, level and scenario of the last attempt even though they missed
                    // the range, and writes no UsingThematicMap preference.
                    ++sanity;
                    if (sanity >= 100)
                    {
                        Debug.LogWarning("Sanity check!");
                        Boards = balancedBoards;
                        BoardLayout = layout?.ToList();
                        break;
                    }
                    yield return null;
                }
            }
            else
            {
                Debug.Log("No extra setup for difficulty 0 game");
                Boards = balancedBoards;
                BoardLayout = layout?.ToList();

                PlayerPrefsX.SetBool("UsingThematicMap", false);
            }

            // Beginners get power progression for every chosen spirit.
            if (level == PlayerExperienceLevel.Beginner)
            {
                ProgressionSpirits.AddRange(Spirits);
            }

        }

        /// <summary>
        /// Builds the side pairs for two to four boards and returns null for any other count. Two
        /// boards join side 2 to side 2. Three boards form a ring, with each board's side 1 meeting
        /// the next board's side 2. Four boards A, B, C, D give A1-B1, B2-C0, C1-D1 and D2-A0, and
        /// the caller's list is rewritten in place to D, B, C, A.
        /// </summary>
        public static Dictionary<string, string> GetDefaultBoardLayout(List<string> spirits, List<string> boards)
        {
            Dictionary<string, string> result = null;

            int numBoards = boards.Count();
            switch (numBoards)
            {
                case 2:
                    {
                        string first = boards.First();
                        string last = boards.Last();
                        result = new Dictionary<string, string>();
                        result.Add(first + "2", last + "2");
                    }
                    break;
                case 3:
                    {
                        string first = boards.First();
                        string second = boards.Skip(1).First();
                        string last = boards.Last();
                        result = new Dictionary<string, string>();
                        result.Add(first + "1", second + "2");
                        result.Add(second + "1", last + "2");
                        result.Add(last + "1", first + "2");
                    }
                    break;
                case 4:
                    {
                        string first = boards.First();
                        string second = boards.Skip(1).First();
                        string third = boards.Skip(2).First();
                        string last = boards.Last();
                        result = new Dictionary<string, string>();
                        result.Add(first + "1", second + "1");
                        result.Add(second + "2", third + "0");
                        result.Add(third + "1", last + "1");
                        result.Add(last + "2", first + "0");

                        boards.Clear();
                        boards.Add(last);
                        boards.Add(second);
                        boards.Add(third);
                        boards.Add(first);
                    }
                    break;
                case 1:
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Sets up a game with one spirit and one board, using the tutorial's fixed fear and
        /// invader deck orders, with progression on for that spirit.
        /// </summary>
        public void ConfigureForTutorial()
        {
            Clear();

            Spirits.Add("RiverSurgesInSunlight");
            ProgressionSpirits.AddRange(Spirits);
            Boards.Add("C");
            RequiredFearCards = GameConstants.TutorialFearDeckOrder;
            RequiredInvaderCards = GameConstants.TutorialInvaderDeckOrder;

            IsTutorial = true;
        }

        public void AddBoard(string identifier, string bottomSide, string topSide)
        {
            Boards.Add(identifier);

            // A board added without both side names still goes into Boards but adds no layout
            // pair.
            if ((bottomSide != null) && (topSide != null))
            {
                KeyValuePair<string, string> pair = new KeyValuePair<string, string>(bottomSide, topSide);
                if (BoardLayout == null)
                {
                    BoardLayout = new List<KeyValuePair<string, string>>();
                }
                BoardLayout.Add(pair);
            }
        }

        public void AddSide(string bottomSide, string topSide)
        {
            var pair = new KeyValuePair<string, string>(bottomSide, topSide);
            if (BoardLayout == null)
            {
                BoardLayout = new List<KeyValuePair<string, string>>();
            }
            BoardLayout.Add(pair);
        }

        public void AddSpirit(string identifier)
        {
            // A spirit already in the list is ignored. Otherwise its saved progression preference
            // is applied without writing the preference back.
            if (!Spirits.Contains(identifier))
            {
                Spirits.Add(identifier);
                bool usesProgression = PlayerPrefsX.GetBool("PowerProgression-" + identifier);
                if (usesProgression)
                    AddProgression(identifier, false);
            }
        }

        public void ReplaceSpirit(string oldIdentifier, string newIdentifier)
        {
            // Inserting before the old entry and then removing the first match leaves the new
            // spirit at the old position. oldIdentifier must be in the list, since IndexOf returns
            // -1 otherwise and Insert then throws.
            Spirits.Insert(Spirits.IndexOf(oldIdentifier), newIdentifier);
            Spirits.Remove(oldIdentifier);

            // The new spirit's progression comes from its saved preference, and the old spirit's
            // progression entry is dropped; neither preference is changed.
            bool newProgression = PlayerPrefsX.GetBool("PowerProgression-" + newIdentifier);
            if (newProgression)
            {
                AddProgression(newIdentifier, false);
            }
            RemoveProgression(oldIdentifier, false);
        }

        public void SwapSpirits(string identifier1, string identifier2)
        {
            int index1 = Spirits.IndexOf(identifier1);
            int index2 = Spirits.IndexOf(identifier2);

            Spirits.Swap(index1, index2);
        }

        public void RemoveBoard(string identifier)
        {
            Boards.Remove(identifier);
            if (BoardLayout != null)
            {
                // A side name is the board identifier and a side index, e.g. removing "A" drops "A1"
                // and "A2".
                BoardLayout.RemoveAll(k => k.Key.TrimEnd('0', '1', '2') == identifier || k.Value.TrimEnd('0', '1', '2') == identifier);
            }
        }

        public void RemoveSpirit(string identifier)
        {
            if (Spirits.Contains(identifier))
            {
                Spirits.Remove(identifier);
            }
            // The progression entry is removed even when the spirit was not listed, and the saved
            // preference stays as it was.
            RemoveProgression(identifier, false);
        }

        /// <summary>
        /// With updatePrefs set, the choice is also saved, so the spirit gets progression the next
        /// time AddSpirit or ReplaceSpirit adds it.
        /// </summary>
        public void AddProgression(string identifier, bool updatePrefs)
        {
            if (!ProgressionSpirits.Contains(identifier))
            {
                ProgressionSpirits.Add(identifier);
            }

            if (updatePrefs)
            {
                PlayerPrefsX.SetBool("PowerProgression-" + identifier, true);
            }
        }

        public void RemoveProgression(string identifier, bool updatePrefs)
        {
            if (ProgressionSpirits.Contains(identifier))
            {
                ProgressionSpirits.Remove(identifier);
            }

            if (updatePrefs)
            {
                PlayerPrefsX.SetBool("PowerProgression-" + identifier, false);
            }

        }

        /// <summary>
        /// Builds the engine game from the current fields together with the available minor and
        /// major power cards.
        /// </summary>
        public Game CreateGame()
        {
            return new Game(Boards, BoardLayout, Spirits, null, ProgressionSpirits, Adversary, AdversaryLevel, Scenario, RequiredInvaderCards, RequiredFearCards, RandomSeed, PracticeModes, null, GameConstants.AvailableMinorPowerCards, GameConstants.AvailableMajorPowerCards);
        }

        public void SetPracticeMode(PracticeModeType mode, bool isOn)
        {
            // Turning on a mode that is already on, or off one that is absent, does nothing, so
            // repeated toggles never duplicate entries.
            if (isOn && !PracticeModes.Contains(mode))
            {
                PracticeModes.Add(mode);
            }
            else if (!isOn && PracticeModes.Contains(mode))
            {
                PracticeModes.Remove(mode);
            }
        }
    }

}
