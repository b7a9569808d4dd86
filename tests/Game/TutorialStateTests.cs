using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.Tests.View;
using Xunit;

namespace Handelabra.SpiritIsland.Tests
{
    /// <summary>
    /// The tutorial script names its moments by the engine's StateType, and the
    /// tutorial manager runs them when the engine changes into that state.
    /// </summary>
    [Collection("View")]
    public class TutorialStateTests
    {
        public TutorialStateTests(PersistentDataFolder folder)
        {
            folder.Clear();
        }

        /// <summary>
        /// Every state the script has moments for in the first turn is a state the engine enters
        /// in the first turn of the tutorial game.
        /// </summary>
        [Fact]
        public void ScriptStatesOfFirstTurnAreEnteredByTheEngine()
        {
            Table t = new Table(ViewGames.NewGame(c => c.ConfigureForTutorial()));
            HashSet<StateType> entered = new HashSet<StateType>();
            t.GC.AddTrigger<ChangeStateAction>(null, a => t.GC.TurnIndex == 0, a => Coroutines.Do(() => entered.Add(a.ToStateController.StateType)), TriggerTiming.After);

            t.Run(t.GC.StartGame(false));
            t.PlayUntil(() => t.GC.TurnIndex > 0);

            string script = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "TutorialData.json"));
            IEnumerable<StateType> scripted = JsonDocument.Parse(script).RootElement.GetProperty("turns")[0].EnumerateObject().Select(p => Enum.Parse<StateType>(p.Name));
            Assert.Empty(scripted.Except(entered));
        }
    }
}
