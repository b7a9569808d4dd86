/*
 * Builds spirit controllers by reflection, looking for a class named after the spirit's Identifier
 * inside a namespace of the same name. It registers triggers on each controller it creates. A
 * missing class, a non-matching type or a caught exception leaves the result null, after a warning
 * or error in the log.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Handelabra.SpiritIsland.Engine.Model;

// A factory class which instantiates the correct SpiritController given a specific Spirit.
namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class SpiritControllerFactory
    {
        #region FACTORY_METHODS

        /// <summary>
        /// Returns one entry per input spirit, in input order, including null for any spirit whose
        /// controller could not be built.
        /// </summary>
        public static IEnumerable<SpiritController> CreateSpiritControllers(GameController gameController, IEnumerable<Spirit> spirits)
        {
            List<SpiritController> spiritControllers = new List<SpiritController>();
            
            foreach (Spirit spirit in spirits)
            {
                spiritControllers.Add(CreateSpiritController(gameController, spirit));
            }

            return spiritControllers;
        }

        public static SpiritController CreateSpiritController(GameController gameController, Spirit spirit)
        {
            SpiritController spiritController = null;

            // spirit must not be null, since Identifier is read outside the try.
            if (spirit.Identifier != null)
            {
                // The Identifier is used twice, as sub-namespace and as class prefix: Identifier
                // Abc resolves Handelabra.SpiritIsland.Engine.Controller.Abc.AbcSpiritController,
                // constructed with (GameController, Spirit).
                string controllerName = "Handelabra.SpiritIsland.Engine.Controller." + spirit.Identifier + "." + spirit.Identifier + "SpiritController";

                try
                {
                    // get the controller directly from its identifier.
                    Type type = Type.GetType(controllerName);
                    if (type != null)
                    {
                        object controller = Activator.CreateInstance(type, gameController, spirit);
                        if (controller != null && controller is SpiritController)
                        {
                            spiritController = (SpiritController)controller;
                        }
                    }
                    else
                    {
                        Log.Warning("CreateSpiritController could not create class " + controllerName + ".");
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e.Message);
                }
            }
            else
            {
                Log.Error("CreateSpiritController was passed a Spirit without an Identifier!");
            }

            // Triggers are added only to a controller that was actually built.
            if( spiritController != null)
            {
                spiritController.AddTriggers();
            }

            return spiritController;
        }


        #endregion
    }


}
