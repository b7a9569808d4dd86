/*
 * Builds controllers for adversaries, adversary levels and scenarios. Adversaries and scenarios
 * are looked up by a class name made from the model's Identifier in their own sub-namespace. When
 * no such class exists, they fall back to the base controller class; adversary levels always get
 * the base class. Triggers are added to a reflection-built controller before it is returned. A
 * lookup that throws or yields the wrong type returns null after logging.
 */
using System;
using Handelabra.SpiritIsland.Engine.Model;
using Handelabra.SpiritIsland.Engine.Controller;
using Handelabra.SpiritIsland.Engine.Controller.Adversaries;
using Handelabra.SpiritIsland.Engine.Controller.Scenarios;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public static class GameModifierControllerFactory
    {
        /// <summary>
        /// Identifier Abc resolves
        /// Handelabra.SpiritIsland.Engine.Controller.Adversaries.AbcAdversaryController, built with
        /// (GameController, Adversary). adversary must not be null, since Identifier is read before
        /// the try.
        /// </summary>
        public static AdversaryController CreateAdversaryController(GameController gameController, Adversary adversary)
        {
            AdversaryController effectController = null;

            if (adversary.Identifier != null)
            {
                string controllerName = "Handelabra.SpiritIsland.Engine.Controller.Adversaries." + adversary.Identifier + "AdversaryController";
                try
                {
                    // get the controller directly from its identifier.
                    Type type = Type.GetType(controllerName);
                    // A missing class is not treated as an error: a plain AdversaryController is
                    // returned at once.
                    if (type != null)
                    {
                        object controller = Activator.CreateInstance(type, gameController, adversary);
                        if (controller != null && controller is AdversaryController)
                        {
                            effectController = (AdversaryController)controller;
                        }
                    }
                    else
                    {
                        // If we can't find a custom Adversary Controller, we can just use the base AdversaryController
                        return new AdversaryController(gameController, adversary);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e.Message);
                }
            }
            else
            {
                Log.Error("CreateAdversaryController was passed a Adversary without an Identifier!");
            }

            // Reached with a custom controller when one was built. Otherwise it is reached with
            // null after a non-matching type, a caught exception or a missing Identifier.
            if (effectController != null)
            {
                effectController.AddTriggers();
            }

            return effectController;
        }

        /// <summary>
        /// No reflection lookup is done, so every level uses the base AdversaryLevelController.
        /// </summary>
        public static AdversaryLevelController CreateAdversaryLevelController(GameController gameController, AdversaryLevel level)
        {
            return new AdversaryLevelController(gameController, level);
        }

        /// <summary>
        /// Mirrors the adversary lookup in the Scenarios sub-namespace: Identifier Abc resolves
        /// Handelabra.SpiritIsland.Engine.Controller.Scenarios.AbcScenarioController, constructed
        /// with (GameController, Scenario). A missing class logs a warning and returns the base
        /// ScenarioController.
        /// </summary>
        public static ScenarioController CreateScenarioController(GameController gameController, Scenario scenario)
        {
            ScenarioController effectController = null;

            if (scenario.Identifier != null)
            {
                string controllerName = "Handelabra.SpiritIsland.Engine.Controller.Scenarios." + scenario.Identifier + "ScenarioController";
                try
                {
                    // get the controller directly from its identifier.
                    Type type = Type.GetType(controllerName);
                    if (type != null)
                    {
                        object controller = Activator.CreateInstance(type, gameController, scenario);
                        if (controller != null && controller is ScenarioController)
                        {
                            effectController = (ScenarioController)controller;
                        }
                    }
                    else
                    {
                        // If we can't find a custom Scenario Controller, we can just use the base ScenarioController
                        Log.Warning("Scenario with identifier " + scenario.Identifier + " has no dedicated ScenarioController to load.");
                        return new ScenarioController(gameController, scenario);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e.Message);
                }
            }
            else
            {
                Log.Error("CreateScenarioController was passed a Scenario without an Identifier!");
            }

            if (effectController != null)
            {
                effectController.AddTriggers();
            }

            return effectController;
        }
    }
}
