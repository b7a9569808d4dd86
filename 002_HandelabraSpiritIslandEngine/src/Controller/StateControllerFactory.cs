/*
 * Maps state models to controllers by reflection, naming the class after the state's StateType and
 * placing it in an optional sub-namespace given by the state. A missing class logs a warning, and
 * a null state or a thrown exception logs an error; in each case null is returned. No triggers are
 * added here.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

// A factory class which instantiates the correct StateController given a speciic State.
namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class StateControllerFactory
    {
        #region FACTORY_METHODS

        /// <summary>
        /// Keeps one entry per input state, in order, with nulls for states that could not be
        /// mapped.
        /// </summary>
        public static IEnumerable<StateController> CreateStateControllers(GameController gameController, IEnumerable<State> states)
        {
            List<StateController> stateControllers = new List<StateController>();

            foreach (State state in states)
            {
                stateControllers.Add(CreateStateController(gameController, state));
            }

            return stateControllers;
        }

        public static StateController CreateStateController(GameController gameController, State state)
        {
            StateController stateController = null;

            if(state != null)
            {
                string parentNamespace = "Handelabra.SpiritIsland.Engine.Controller";
                // Example: StateType T with Namespace null resolves
                // Handelabra.SpiritIsland.Engine.Controller.TStateController. With Namespace N, it
                // resolves Handelabra.SpiritIsland.Engine.Controller.N.TStateController.
                if (state.Namespace != null)
                    parentNamespace += $".{state.Namespace}";

                string controllerName = $"{parentNamespace}.{state.StateType}StateController";

                try
                {
                    // get the controller directly from its identifier.
                    Type type = Type.GetType(controllerName);
                    if (type != null)
                    {
                        // The class needs a constructor taking (GameController, State). Otherwise
                        // Activator throws, and the catch logs the state with the message.
                        object controller = Activator.CreateInstance(type, gameController, state);
                        if (controller != null && controller is StateController)
                        {
                            stateController = (StateController)controller;
                        }
                    }
                    else
                    {
                        Log.Warning("StateControllerFactory.CreateInstance(): No class exists for " + controllerName + ".");
                    }
                }
                catch (Exception e)
                {
                    Log.Error($"Could not load StateController for {state}. Message: {e.Message}");
                }
            }
            else
            {
                Log.Error("Could not create a StateController because the State object was null!");
            }

            return stateController;
        }



        #endregion
    }
}
