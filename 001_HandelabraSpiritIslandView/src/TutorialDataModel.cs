/*
 * Parses the tutorial JSON into three parts: per-turn tutorial states keyed by StateType, one
 * pregame state, and post-tutorial hint popups. A TutorialState holds its moments in JSON order. A
 * TutorialMoment holds optional start and end conditions, its popups, and rules that prevent,
 * highlight or restrict activations. These rules match when a listed string occurs anywhere in the
 * activation's identifier. Callers look up the state for the current turn and state type with
 * GetTutorialState. GetApplicableMoment then returns the first unfinished moment whose start
 * condition applies, and that moment answers the prevent, highlight and restriction questions.
 */
using Boomlagoon.JSON;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Text;


namespace Handelabra.SpiritIsland.View
{
    /// <summary>
    /// Handles all of the logic for the tutorial.
    /// Get the actual JSON data from the TutorialDataLoader!
    /// </summary>
    public class TutorialDataModel
    {
        public const string RestrictedSkip = "skip";

        public const string PostTutorialKeyPrefix = "PopupShown-";

        /// <summary>
        /// Built with StateType.None and index 0; stays null if parsing fails before the pregame
        /// array is read.
        /// </summary>
        TutorialState _pregameState;

        public int NumberOfTurns => _turns.Count;

        // Tutorial states of each turn, indexed by turn index.
        List<Dictionary<StateType, TutorialState>> _turns = new List<Dictionary<StateType, TutorialState>>();

        // The post-tutorial hint popups, which can appear in later games.
        List<TutorialPopup> _popups = new List<TutorialPopup>();

        /// <summary>
        /// Creates a tutorial data model; pass the JSON file contents in the constructor.
        /// </summary>
        public TutorialDataModel(string jsonText)
        {           
            // Any exception, such as an unknown state name or a missing array, is logged and
            // pauses the editor. The model keeps whatever turns and popups were parsed before the
            // failure.
            try
            {
                var jsonObject = JSONObject.Parse(jsonText);

                JSONArray turns = jsonObject.GetArray("turns");
                // A running count across all turns, not reset per turn. If turn 1 has two states
                // they get 0 and 1, and the first state of turn 2 gets 2.
                int index = 0;
                foreach (JSONValue val in turns)
                {
                    var jsonTurn = val.Obj;

                    var newTurn = new Dictionary<StateType, TutorialState>();
                    foreach (var valState in jsonTurn)
                    {
                        // Each key of a turn object must match a StateType name, or Enum.Parse
                        // throws and parsing stops in the catch below.
                        var stateType = (StateType)Enum.Parse(typeof(StateType), valState.Key);
                        var stateObject = new TutorialState(stateType, valState.Value.Array, index);

                        newTurn[stateType] = stateObject;
                        index++;
                    }

                    _turns.Add(newTurn);
                }

                var popups = jsonObject.GetArray("popups");
                foreach (JSONValue val in popups)
                {
                    // Top-level hint popups belong to no moment, so their owner is null.
                    var newPopup = new TutorialPopup(val.Obj, null);
                    _popups.Add(newPopup);
                }

                var pregame = jsonObject.GetArray("pregame");
                _pregameState = new TutorialState(StateType.None, pregame, 0);
            }
            catch (Exception ex)
            {
                Debug.LogError("Failed to load tutorial data! Check for JSON errors.");
                Debug.LogException(ex);
                Debug.Break();
            }
        }

        /// <summary>
        /// Builds a readable dump of the pregame, each turn and the hint popups. Turns are numbered
        /// from 1. Within a turn, states are printed in GameConstants.StateOrdering order, so a
        /// state type missing from that ordering is never printed.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.AppendLine("** Pregame Sequence **");
            builder.AppendLine(_pregameState.ToString());

            builder.AppendLine();

            for (var i = 0; i < _turns.Count; i++)
            {
                var turn = _turns[i];
                builder.AppendLine($"** Start of Turn {i + 1} **");

                foreach (var stateType in GameConstants.StateOrdering)
                {
                    if (turn.ContainsKey(stateType))
                    {
                        builder.AppendLine($"State: {stateType}");
                        builder.AppendLine(turn[stateType].ToString());
                    }
                }
            }

            builder.AppendLine("** Post-Tutorial Hints (can appear in later games) **");
            foreach (var popup in _popups)
            {
                builder.Append("  ◦ ");
                builder.AppendLine(popup.ToString());
            }

            return builder.ToString();
        }

        /// <summary>
        /// Checks the StateType of the passed StateController.
        /// Returns the TutorialState of the currently active state, or null if there should be no tutorial state.
        /// Without a StateController, returns the pregame state if allowed.
        /// </summary>
        public TutorialState GetTutorialState(StateController state, bool allowPregame)
        {
            // With no StateController, the pregame state is returned only when allowPregame is
            // true. Otherwise the state is looked up by the game's turn index and the controller's
            // state type.
            TutorialState tutState = null;
            if (state == null)
            {
                if (allowPregame)
                {
                    tutState = _pregameState;
                }
            }
            else
            {
                // ElementAtOrDefault gives null for a turn index past the parsed turns; for
                // example, with three turns parsed, TurnIndex 3 yields null and so no tutorial
                // state.
                var turnState = _turns.ElementAtOrDefault(state.GameController.TurnIndex);
                // TryGetValue leaves tutState null when this turn has no entry for the state type.
                turnState?.TryGetValue(state.StateType, out tutState);
            }

            return tutState;
        }

        /// <summary>
        /// Returns the (single) corresponding pop-up. If state is null, ignores state.
        /// </summary>
        public TutorialPopup GetPopup(StateType? state = null, string action = null, string variant = null, string activation = null)
        {
            // The filters are chained lazily and run only when FirstOrDefault enumerates. State,
            // action and activation filter only when given. Variant is always compared, so a null
            // variant matches only popups whose Variant is null. Popups already recorded as shown
            // in PlayerPrefs are also dropped. The first match in JSON order is returned, or null.
            var query_notBeenShownOrWillBe = _popups.Where(p => !p.HasBeenShown && !p.WillBeShown);
            if (state.HasValue)
            {
                query_notBeenShownOrWillBe = query_notBeenShownOrWillBe.Where(p => p.State == state);
            }
            if (action != null)
            {
                query_notBeenShownOrWillBe = query_notBeenShownOrWillBe.Where(p => p.Action == action);
            }
            if (activation != null)
            {
                query_notBeenShownOrWillBe = query_notBeenShownOrWillBe.Where(p => p.Activation == activation);
            }
            query_notBeenShownOrWillBe = query_notBeenShownOrWillBe.Where(p => p.Variant == variant);
            query_notBeenShownOrWillBe = query_notBeenShownOrWillBe.Where(p => p.GetShownInPlayerPrefs() == false);
            return query_notBeenShownOrWillBe.FirstOrDefault();
        }


        /// <summary>
        /// This resets the "Shown" status of all of the post-tutorial hint pop-ups.
        /// </summary>
        public void ResetPostTutorialHintPopups()
        {
            // Clears only the PlayerPrefs record of the top-level hint popups; their HasBeenShown
            // and WillBeShown flags are left as they are.
            foreach (TutorialPopup popup in _popups)
            {
                popup.SetShownInPlayerPrefs(false);
            }
        }
    }

    /// <summary>
    /// Represents the tutorial actions and moments which take place during a given game state.
    /// (There's a separate tutorial state for the pregame events, which happen before the first turn.)
    /// </summary>
    public class TutorialState
    {
        public StateType StateType { get; private set; }

        public int Index { get; private set; }

        /// <summary>
        /// Kept in JSON order, which decides which moment GetApplicableMoment picks when several
        /// could start.
        /// </summary>
        List<TutorialMoment> _moments = new List<TutorialMoment>();

        public TutorialState(StateType type, JSONArray jsonArray, int index)
        {
            StateType = type;
            Index = index;

            foreach (var v in jsonArray)
            {
                var moment = new TutorialMoment(v.Obj, this);
                _moments.Add(moment);
            }
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            foreach (var moment in _moments)
            {
                builder.Append("  ◦ ");
                builder.AppendLine(moment.ToString());
            }
            return builder.ToString();
        }

        /// <summary>
        /// Checks moments in order and returns the first whose ShouldStart is true, logging each
        /// check; returns null if none applies.
        /// </summary>
        public TutorialMoment GetApplicableMoment(GameController gc, bool useInitial)
        {
            foreach (var moment in _moments)
            {
                Debug.Log(string.Format("GetApplicableMoment {0} checking {1}", useInitial, moment.Name));
                if (moment.ShouldStart(gc, useInitial))
                {
                    return moment;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// A state of the game in which the tutorial needs to do anything. 
    /// TutorialMoments have TutorialPopups associated with them.
    /// </summary>
    public class TutorialMoment
    {
        public TutorialState TutorialState { get; private set; }

        /// <summary>
        /// This criteria must be met to start the tutorial moment.
        /// </summary>
        public TutorialCondition StartCondition { get; private set; }

        /// <summary>
        /// When this criteria is met, this tutorial moment ends.
        /// </summary>
        public TutorialCondition EndCondition { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Once set, ShouldStart always returns false for this moment.
        /// </summary>
        public bool Finished;

        List<TutorialPopup> _popups = new List<TutorialPopup>();

        /// <summary>
        /// Entries are substrings matched against activation identifiers, not whole identifiers.
        /// </summary>
        List<string> _preventedActivations = new List<string>();

        List<string> _highlightedActivations = new List<string>();

        /// <summary>
        /// Maps an identifier substring to the single choice allowed for matching activations.
        /// </summary>
        Dictionary<string, string> _restrictedChoices = new Dictionary<string, string>();

        /// <summary>
        /// Maps an identifier substring to a list of allowed choices.
        /// </summary>
        Dictionary<string, List<string>> _restrictedChoicesList = new Dictionary<string, List<string>>();

        /// <summary>
        /// Maps an identifier substring to the one allowed destination.
        /// </summary>
        Dictionary<string, string> _restrictedDestinations = new Dictionary<string, string>();

        /// <summary>
        /// The name and the start and end conditions are optional and stay null when absent. The
        /// popups array is read unconditionally, while every other key is read only when present.
        /// </summary>
        public TutorialMoment(JSONObject jsonObject, TutorialState state)
        {
            TutorialState = state;
            if (jsonObject.ContainsKey("name"))
            {
                Name = jsonObject.GetString("name");
            }

            if (jsonObject.ContainsKey("start"))
            {
                var start = jsonObject.GetObject("start");
                StartCondition = new TutorialCondition(start);
            }

            if (jsonObject.ContainsKey("end"))
            {
                var end = jsonObject.GetObject("end");
                EndCondition = new TutorialCondition(end);
            }

            var popups = jsonObject.GetArray("popups");
            foreach (var v in popups)
            {
                var popup = new TutorialPopup(v.Obj, this);
                _popups.Add(popup);
            }

            if (jsonObject.ContainsKey("prevents"))
            {
                var prevents = jsonObject.GetArray("prevents");
                _preventedActivations.AddRange(prevents.Select(a => a.Str));
            }
            if (jsonObject.ContainsKey("highlights"))
            {
                var highlights = jsonObject.GetArray("highlights");
                _highlightedActivations.AddRange(highlights.Select(a => a.Str));
            }

            if (jsonObject.ContainsKey("restrictChoices"))
            {
                var restrictedChoices = jsonObject.GetObject("restrictChoices");
                foreach (var kvp in restrictedChoices)
                {
                    // A later key in the JSON object replaces an earlier identical key.
                    _restrictedChoices[kvp.Key] = kvp.Value.Str;
                }
            }

            if (jsonObject.ContainsKey("restrictChoicesList"))
            {
                var restrictedChoices = jsonObject.GetObject("restrictChoicesList");
                foreach (var kvp in restrictedChoices)
                {
                    var options = new List<string>();
                    foreach (var str in kvp.Value.Array)
                    {
                        options.Add(str.Str);
                    }
                    _restrictedChoicesList[kvp.Key] = options;
                }
            }

            if (jsonObject.ContainsKey("restrictDestinations"))
            {
                var restrictedDestinations = jsonObject.GetObject("restrictDestinations");
                foreach (var kvp in restrictedDestinations)
                {
                    _restrictedDestinations[kvp.Key] = kvp.Value.Str;
                }
            }
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            string indent = "    • ";
            builder.AppendLine("Moment: " + Name);
            if (_popups.Any())
            {
                foreach (var popup in _popups)
                {
                    builder.Append(indent);
                    builder.AppendLine(popup.ToString());
                }
            }
            else
            {
                builder.Append(indent);
                builder.AppendLine("(No popups)");
            }
            return builder.ToString();
        }

        public bool ShouldPreventActivation(Activation activation)
        {
            bool prevent = false;
            // Prevented when the identifier contains any listed string. The block is lifted once a
            // popup of this moment has been shown and its AllowActivations contains a matching
            // string. For example, with prevents ["Grow"], the identifier "GrowthOne" is blocked
            // until a shown popup allows "Growth". A null identifier never matches.
            if (_preventedActivations.Any(a => activation.Identifier?.Contains(a) ?? false))
            {
                prevent = true;
                if (_popups.Any(p => p.HasBeenShown && (p.AllowActivations?.Any(a => activation.Identifier?.Contains(a) ?? false) ?? false)))
                {
                    prevent = false;
                }
            }

            UnityEngine.Debug.Log($"ShouldPreventActivation: {activation.Identifier} = {prevent}");

            return prevent;
        }

        /// <summary>
        /// True when the identifier contains any highlighted string; a null identifier is never
        /// highlighted.
        /// </summary>
        public bool ShouldHighlightActivation(Activation activation)
        {
            bool highlight = false;
            if (_highlightedActivations.Any(a => activation.Identifier?.Contains(a) ?? false))
            {
                highlight = true;
            }
            return highlight;
        }

        public string GetRestrictedChoice(Activation activation)
        {
            string result = null;
            // The first matching key wins, so when several keys occur in one identifier, the
            // result follows the dictionary's enumeration order.
            foreach (var kvp in _restrictedChoices)
            {
                if (activation.Identifier?.Contains(kvp.Key) ?? false)
                {
                    result = kvp.Value;
                    break;
                }
            }

            UnityEngine.Debug.Log("GetRestrictedChoice: " + activation.Identifier + " = " + result);

            return result;
        }

        /// <summary>
        /// Returns the stored list itself for the first matching key, or null when no key matches.
        /// </summary>
        public IEnumerable<string> GetRestrictedChoiceList(Activation activation)
        {
            IEnumerable<string> result = null;
            foreach (var kvp in _restrictedChoicesList)
            {
                if (activation.Identifier?.Contains(kvp.Key) ?? false)
                {
                    result = kvp.Value;
                    break;
                }
            }

            UnityEngine.Debug.Log("GetRestrictedChoiceList: " + activation.Identifier + " = " + result?.ToRecursiveString(", "));

            return result;
        }

        public string GetRestrictedDestination(Activation activation)
        {
            string result = null;
            // Same first-match substring lookup as the choice restrictions, but over destinations.
            foreach (var kvp in _restrictedDestinations)
            {
                if (activation.Identifier?.Contains(kvp.Key) ?? false)
                {
                    result = kvp.Value;
                    break;
                }
            }
            
            UnityEngine.Debug.Log("GetRestrictedDestination: " + activation.Identifier + " = " + result);

            return result;
        }

        /// <summary>
        /// Returns false for a finished moment or one with no start condition. `first` is passed
        /// through as the condition's second argument.
        /// </summary>
        public bool ShouldStart(GameController gc, bool first)
        {
            bool shouldStart = false;
            if (!Finished)
            {
                if (StartCondition != null)
                {
                    shouldStart = StartCondition.IsApplicable(gc, first);
                }
            }
            return shouldStart;
        }

        public bool ShouldEnd(GameController gc)
        {
            UnityEngine.Debug.Log("Checking if " + Name + " should end");
            // A moment with no end condition never ends through this check; the condition is
            // always evaluated with false as its second argument.
            var shouldEnd = EndCondition?.IsApplicable(gc, false) ?? false;
            UnityEngine.Debug.Log($"{Name} should end: {shouldEnd}");
            return shouldEnd;
        }

        /// <summary>
        /// Gets the popups associated with this moment.
        /// By default, it does not include anything which has already been shown or is going to be shown later. 
        /// </summary>
        public IEnumerable<TutorialPopup> GetPopups(bool all = false)
        {
            // The Where runs lazily, so the shown flags are read at enumeration time. With `all`
            // set, every popup of the moment is returned.
            return _popups.Where(p => all || (!p.HasBeenShown && !p.WillBeShown));
        }
    }
}
