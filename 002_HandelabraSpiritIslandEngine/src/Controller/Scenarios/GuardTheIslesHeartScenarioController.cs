/*
 * Marks a set of inner lands, reshapes the opening board around them, and ends the game as a
 * scenario loss once a town or city stands in any inner land. After setup,
 * MakeAfterSetupAdjustments hands DoStartOfGameSetup to the GameController. That setup picks the
 * inner lands, removes towns, adds explorers, places each spirit's presence near an inner land and
 * deals power cards. Each land is recorded through PerformScenarioUniqueAction into the scenario's
 * land list, which InnerLands reads. Each setup step is a GameController coroutine that is
 * exhausted and then started before the next one begins. Presence placement shares a list of
 * already chosen inner lands, so later spirits are steered toward other ones.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller.Scenarios
{
  public class GuardTheIslesHeartScenarioController : ScenarioController
  {
    /// <summary>
    /// Always reports after-setup work; MakeAfterSetupAdjustments below supplies it.
    /// </summary>
    public override bool HasAfterSetupAdjustments { get { return true; } }
    /// <summary>
    /// Reads the scenario's land list directly, so it is empty until setup has recorded lands
    /// through PerformScenarioUniqueAction.
    /// </summary>
    public IEnumerable<LandController> InnerLands { get { return ScenarioLands; } }
    public GuardTheIslesHeartScenarioController(GameController gameController, Scenario scenario) : base(gameController, scenario)
    {
      // Fires after any action other than a game-over action, which keeps the loss it raises from
      // firing it again. It checks only once TurnIndex is above 0, and only when at least one
      // inner land holds a town or city.
      this.AddTrigger<GameAction>((GameAction ga) => !(ga is GameOverAction) && GameController.TurnIndex > 0 && InnerLands.Where(l => l.NumberOfTownsAndCities > 0).Any(), GameOverResponse, TriggerTiming.After, TriggerPriority.Standard);
    }
    private IEnumerator GameOverResponse(GameAction gameAction)
    {
      // The loss is attributed to this scenario as the source.
      var goa = GameController.GameOver(this, EndingResult.LoseScenario);
      IEnumerator coroutine = GameController.DoAction(goa);
      GameController.ExhaustCoroutine(coroutine);
      yield return GameController.StartCoroutine(coroutine);
      yield break;
    }
    private IEnumerator SetupInnerLands()
    {
      // Off the default layout, with more than two boards, a player selects as many lands as there
      // are spirits from in-play non-ocean lands. Otherwise each board gets one fixed inner land.
      if (!GameController.IslandController.IsUsingDefaultLayout && GameController.IslandBoardControllers.Count() > 2)
      {
        IEnumerator coroutine = GameController.SelectLocationsAndDoAction(this, (l) => l.IsLand && GameController.IsLandInPlay(this, l.ToLand()) && !l.ToLand().IsOcean, (bc, l) => { return GameController.DoAction(GameController.DoScenarioUniqueAction(this, l)); }, SelectLocationReason.InnerLand, null, GameController.NumberOfSpirits, null, false, true, null, false, false, null, "lands", "");
        GameController.ExhaustCoroutine(coroutine);
        yield return GameController.StartCoroutine(coroutine);
      }
      else
      {
        foreach (IslandBoardController ibc in GameController.IslandBoardControllers.Values)
        {
          // Land 7 is the default unless the island controller reports corner lands for this
          // board; then the first corner land's number is used instead. For example, corner lands
          // numbered 3 and 5 make land 3 the inner land.
          int innerLandNum = 7;
          var cornerLands = GameController.IslandController.GetCornerLands(ibc);
          if (cornerLands != null && cornerLands.Any())
          {
            innerLandNum = cornerLands.First().LandNumber;
          }
          // First throws if the board has no land with that number.
          var innerLand = ibc.LandControllers.Where(l => l.LandNumber == innerLandNum).First();
          ScenarioUniqueAction scenarioUniqueAction = GameController.DoScenarioUniqueAction(this, innerLand);
          IEnumerator routine = GameController.DoAction(scenarioUniqueAction);
          GameController.ExhaustCoroutine(routine);
          yield return GameController.StartCoroutine(routine);
        }
      }

      yield break;
    }

    /// <summary>
    /// Receives the land given to DoScenarioUniqueAction and adds it to the scenario, which is how
    /// it enters InnerLands and the loss trigger.
    /// </summary>
    public override IEnumerator PerformScenarioUniqueAction(LocationController location)
    {
      // the DoScenarioUniqueAction DirectObject is a land controller, so it can call the land method
      Scenario.AddScenarioLand(location.ToLand().Land);
      yield return null;
    }
    public override IEnumerator MakeAfterSetupAdjustments()
    {
      IEnumerator coroutine = DoStartOfGameSetup();
      // The GameController either queues the setup coroutine for the start of the game or runs it
      // now.
      IEnumerator routine = GameController.AddOrExecuteStartOfGameCoroutine(coroutine);
      GameController.ExhaustCoroutine(routine);
      yield return GameController.StartCoroutine(routine);
      yield break;
    }
    private IEnumerator DoStartOfGameSetup()
    {
      // determine inner lands
      IEnumerator coroutine = SetupInnerLands();
      GameController.ExhaustCoroutine(coroutine);
      yield return GameController.StartCoroutine(coroutine);

      // remove all towns
      IEnumerable<IslandPieceController> towns = FindLandControllers(l => l.HasTowns).SelectMany(l => l.Towns);
      // Towns come from every land FindLandControllers matches, not only the inner lands.
      RemoveIslandPiecesAction removeIslandPiecesAction = GameController.RemoveIslandPieces(this, towns);
      coroutine = GameController.DoAction(removeIslandPiecesAction);
      GameController.ExhaustCoroutine(coroutine);
      yield return GameController.StartCoroutine(coroutine);

      // add 1 explorer to each inner land
      AddIslandPiecesAction addIslandPiecesAction = GameController.AddIslandPieces(this, IslandPieceType.Explorer, InnerLands, 1);
      coroutine = GameController.DoAction(addIslandPiecesAction);
      GameController.ExhaustCoroutine(coroutine);
      yield return GameController.StartCoroutine(coroutine);

      // keep track of inner lands selected
      List<LandController> selectedInnerLands = new List<LandController>();
      // One spirit is removed from this list on each pass, and the loop runs once per spirit.
      List<SpiritController> remainingSpirits = SpiritControllers.ToList();
      // each player places their first presence in the closest inner land to their spirit
      for (int i = 0; i < NumberOfSpirits; i++)
      {
        // if the sprits are all next to each other, each spirit gets their starting island's inner land
        if (GameController.IslandController.IsUsingDefaultLayout)
        {
          SpiritController spirit = remainingSpirits.First();
          remainingSpirits.Remove(spirit);

          // This relies on each starting board having its own inner land, as the per-board branch
          // of SetupInnerLands provides. First throws otherwise, and no shared selection list is
          // passed here.
          LandController innerLandController = InnerLands.Where(l => l.OwnerBoard == spirit.StartingIslandBoardController).First();
          coroutine = AddSpiritPresenceToInnerLand(spirit, innerLandController.ToEnumerable().ToList());
          GameController.ExhaustCoroutine(coroutine);
          yield return GameController.StartCoroutine(coroutine);
        }
        else
        {
          SpiritController spirit = null;
          // The spirit with the fewest candidate inner lands goes first, and a shorter distance
          // breaks ties. For example, if A has 2 candidates at distance 1 and B has 1 at distance
          // 2, B is placed first.
          int fewestNearestLands = System.Int32.MaxValue;
          int bestDistance = -1;
          List<LandController> nearestLands = null;
          // find the spirit with the closest lands to their starting island
          foreach (SpiritController remainingSpirit in remainingSpirits)
          {
            int distance;
            List<LandController> theLands = GetNearestInnerLandForSpirit(remainingSpirit, out distance, selectedInnerLands);
            if (theLands.Count() < fewestNearestLands)
            {
              spirit = remainingSpirit;
              nearestLands = theLands;
              bestDistance = distance;
              fewestNearestLands = theLands.Count();
            }
            else if (theLands.Count() == fewestNearestLands)
            {
              // tie breaker--whoever's inner land distance to their island is closer than the other
              if (distance < bestDistance)
              {
                spirit = remainingSpirit;
                nearestLands = theLands;
                bestDistance = distance;
              }
            }
          }
          if (spirit != null && nearestLands != null)
          {
            remainingSpirits.Remove(spirit);
            coroutine = AddSpiritPresenceToInnerLand(spirit, nearestLands, selectedInnerLands);
            GameController.ExhaustCoroutine(coroutine);
            yield return GameController.StartCoroutine(coroutine);
          }
          else
          {
            // This is reached only when no spirits remain, because the first spirit checked always
            // beats the starting count of Int32.MaxValue.
            Log.Error("Spirits should be placing presence in these inner lands.");
          }
        }
      }

      // each player gets 2 power cards (one major, one minor)
      foreach (SpiritController spirit in SpiritControllers)
      {
        // Each spirit takes the current top card of the major deck and then of the minor deck.
        coroutine = GameController.GainPowerCard(this, spirit, GameController.MajorPowerDeck.TopCard.ToPowerCard(), null, GameController.MajorPowerDeck, false);
        GameController.ExhaustCoroutine(coroutine);
        yield return GameController.StartCoroutine(coroutine);
        coroutine = GameController.GainPowerCard(this, spirit, GameController.MinorPowerDeck.TopCard.ToPowerCard(), null, GameController.MinorPowerDeck, true);
        GameController.ExhaustCoroutine(coroutine);
        yield return GameController.StartCoroutine(coroutine);
      }
      yield break;
    }
    /// <summary>
    /// Inner lands already in excludeLands are skipped. If any inner land lies on the spirit's
    /// starting board, all of them are returned with distance 0. Otherwise every inner land tied
    /// for the smallest FindNearestLands distance to that board is kept. For example, X at 2 and Y
    /// and Z at 1 give [Y, Z] with distance 1. If none reach the board, the list is empty and the
    /// distance stays Int32.MaxValue.
    /// </summary>
    private List<LandController> GetNearestInnerLandForSpirit(SpiritController spirit, out int shortestDistance, List<LandController> excludeLands = null)
    {
      IEnumerable<LandController> theLands = InnerLands.Where(l => excludeLands == null || !excludeLands.Contains(l));
      List<LandController> matchingLands = theLands.Where(l => l.Owner == spirit.StartingIslandBoardController).ToList();
      if (matchingLands.Any())
      {
        shortestDistance = 0;
        return matchingLands;
      }
      else
      {
        shortestDistance = System.Int32.MaxValue;
      }

      // theLands is re-evaluated here, so the exclusion filter applies again.
      foreach (LandController innerLand in theLands)
      {
        int distance;
        var nearestLands = GameController.FindNearestLands(this, innerLand, (l) => l.OwnerBoard == spirit.StartingIslandBoardController, out distance);
        if (nearestLands != null && nearestLands.Any())
        {
          if (distance < shortestDistance)
          {
            shortestDistance = distance;
            // A strictly shorter distance discards the earlier ties before the new land is added.
            matchingLands.Clear();
            matchingLands.Add(innerLand);
          }
          else if (distance == shortestDistance)
          {
            matchingLands.Add(innerLand);
          }
        }
      }
      return matchingLands;
    }
    /// <summary>
    /// Offers one exclusive move-presence choice limited to the given inner lands the spirit can
    /// move presence to.
    /// </summary>
    private IEnumerator AddSpiritPresenceToInnerLand(SpiritController spirit, List<LandController> innerLands, List<LandController> selectedInnerLands = null)
    {
      var viableInnerLands = innerLands.Where(l => spirit.CanMovePresenceToLand(this, l));

      MovePresenceActivation activation;
      if (viableInnerLands.Any())
      {
        // The predicate reads the lazy viableInnerLands query on every check.
        activation = GameController.CreateMovePresenceActivation(this, spirit, null, (l) => viableInnerLands.Contains(l), false, false);
      }
      else
      {
        // If no given inner land accepts the presence, the choice widens to the lands on the
        // spirit's starting board nearest each given inner land that do accept it.
        var viableDestinationLands = new List<LandController>();
        foreach (var theLand in innerLands)
        {
          int theDistance;
          var nearestLands = GameController.FindNearestLands(this, theLand, (l) => l.OwnerBoard == spirit.StartingIslandBoardController && spirit.CanMovePresenceToLand(this, l), out theDistance);
          viableDestinationLands.AddRange(nearestLands);
        }
        activation = GameController.CreateMovePresenceActivation(this, spirit, null, (l) => viableDestinationLands.Contains(l), false, false);
      }
      IEnumerator coroutine = GameController.ActivateExclusive(this, ((Activation)activation).ToEnumerable(), null, false);
      GameController.ExhaustCoroutine(coroutine);
      yield return GameController.StartCoroutine(coroutine);

      // The chosen destination is recorded even when it came from the fallback. Later calls to
      // GetNearestInnerLandForSpirit then exclude it.
      if (activation != null && activation.SelectedDestination != null && activation.SelectedDestination.IsLand && selectedInnerLands != null)
      {
        selectedInnerLands.Add(activation.SelectedDestination.ToLand());
      }
      yield break;
    }
  }
}
