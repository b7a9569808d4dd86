/*
 * Drives a guided tutorial and later hint popups on top of a running game controller. A tutorial
 * data model, parsed from a text asset, supplies tutorial states that each hold moments. The
 * manager keeps one active moment: it starts one when a game state change matches a tutorial
 * state, queues that moment's popups on the panel, and ends it when its end condition holds after
 * an activation, a game action or a tracked interface use. On ending, it moves to the next
 * applicable moment of the same state. The active moment also decides which activations are
 * blocked, highlighted or limited to certain choices. A static interface-usage map and a static
 * instance let outside UI code report interface use back to the active moment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using TMPro;
using UnityEngine;

namespace Handelabra.SpiritIsland.View
{
    public class TutorialManager : MonoBehaviour
    {

        /// <summary>
        /// Receives every queued popup; it also supplies the game view controller used to lock
        /// island zoom during the pregame sequence.
        /// </summary>
        public TutorialPanel TutorialPanel;
        public TextAsset TutorialData;

        public string TutorialDebugText;


        /// <summary>
        /// Built lazily by EnableTutorial or EnablePostTutorialHints from TutorialData. One of them
        /// must run before RunPregameSequence, RunState, CheckGuidedComplete or any hint popup
        /// lookup, because those dereference it.
        /// </summary>
        protected TutorialDataModel _dataModel;

        public bool IsTutorialEnabled { get; private set; }
        public bool IsGuidedPortionComplete { get; private set; }

        public bool ArePostTutorialHintsEnabled { get; private set; }

        /// <summary>
        /// Null means no guided moment is running; in that case the handlers look up stand-alone
        /// hint popups by activation or action type instead.
        /// </summary>
        private TutorialMoment _activeMoment;
        /// <summary>
        /// Static and shared by every instance. A missing key means the identifier is not tracked,
        /// false means a moment is waiting for that interface, and true means it has been used
        /// since it was marked required.
        /// </summary>
        private static Dictionary<string, bool> _interfaceUsage = new Dictionary<string, bool>();

        /// <summary>
        /// Filled by ApplyPregameChanges with each removed piece and its origin land;
        /// AddPregamePieces removes entries as it puts the pieces back.
        /// </summary>
        private Dictionary<Piece, Land> _pregamePieces;

        /// <summary>
        /// Assigned by both enable methods so the static interface methods can reach the active
        /// moment.
        /// </summary>
        private static TutorialManager Instance;

        /// <summary>
        /// The data model is built only once, and post-tutorial popups are reset only when that
        /// first build happens with the tutorial on. Clearing the usage map drops
        /// required-interface marks left over from an earlier run.
        /// </summary>
        public void EnableTutorial(bool isEnabled)
        {
            this.IsTutorialEnabled = isEnabled;
            if (isEnabled && _dataModel == null)
            {
                _dataModel = new TutorialDataModel(this.TutorialData.text);
                _dataModel.ResetPostTutorialHintPopups();
            }

            this.TutorialPanel.gameObject.SetActive(isEnabled);
            Instance = this;

            _interfaceUsage.Clear();
        }

        public void EnablePostTutorialHints(bool isEnabled)
        {
            this.ArePostTutorialHintsEnabled = isEnabled;
            if (isEnabled && _dataModel == null)
            {
                _dataModel = new TutorialDataModel(this.TutorialData.text);
            }

            // The panel stays visible while either mode is on; for example, turning hints off
            // while the tutorial is on leaves it active.
            this.TutorialPanel.gameObject.SetActive(isEnabled || this.IsTutorialEnabled);
            Instance = this;
        }

        /// <summary>
        /// Must run before RunPregameSequence, which reads _pregamePieces. Only the first island
        /// board is stripped; every piece on its lands goes to the out-of-game area, and its land
        /// is remembered. ToList copies the pieces because RemovePiece alters the collection being
        /// looped over.
        /// </summary>
        public void ApplyPregameChanges(Game game)
        {
            this._pregamePieces = new Dictionary<Piece, Land>();

            foreach (var land in game.Island.IslandBoards.First().Lands)
            {
                foreach (var piece in land.Pieces.ToList())
                {
                    land.RemovePiece(piece);
                    game.OutOfGame.AddPiece(piece);

                    this._pregamePieces[piece] = land;
                }
            }
        }

        public IEnumerator RunPregameSequence(GameController gc)
        {
            // The pregame tutorial state is looked up with a null state controller, and its first
            // applicable moment becomes active before any piece moves.
            var data = _dataModel.GetTutorialState(null, true);

            this._activeMoment = data.GetApplicableMoment(gc, true);
            this.RunMoment(this._activeMoment);

            // Each yield return null waits one frame, so each batch of pieces starts on a fresh
            // frame after the previous one.
            yield return null;

            Debug.Log("PREGAME: Adding Dahan");
            // Pieces return in a fixed order: Dahan, Blight, Towns, then Cities. A piece matching
            // none of these four filters stays out of game and remains in the dictionary.
            var pieces = this._pregamePieces.Keys.Where((p) => p is IslandPiece ip && ip.IslandPieceType == IslandPieceType.Dahan);
            yield return StartCoroutine(this.AddPregamePieces(gc, pieces));

            yield return null;

            Debug.Log("PREGAME: Adding Blight");
            pieces = this._pregamePieces.Keys.Where((p) => p is BlightPiece);
            yield return StartCoroutine(this.AddPregamePieces(gc, pieces));

            yield return null;

            Debug.Log("PREGAME: Adding Towns");
            pieces = this._pregamePieces.Keys.Where((p) => p is IslandPiece ip && ip.IslandPieceType == IslandPieceType.Town);
            yield return StartCoroutine(this.AddPregamePieces(gc, pieces));

            yield return null;

            Debug.Log("PREGAME: Adding Cities");
            pieces = this._pregamePieces.Keys.Where((p) => p is IslandPiece ip && ip.IslandPieceType == IslandPieceType.City);
            yield return StartCoroutine(this.AddPregamePieces(gc, pieces));

            yield return null;


            var islandView = TutorialPanel.GameViewController.IslandView;
            // Zoom is turned off only for the scripted invader turns below and is turned back on
            // once they finish.
            islandView.SetZoomAllowed(false);

            // Three full invader turns run, then a fourth that only ravages. Ravage and build are
            // skipped whenever their slot has no top card, so a turn can reduce to explore and
            // advance.
            yield return StartCoroutine(this.RunPregameInvaders(gc, true, true, true));
            yield return StartCoroutine(this.RunPregameInvaders(gc, true, true, true));
            yield return StartCoroutine(this.RunPregameInvaders(gc, true, true, true));
            yield return StartCoroutine(this.RunPregameInvaders(gc, false, false, true));

            islandView.SetZoomAllowed(true);

            Debug.Log("PREGAME: finished invader sequences");
            // Polls the panel once per frame until it no longer blocks, then ends the pregame
            // moment so the next applicable moment of the same state can start.
            while (this.TutorialPanel.ShouldBlockNextState(gc))
            {
                yield return null;
            }

            Debug.Log("PREGAME: finished all popups");

            this.EndActiveMoment(gc, false);
        }

        private IEnumerator AddPregamePieces(GameController gc, IEnumerable<Piece> pieces)
        {
            // ToList is needed because the query is lazy over _pregamePieces.Keys, and the loop
            // removes entries from that dictionary.
            foreach (var piece in pieces.ToList())
            {
                var land = this._pregamePieces[piece];
                LandController destination = gc.FindLandController(land);
                this._pregamePieces.Remove(piece);

                PieceController pc = gc.FindPieceController(piece);
                var action = gc.MovePiece(null, pc, destination);
                // Each move action finishes before the next piece is taken, so pieces appear one
                // at a time.
                yield return StartCoroutine(gc.DoAction(action));
            }
        }

        /// <summary>
        /// Phases run in ravage, build, explore order, each reading its own invader slot's top
        /// card. Explore also advances the cards, so the next call sees the cards shifted along.
        /// </summary>
        private IEnumerator RunPregameInvaders(GameController gc, bool explore = true, bool build = true, bool ravage = true)
        {
            if (ravage && gc.RavageSlot.TopCard != null)
            {
                var card = gc.RavageSlot.TopCard as InvaderCardController;
                // Only the card's first land type is used; every land controller of that type is
                // ravaged in turn.
                var land = card.LandTypes.First();
                var landControllers = gc.FindLandControllers(null, (l) => l.LandType == land);

                foreach (var l in landControllers)
                {
                    var action = gc.RavageLand(null, l);
                    yield return StartCoroutine(gc.DoAction(action));

                    yield return null;

                    // if there's any dahan and a town, have them fight back
                    if (l.Dahan.Any() && l.Towns.Any())
                    {
                        Debug.Log("Dahan fight back!");

                        var damage = new Dictionary<DamageTargetController, Int32>();

                        var towns = l.Towns.First();
                        damage[towns] = 2;

                        var damages = gc.DealDamage(l.Dahan.First(), l.Dahan, damage, false);
                        yield return StartCoroutine(gc.DoAction(damages));

                        yield return null;
                    }
                }
            }

            if (build && gc.BuildSlot.TopCard != null)
            {
                // Building uses the build slot's top card, cast to an invader card controller.
                yield return StartCoroutine(gc.BuildInLands(null, gc.BuildSlot.TopCard as InvaderCardController));

                yield return null;
            }

            if (explore)
            {
                yield return StartCoroutine(gc.Explore(null));

                yield return null;

                // Advancing happens only on turns that explore, so the fourth scripted turn leaves
                // the cards where they are.
                var action = gc.AdvanceInvaderCards(null);
                yield return StartCoroutine(gc.DoAction(action));
                yield return null;
            }
        }


        /// <summary>
        /// With no active moment, nothing is prevented.
        /// </summary>
        public bool ShouldPreventActivation(Activation activation)
        {
            return this._activeMoment?.ShouldPreventActivation(activation) ?? false;
        }

        public string GetRestrictedChoice(Activation activation)
        {
            // Returns null when no moment is active; the list and destination variants below
            // behave the same way.
            return this._activeMoment?.GetRestrictedChoice(activation);
        }

        public IEnumerable<string> GetRestrictedChoiceList(Activation activation)
        {
            return this._activeMoment?.GetRestrictedChoiceList(activation);
        }

        public string GetRestrictedDestination(Activation activation)
        {
            return this._activeMoment?.GetRestrictedDestination(activation);
        }

        /// <summary>
        /// Start-of-game activations are ignored; any other activation only gets an end check on
        /// the active moment.
        /// </summary>
        public void HandleActivation(Activation activation)
        {
            if (activation is StartOfGameActivation)
            {
                return;
            }

            if (this._activeMoment != null && this._activeMoment.ShouldEnd(activation.GameController))
            {
                this.EndActiveMoment(activation.GameController);
            }
        }

        public void HandleDidProcessActivation(Activation activation, ActivationView view)
        {
            if (activation is StartOfGameActivation)
            {
                return;
            }

            // The end check runs first, so the highlight below is decided by whichever moment is
            // active after a possible hand-over to the next one.
            if (this._activeMoment != null && this._activeMoment.ShouldEnd(activation.GameController))
            {
                this.EndActiveMoment(activation.GameController);
            }

            if (this._activeMoment != null && activation.CanBeUsedByView)
            {
                // An activation is highlighted only if the moment wants it highlighted and does
                // not also prevent it. Every other case clears the effect by passing false.
                var highlight = this._activeMoment.ShouldHighlightActivation(activation) && !this._activeMoment.ShouldPreventActivation(activation);
                view.ShowTutorialEffect(activation, highlight);
            }
            else
            {
                view.ShowTutorialEffect(activation, false);
            }

            // didn't have an active moment, but give us the opportunity to create one if we want
            if (this._activeMoment == null && activation.CanBeUsedByView)
            {
                var activationType = activation.GetType().Name;
                String requiredReason = null;
                if (activation is MovePresenceActivation mpa)
                {
                    // "Reposition" applies when every presence choice already sits on a land. All
                    // returns true on an empty choice list, so no choices also counts.
                    if (mpa.PresenceChoices.All((p) => p.OwnerLandController != null))
                    {
                        requiredReason = "Reposition";
                    }
                }
                else if (activation is SelectLocationActivation sla)
                {
                    switch (sla.SelectLocationReason)
                    {
                        case SelectLocationReason.PowerDeckToDrawFrom:
                            requiredReason = "GainCard";
                            break;

                        case SelectLocationReason.CascadingBlight:
                            requiredReason = "Cascade";
                            break;

                        default:
                            break;
                    }
                }
                else if (activation is UsePowerActivation upa)
                {
                    // Powers targeting one of these land-restricted target types share the
                    // "RestrictedLandTypes" hint.
                    switch (upa.PowerToUse.TargetType)
                    {
                        case TargetType.Jungle:
                        case TargetType.Mountain:
                        case TargetType.Sands:
                        case TargetType.Wetland:
                        case TargetType.JungleWetland:
                        case TargetType.MountainJungle:
                        case TargetType.Coastal:
                            requiredReason = "RestrictedLandTypes";
                            break;

                        default:
                            break;
                    }
                }

                // A null result means there is no hint for this combination, and nothing is
                // queued.
                var popup = this._dataModel.GetPopup(null, null, requiredReason, activationType);
                if (popup != null)
                {
                    this.TutorialPanel.EnqueuePopup(popup, null);
                }
            }
        }

        /// <summary>
        /// Prevented activations only trigger the end check, so a moment whose end condition is a
        /// blocked attempt can still finish.
        /// </summary>
        public void HandlePreventedActivation(Activation activation)
        {
            if (activation is StartOfGameActivation)
            {
                return;
            }

            if (this._activeMoment != null && this._activeMoment.ShouldEnd(activation.GameController))
            {
                this.EndActiveMoment(activation.GameController);
            }
        }

        public void HandleWillPerformGameAction(GameAction action)
        {
        }


        /// <summary>
        /// Returns true when RunState swapped the active moment or when the active moment ended.
        /// While the tutorial is on, every ChangeStateAction goes only to RunState. With only hints
        /// on, it falls through to the hint lookup below.
        /// </summary>
        public bool HandleDidPerformGameAction(GameAction action)
        {
            bool stateChanged = false;
            if (action is ChangeStateAction csa && this.IsTutorialEnabled)
            {
                stateChanged = this.RunState(csa.ToStateController);
            }
            else
            {
                if (this._activeMoment != null)
                {
                    // we have an active tutorial piece
                    if (this._activeMoment.ShouldEnd(action.GameController))
                    {
                        stateChanged = true;
                        this.EndActiveMoment(action.GameController);
                    }
                }
                else
                {
                    var actionType = action.GetType().Name;
                    String requiredReason = null;
                    var game = action.GameController;
                    if (action is ChangeStateAction changeStateAction)
                    {
                        // A null FromStateController marks the first state change of the game;
                        // with two or more spirits that takes priority over the blight-card hint.
                        if (changeStateAction.FromStateController == null && game.NumberOfSpirits > 1)
                        {
                            requiredReason = "StartGameMultipleSpirits";
                        }
                        else if (changeStateAction.ToStateController.StateType == StateType.PlayerSetup && game.BlightCardController.ShouldFlipWhenHasNoBlight)
                        {
                            requiredReason = "StartGameBlightCard";
                        }
                        else if (changeStateAction.ToStateController.StateType == StateType.AdvanceInvaderCards)
                        {
                            // is there a box
                            var landTypes = (game.ExploreSlot.TopCard as InvaderCardController).LandTypes;
                            var boxes = game.FindLandControllers(null, l => landTypes.Contains(l.LandType));
                            var skips = game.StatusEffectControllers.Where(s =>
                                    s is SkipInvaderActionsStatusEffectController passThrough &&
                                    passThrough.ShouldSkipState(StateType.Explore))
                                .Cast<SkipInvaderActionsStatusEffectController>();

                            if (boxes.Where(l => !l.HasExplorers && !skips.Any(s => s.LandToSkip == l)).Any())
                            {
                                requiredReason = "FailedExplore";
                            }
                        }
                    }
                    else if (action is FlipCardAction flipCardAction)
                    {
                        if (flipCardAction.CardBeingFlipped is InvaderCardController card)
                        {
                            // Stage 3 is checked first, so an escalation card only gets the
                            // "StageIIEscalation" hint when it is not stage 3 and an adversary is
                            // present.
                            if (card.Stage == 3)
                            {
                                requiredReason = "StageIII";
                            }
                            else if (card.Escalation && game.AdversaryController != null)
                            {
                                requiredReason = "StageIIEscalation";
                            }
                        }
                    }
                    else if (action is MovePresenceAction movePresenceAction)
                    {
                        // The checks are ordered: an element node with no set element wins over
                        // one with an element, and both over a reclaim node.
                        if (movePresenceAction.PieceOrigins.Any(o => o is PresenceTrackNodeController ptnc && ptnc.TrackNodeType == TrackNodeType.Element && ptnc.ElementTypes == null))
                        {
                            requiredReason = "AnyElement";
                        }
                        else if (movePresenceAction.PieceOrigins.Any(o => o is PresenceTrackNodeController ptnc && ptnc.TrackNodeType == TrackNodeType.Element && ptnc.ElementTypes != null))
                        {
                            requiredReason = "SingleElement";
                        }
                        else if (movePresenceAction.PieceOrigins.Any(o => o is PresenceTrackNodeController ptnc && ptnc.TrackNodeType == TrackNodeType.ReclaimCards))
                        {
                            requiredReason = "ReclaimOne";
                        }
                    }

                    // Game actions pass their type name as the second argument, whereas
                    // activations pass theirs as the fourth.
                    var popup = this._dataModel.GetPopup(null, actionType, requiredReason);
                    if (popup != null)
                    {
                        Debug.Log("Found popup!");
                        this.TutorialPanel.EnqueuePopup(popup, null);
                    }
                }
            }

            return stateChanged;
        }

        /// <summary>
        /// Requires a non-null active moment, which is dereferenced immediately. Popups are cleared
        /// and the moment is marked finished before the next one is picked from the same tutorial
        /// state. A moment with no state leaves the manager with no active moment.
        /// </summary>
        public void EndActiveMoment(GameController gc, bool allowPregame = true)
        {
            Debug.Log($"Finishing active moment {this._activeMoment.Name}");

            var state = this._activeMoment.TutorialState;

            this.TutorialPanel.ClearPopups();
            this._activeMoment.Finished = true;
            this._activeMoment = null;

            if (state != null)
            {
                Debug.Log($"Getting next moment in tutorial state: {state.StateType}");
                this._activeMoment = state.GetApplicableMoment(gc, false);
                if (this._activeMoment != null)
                {
                    Debug.Log($"Starting moment {this._activeMoment.Name}");
                    this.RunMoment(this._activeMoment);
                }
                else
                {
                    Debug.Log("No more applicable moments in state");
                }
            }
            else
            {
                Debug.LogWarning("No state found, leaving active moment null");
            }
        }

        public bool RunState(StateController stateController)
        {
            Debug.Log($"TutorialManager.RunState: {stateController}");

            bool stateChanged = false;
            // A null result means this game state has no tutorial step. The popups are cleared,
            // but the current moment is kept.
            var data = _dataModel.GetTutorialState(stateController, false);
            if (data != null)
            {
                Debug.Log($"Found tutorial state: {data.StateType}");
                AnalyticsHelper.LogTutorialStep(data.Index);

                var activeMoment = data.GetApplicableMoment(stateController.GameController, true);

                // When the applicable moment equals the current one, nothing changes, so its
                // queued popups survive the state change.
                if (activeMoment != this._activeMoment)
                {
                    this._activeMoment = activeMoment;
                    this.TutorialPanel.ClearPopups();
                    stateChanged = true;

                    if (this._activeMoment != null)
                    {
                        Debug.Log($"Starting moment {this._activeMoment.Name}");
                        this.RunMoment(this._activeMoment);
                    }
                    else
                    {
                        Debug.Log("No starting moment!");
                        this.TutorialPanel.DebugMomentLabel.text = "No active moment";
                        this.TutorialPanel.DebugMomentLabel.transform.parent.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                this.TutorialPanel.ClearPopups();
            }

            return stateChanged;
        }

        /// <summary>
        /// For example, a modal popup that has been shown but not closed blocks; once it is both
        /// shown and closed, it no longer does.
        /// </summary>
        public bool ShouldBlockNextState(GameController gc)
        {
            bool shouldBlock = false;
            if (this._activeMoment != null)
            {
                // GetPopups(true) is called with a flag, unlike the argument-free call in
                // RunMoment, so blocking may consider a different popup set than the one queued.
                if (this._activeMoment.GetPopups(true).Any((p) => (p.RequireClick || p.IsModal) && !(p.HasBeenShown && p.HasBeenClosed)))
                {
                    shouldBlock = true;
                }
            }

            return shouldBlock;
        }

        /// <summary>
        /// Queues every popup of the moment. Then, if the moment's end condition names an
        /// interface, that interface is marked required so a later MarkInterfaceUsed call can end
        /// the moment.
        /// </summary>
        private void RunMoment(TutorialMoment moment)
        {
            Debug.Log("RunMoment: " + moment.Name);
            foreach (var popup in moment.GetPopups())
            {
                this.TutorialPanel.EnqueuePopup(popup, null);

                // The last guided popup finishes the guided portion. It clears the active moment,
                // turns on post-tutorial hints, stores that choice in player prefs and awards the
                // achievement. Popups after it in the same moment are still queued.
                if (popup.IsLastGuided)
                {
                    this.IsGuidedPortionComplete = true;
                    this.TutorialPanel.DebugMomentLabel.text = "Guided Complete!";
                    this.TutorialPanel.DebugMomentLabel.transform.parent.gameObject.SetActive(false);
                    this._activeMoment = null;
                    AnalyticsHelper.LogTutorialComplete();
                    ArePostTutorialHintsEnabled = true;

                    SocialHelper.AwardAchievement("FinishTutorial");

                    PlayerPrefsX.SetBool("EnablePostTutorialHintsKey", true);
                }
            }

            string interfaceUsed = moment.EndCondition?.UsedInterface;
            if (!string.IsNullOrEmpty(interfaceUsed))
            {
                MarkInterfaceRequired(interfaceUsed);
            }
        }

        /// <summary>
        /// Turn-count completion: for example, with NumberOfTurns 3, reaching TurnIndex 3 ends
        /// guidance. This path logs no analytics, awards nothing and writes no preference, unlike
        /// the last-guided-popup path in RunMoment.
        /// </summary>
        public void CheckGuidedComplete(Game game)
        {
            if (game.TurnIndex >= this._dataModel.NumberOfTurns)
            {
                this.IsGuidedPortionComplete = true;
                this.TutorialPanel.DebugMomentLabel.text = "Guided Complete!";
                this.TutorialPanel.DebugMomentLabel.transform.parent.gameObject.SetActive(false);
                this._activeMoment = null;
                ArePostTutorialHintsEnabled = true;
            }
        }

        /// <summary>
        /// Only an identifier currently marked required and not yet used is flipped to true.
        /// Unknown or already-used identifiers are ignored, so repeated calls do not re-trigger the
        /// end check.
        /// </summary>
        public static void MarkInterfaceUsed(string identifier)
        {
            Debug.Log($"MarkInterfaceUsed: {identifier}");
            if (_interfaceUsage.ContainsKey(identifier) && !_interfaceUsage[identifier])
            {
                _interfaceUsage[identifier] = true;
                Debug.Log("Tutorial interface used: " + identifier);

                // if we're waiting on this, end the moment!
                if (Instance._activeMoment != null && Instance._activeMoment.ShouldEnd(null))
                {
                    Instance.EndActiveMoment(null);
                }
            }
        }

        /// <summary>
        /// Overwrites any earlier value, so marking an already-used identifier as required again
        /// resets it to unused.
        /// </summary>
        public static void MarkInterfaceRequired(string identifier)
        {
            _interfaceUsage[identifier] = false;
        }

        public static bool HasInterfaceBeenUsed(string identifier)
        {
            // TryGetValue leaves value false when the key is missing, so untracked identifiers
            // report as unused.
            _interfaceUsage.TryGetValue(identifier, out bool value);
            return value;
        }
    }
}
