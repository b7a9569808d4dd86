/*
 * Resolves the controller class for a power by name, picking the namespace from the power's type
 * and owner. When no custom class exists, it falls back to the base PowerController. Triggers are
 * added inside the same try, so a failure there is logged with the power's Identifier. In that
 * case the method returns whatever controller had been assigned, or null.
 */
using System;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

// A factory class which instantiates the correct PowerController given a specific Power
namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class PowerControllerFactory
    {
        #region FACTORY_METHODS

        public static PowerController CreatePowerController(GameController gameController, BaseController ownerController, Power power)
        {
            PowerController powerController = null;

            if (power != null)
            {
                string parentFolder = "PowerCards";
                // Other power types keep the PowerCards folder. Example: an Innate power Xyz with
                // no UniquePowerCardInitialOwner property, owned by a spirit whose Identifier is
                // Abc, resolves Handelabra.SpiritIsland.Engine.Controller.Abc.XyzPowerController.
                // In that case OwnerSpirit must be set, because it is read outside the try.
                if (power.PowerType == PowerType.Unique || power.PowerType == PowerType.Innate)
                {
                    // Unique and Innate powers live with their creator spirit.
                    string uniqueCardInitialOwner = power.GetPropertyString("UniquePowerCardInitialOwner");
                    // When present, the property's value is used in place of
                    // OwnerSpirit.Identifier.
                    if (uniqueCardInitialOwner != null)
                    {
                        parentFolder = uniqueCardInitialOwner;
                    }
                    else
                    {
                        parentFolder = power.OwnerSpirit.Identifier;
                    }
                }

                string controllerName = $"Handelabra.SpiritIsland.Engine.Controller.{parentFolder}.{power.Identifier}PowerController";

                try
                {
                    // get the controller directly from its identifier.
                    Type type = Type.GetType(controllerName);
                    if (type != null)
                    {
                        // The custom class needs a constructor taking (GameController,
                        // BaseController, Power) in that order.
                        object controller = Activator.CreateInstance(type, gameController, ownerController, power);
                        if (controller != null && controller is PowerController)
                        {
                            powerController = (PowerController)controller;
                        }
                    }
                    else
                    {
                        powerController = new PowerController(gameController, ownerController, power);
                    }

                    powerController.AddTriggers();
                }
                catch (Exception e)
                {
                    Log.Error("Could not load PowerController for " + power.Identifier + ". Message: " + e.Message);
                }
            }
            else
            {
                Log.Error("Could not create a PowerController because the Power object was null!");
            }

            return powerController;
        }
        #endregion
    }
}
