using System.Collections.Generic;
using System.Linq;
using Handelabra.SpiritIsland.Engine;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Model;
using Xunit;

namespace Handelabra.SpiritIsland.Tests
{
    [Collection("Log")]
    public class ControllerRulesTests
    {
        private static GameController NewGameController()
        {
            return Coroutines.Hook(new GameController(Table.OneBoardGame()));
        }

        /// <summary>
        /// A trigger runs its response for an action of its type that meets its criteria, and not
        /// for one that does not.
        /// </summary>
        [Fact]
        public void TriggerFiresOnMatchingAction()
        {
            GameController gc = NewGameController();
            SpiritController spirit = gc.SpiritControllers.First();
            List<int> fired = new List<int>();
            gc.AddTrigger<GainEnergyAction>(spirit, a => a.AmountOfEnergy == 2, a => Coroutines.Do(() => fired.Add(a.AmountOfEnergy)), TriggerTiming.After);

            Coroutines.Run(gc.DoAction(gc.GainEnergy(spirit, spirit, 1)));
            Coroutines.Run(gc.DoAction(gc.GainEnergy(spirit, spirit, 2)));

            Assert.Equal(new[] { 2 }, fired);
        }

        /// <summary>
        /// A status effect made through the game controller is in the game with its triggers until
        /// time passes, which expires it and removes its triggers.
        /// </summary>
        [Fact]
        public void StatusEffectExpiresWhenTimePasses()
        {
            GameController gc = NewGameController();
            SpiritController spirit = gc.SpiritControllers.First();
            LandController land = gc.FindLandController(spirit, l => l.IsLand);

            Coroutines.Run(gc.CreateSkipInvaderActionsStatusEffect(spirit, land));
            StatusEffectController effect = Assert.Single(gc.StatusEffectControllers);
            Assert.Single(gc.Game.StatusEffects);
            ITrigger trigger = Assert.Single(effect.Triggers);
            Assert.Contains(trigger, gc.Triggers);

            Coroutines.Run(gc.DoAction(gc.TimePasses(spirit)));

            Assert.Empty(gc.StatusEffectControllers);
            Assert.Empty(gc.Game.StatusEffects);
            Assert.DoesNotContain(trigger, gc.Triggers);
        }
    }
}
