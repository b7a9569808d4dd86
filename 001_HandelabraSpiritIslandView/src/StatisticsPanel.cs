/*
 * Builds a statistics table in two grids: a header row of column titles and a body with one row
 * per win/loss record and per tracked stat. Configure clears both grids, then counts columns: the
 * statistic name, this game when a game is given, all-time local when requested, and global when
 * requested on Steam. It sizes cells from ColumnWidths and fills rows either at once or, on Steam,
 * after LoadGlobalStats calls back, showing a placeholder grid meanwhile. Rows are written cell by
 * cell in header order, so each row method must emit exactly one cell per enabled column.
 */
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using Handelabra.SpiritIsland.Engine.Model.Definitions;
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine;

using Steamworks;
using UnityEngine.Assertions;


namespace Handelabra.SpiritIsland.View
{
    public class StatisticsPanel : MonoBehaviour
    {
        public GridLayoutGroup Grid;
        public GridLayoutGroup HeaderGrid;
        public StatisticsCell ColumnHeaderCellPrefab;
        public StatisticsCell RowHeaderCellPrefab;
        public StatisticsCell ValueCellPrefab;

        /// <summary>
        /// Indexed by column count minus one, so it needs at least four entries for the widest
        /// table (name, this game, all time, global).
        /// </summary>
        public int[] ColumnWidths;

        /// <summary>
        /// True from ShowLoading until HideLoading, while the Steam global stats request is
        /// outstanding.
        /// </summary>
        public bool IsLoading { get; private set; }


        public void Configure(GameController game, bool showLocalTotal = false, bool showGlobalTotal = false, int globalHistory = 0)
        {
            // Clear existing rows
            Grid.transform.DestroyAllChildren();
            HeaderGrid.transform.DestroyAllChildren();

            // The first column always holds the statistic name.
            int numColumns = 1;
            // This row count only sizes the loading placeholder; the real rows are added later by
            // AddStatRows.
            int numRows = SISocialHelper.StatTitles.Count;

            if (game != null)
            {
                numColumns += 1;
                numRows += game.SpiritControllers.Count();
            }
            else
            {
                numRows += GameConstants.AvailableSpirits.Count();
                numRows += GameConstants.AvailableAdversaries.Count();
                numRows += GameConstants.AvailableScenarios.Count();
            }

            if(showLocalTotal)
                numColumns += 1;

            var isSteam = UnityEngine.Social.Active is SteamSocial;

            // Off Steam the global column is dropped, and showGlobalTotal is forced false so the
            // header and every row skip it too.
            if(showGlobalTotal && isSteam)
                numColumns += 1;
            else
                showGlobalTotal = false;


            // Setup grids
            Grid.constraintCount = numColumns;
            HeaderGrid.constraintCount = numColumns;

            // Both grids use the same cell width so header cells line up with body columns; for
            // example, a game shown with local totals off Steam gives 2 columns and uses
            // ColumnWidths[1].
            Grid.cellSize = new Vector2(ColumnWidths[numColumns - 1], Grid.cellSize.y);
            HeaderGrid.cellSize = new Vector2(ColumnWidths[numColumns - 1], HeaderGrid.cellSize.y);

            AddHeaderRow(game, showLocalTotal, showGlobalTotal);

            // Data must be loaded from Steam first
            if(UnityEngine.Social.Active is SteamSocial)
            {
                ShowLoading(numRows, numColumns);

                // Game could be null in which case we just want a flat list of all-time values

                ((UnityEngine.Social.Active as SteamSocial)).LoadGlobalStats(globalHistory, success => {
                    // The callback can run after the panel has been destroyed. Unity's overloaded
                    // equality makes a destroyed object compare equal to null, so nothing is
                    // touched in that case. Rows are added whether or not loading succeeded.
                    if(this == null)
                        return;

                    HideLoading();
                    AddStatRows(game, showLocalTotal, showGlobalTotal, globalHistory);
                });
            }
            else
                AddStatRows(game, showLocalTotal, showGlobalTotal);
        }

        void ShowLoading(int numRows, int numColumns)
        {
            IsLoading = true;

            // Fills numRows × numColumns cells with "...", putting "Loading..." in the top-left
            // cell; HideLoading later destroys them all.
            for(var i = 0; i < numRows; i++)
            {
                for(var j = 0; j < numColumns; j++)
                {
                    var text = i == 0 && j == 0 ? "Loading..." : "...";
                    AddCell(text, ValueCellPrefab, Grid);
                }
            }
        }

        void HideLoading()
        {
            // Guards against running on a destroyed panel or grid.
            if(this != null)
            {
                IsLoading = false;

                if(Grid != null)
                    Grid.transform.DestroyAllChildren();
            }
        }

        void PrintDailyStats()
        {
            Debug.Log("Daily Stats!");
        }

        void AddStatRows(GameController game, bool showLocalTotal, bool showGlobalTotal, int globalHistory = 0)
        {
            // With a game, record rows cover only that game's spirits, plus its adversary and
            // scenario if present. Without a game, every available spirit, adversary and scenario
            // gets a row.
            if(game != null)
            {
                foreach(var spirit in game.SpiritControllers)
                {
                    AddWinRecordRow(spirit.Identifier, game, showLocalTotal, showGlobalTotal, globalHistory);
                }

                if(game.AdversaryController != null)
                {
                    AddWinRecordRow(game.AdversaryController.Identifier, game, showLocalTotal, showGlobalTotal, globalHistory);
                }

                if(game.ScenarioController != null)
                {
                    AddWinRecordRow(game.ScenarioController.Identifier, game, showLocalTotal, showGlobalTotal, globalHistory);
                }
            }
            else
            {
                foreach(var id in GameConstants.AvailableSpirits.Concat(GameConstants.AvailableAdversaries).Concat(GameConstants.AvailableScenarios))
                {
                    AddWinRecordRow(id, game, showLocalTotal, showGlobalTotal, globalHistory);
                }
            }


            AddStatRow("EnergyGained", game, showLocalTotal, showGlobalTotal, globalHistory);
            AddStatRow("PowersUsed", game, showLocalTotal, showGlobalTotal, globalHistory);

            // Adds one row per ElementType member; GetStatFromGame parses the id built here back
            // into the enum.
            foreach(ElementType element in Enum.GetValues(typeof(ElementType)))
            {
                AddStatRow(element + "ElementGained", game, showLocalTotal, showGlobalTotal, globalHistory);
            }


            AddStatRow("FearGenerated", game, showLocalTotal, showGlobalTotal, globalHistory);
            AddStatRow("DamageTakenInvaders", game, showLocalTotal, showGlobalTotal, globalHistory);
            AddStatRow("InvadersDestroyed", game, showLocalTotal, showGlobalTotal, globalHistory);
            AddStatRow("BlightRemoved", game, showLocalTotal, showGlobalTotal, globalHistory);
            AddStatRow("DamageTakenLand", game, showLocalTotal, showGlobalTotal, globalHistory);
            AddStatRow("DamageTakenDahan", game, showLocalTotal, showGlobalTotal, globalHistory);
            AddStatRow("BlightAdded", game, showLocalTotal, showGlobalTotal, globalHistory);

        }

        void AddHeaderRow(GameController game, bool showLocalTotal, bool showGlobalTotal)
        {
            AddCell("Statistic", ColumnHeaderCellPrefab, HeaderGrid);

            if(game != null)
                AddCell("This Game", ColumnHeaderCellPrefab, HeaderGrid);

            if(showLocalTotal)
                AddCell("All Time", ColumnHeaderCellPrefab, HeaderGrid);

            if(showGlobalTotal)
                AddCell("Global", ColumnHeaderCellPrefab, HeaderGrid);
        }

        
        /// <summary>
        /// Writes the title cell, then one cell per enabled column in header order.
        /// </summary>
        void AddStatRow(string statID, GameController game, bool showLocalTotal, bool showGlobalTotal, int globalHistory)
        {
            AddCell(GetTitleForStat(statID), RowHeaderCellPrefab, Grid);

            if(game != null)
            {
                int? thisGameValue = GetStatFromGame(game, statID);
                // A null result from GetStatFromGame formats as an empty cell.
                AddCell(string.Format("{0}", thisGameValue), ValueCellPrefab, Grid);
            }

            if(showLocalTotal)
            {
                // A missing local stat shows as 0.
                int localValue = SocialHelper.GetStat(statID) ?? 0;

                AddCell(string.Format("{0}", localValue), ValueCellPrefab, Grid);
            }

            if(showGlobalTotal)
            {
                long globalValue = GetGlobalStat(statID, globalHistory);
                AddCell(globalValue.ToString(), ValueCellPrefab, Grid);
            }
        }

        void AddWinRecordRow(string id, GameController game, bool showLocalTotal, bool showGlobalTotal, int globalHistory)
        {
            // The title comes from the spirit, adversary or scenario definition, or is "Unknown".
            string name = string.Format("{0} Record", GetTitleForRecordStat(id));

            AddCell(name, RowHeaderCellPrefab, Grid);

            // Wins and losses are stored as separate stats keyed by the identifier and shown as
            // "wins-losses"; for example, 3 wins and 1 loss gives "3-1".
            var winStat = "Wins_" + id;
            var lossStat = "Losses_" + id;

            var format = "{0}-{1}";

            if(game != null)
            {
                var recordString = "?";
                // Only these four endings count as a win, and any other EndingResult shows "Lost".
                // The value depends only on the game, so every record row shows the same result.
                if(game.EndingResult == EndingResult.WinInvadersDestroyed || game.EndingResult == EndingResult.WinSacrificeVictory || game.EndingResult == EndingResult.WinScenario || game.EndingResult == EndingResult.WinTerrorVictory)
                    recordString = "Won";
                else
                    recordString = "Lost";
                    
                AddCell(recordString, ValueCellPrefab, Grid);
            }

            if(showLocalTotal)
            {
                var localWins = SocialHelper.GetStat(winStat) ?? 0;
                var localLosses = SocialHelper.GetStat(lossStat) ?? 0;
                var localValue = string.Format(format, localWins, localLosses);
                AddCell(localValue, ValueCellPrefab, Grid);
            }

            if(showGlobalTotal)
            {
                var globalWins = GetGlobalStat(winStat, globalHistory);
                var globalLosses = GetGlobalStat(lossStat, globalHistory);
                var value = string.Format(format, globalWins, globalLosses);
                AddCell(value, ValueCellPrefab, Grid);
            }
        }

        /// <summary>
        /// A history of 0 reads the single global total. Otherwise it sums the first globalHistory
        /// entries of the stat's history; for example, 7 with a 10-entry history sums entries 0 to
        /// 6. When fewer than globalHistory entries exist, or there is no history, the result is 0.
        /// </summary>
        long GetGlobalStat(string statID, int globalHistory)
        {
            long globalValue = 0;

            if(globalHistory == 0)
                globalValue = SocialHelper.GetGlobalStat(statID) ?? 0;
            else
            {
                var globalHistoryValues = SocialHelper.GetGlobalStatHistory(statID);

                if(globalHistoryValues != null && globalHistoryValues.Length >= globalHistory)
                    globalValue = globalHistoryValues.Take(globalHistory).Sum();
            }

            return globalValue;
        }

        StatisticsCell AddCell(string text, StatisticsCell prefab, GridLayoutGroup grid)
        {
            // Each cell is a new prefab instance parented to the grid, so the grid's layout orders
            // cells by creation. It is activated explicitly, whatever the prefab's own active
            // state.
            var cell = Instantiate(prefab, grid.transform);
            cell.gameObject.SetActive(true);
            cell.Configure(text);
            return cell;
        }

        string GetTitleForStat(string statID)
        {
            var title = statID;

            // A known title is used first. An element stat of the form NameElementGained becomes
            // the template text "{Name} Gained" for TextHelper to expand, and anything else shows
            // its raw id.
            if(SISocialHelper.StatTitles.ContainsKey(statID))
            {
                title = SISocialHelper.StatTitles[statID];
            }
            else if(statID.Contains("ElementGained"))
            {
                var stat = statID.Replace("ElementGained", "");
                title = TextHelper.ReplaceTemplates("{" + stat + "} Gained");
            }

            return title;
        }

        string GetTitleForRecordStat(string id)
        {
            var unknown = "Unknown";

            // Checks spirits, then adversaries, then scenarios; an id in none of the lists gets
            // "Unknown".
            if(Constants.AvailableSpiritIdentifiers.Contains(id))
            {
                return DefinitionCache.FindDefinitionByIdentifier<SpiritDefinition>(id).Title;
            }

            if(Constants.AvailableAdversaryIdentifiers.Contains(id))
            {
                return DefinitionCache.FindDefinitionByIdentifier<AdversaryDefinition>(id).Title;
            }

            if(Constants.AvailableScenarioIdentifiers.Contains(id))
            {
                return DefinitionCache.FindDefinitionByIdentifier<ScenarioDefinition>(id).Title;
            }

            return unknown;
        }

        int? GetStatFromGame(GameController game, string statID)
        {
            // Stays null for a statID that has no case and does not contain ElementGained.
            int? value = null;

            switch(statID)
            {
                case "BlightAdded":
                    // Journal-based stats are totals over every entry of the type, since the
                    // filter accepts all entries.
                    var addBlightEntries = game.Journal.FindJournalEntries<AddBlightJournalEntry>(e => true);
                    value = addBlightEntries.Sum(e => e.AmountOfBlight);
                    break;
                case "BlightRemoved":
                    var removeBlightEntries = game.Journal.FindJournalEntries<RemoveBlightJournalEntry>(e => true);
                    value = removeBlightEntries.Sum(e => e.AmountOfBlight);
                    break;
                case "DamageTakenDahan":
                    value = game.GetAllDamageToDahanThisGame();
                    break;
                case "DamageTakenInvaders":
                    value = game.GetAllDamageToInvadersThisGame();
                    break;
                case "DamageTakenLand":
                    value = game.GetAllDamageToLandsThisGame();
                    break;
                case "EnergyGained":
                    var gainEnergyEntries = game.Journal.FindJournalEntries<GainEnergyJournalEntry>(e => true);
                    value = gainEnergyEntries.Sum(e => e.Amount);
                    break;
                case "FearGenerated":
                    value = game.GetAllFearGeneratedThisGame();
                    break;
                case "InvadersDestroyed":
                    var destroyPieceEntries = game.Journal.FindJournalEntries<DestroyPiecesJournalEntry>(e => true);

                    // Counts only destroyed items whose first tuple element is an invader
                    // IslandPiece, so other pieces in the same entry are skipped.
                    value = destroyPieceEntries.Sum(e => e.Destroys.Count(t => t.Item1 is IslandPiece ip && ip.IsInvader));
                    break;
                case "PowersUsed":
                    var usePowersEntries = game.Journal.FindJournalEntries<UsePowerJournalEntry>(e => true);

                    // PowersUsed counts journal entries, one per use, rather than summing an
                    // amount.
                    value = usePowersEntries.Count();
                    break;

                default:
                    // Handle ElementGained
                    if(statID.Contains("ElementGained"))
                    {
                        var stat = statID.Replace("ElementGained", "");

                        // Enum.Parse throws for a name that is not an ElementType member; ids
                        // built in AddStatRows always round-trip.
                        var elementType = (ElementType)Enum.Parse(typeof(ElementType), stat);
                        value = game.GetAllElementsGainedThisGame(elementType);
                    }

                    break;
            }

            return value;
        }
    }
}
