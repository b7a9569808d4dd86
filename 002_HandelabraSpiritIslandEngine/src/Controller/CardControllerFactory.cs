/*
 * Turns a card model into its controller. The controller is chosen by the card's runtime type, and
 * for blight and fear cards by a class name built from the card's Identifier and resolved through
 * reflection. The dispatch method calls into the two reflection helpers, and triggers are
 * registered only on the controller that dispatch returns. A card of no listed type yields null
 * without a log entry. A failed lookup yields null after a logged warning or error.
 */
using System;
using System.Linq;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    // A factory class which instantiates the correct CardController given a specific Card.
    public class CardControllerFactory
    {
        #region FACTORY_METHODS

        /// <summary>
        /// Tests run in order and stop at the first match, so a card whose runtime type derives
        /// from more than one listed type gets the controller for the earliest one. A null card
        /// matches none of the is-checks and returns null.
        /// </summary>
        public static CardController CreateCardController(GameController gameController, Card card)
        {
            CardController cardController = null;

            if (card is BlightCard)
                cardController = CreateBlightCardController(gameController, card as BlightCard);
            else if (card is FearCard)
                cardController = CreateFearCardController(gameController, card as FearCard);
            else if (card is InvaderCard)
                cardController = new InvaderCardController(gameController, card as InvaderCard);
            else if (card is PowerCard)
                cardController = new PowerCardController(gameController, card as PowerCard);
            else if (card is TerrorLevelCard)
                cardController = new TerrorLevelCardController(gameController, card as TerrorLevelCard);

            // AddTriggers is called here, once, after the concrete controller exists. The two
            // helper methods below do not call it, so a caller that uses them directly gets a
            // controller without triggers.
            if (cardController != null)
            {
                cardController.AddTriggers();
            }

            return cardController;
        }


        /// <summary>
        /// Builds the fully qualified name from Identifier: Identifier Abc resolves
        /// Handelabra.SpiritIsland.Engine.Controller.AbcBlightCardController, which must have a
        /// constructor taking (GameController, BlightCard). Returns null when no class of that name
        /// is found, when the created object is not a BlightCardController, or on any caught
        /// exception. blightCard must not be null, since Identifier is read outside the try.
        /// </summary>
        public static BlightCardController CreateBlightCardController(GameController gameController, BlightCard blightCard)
        {
            BlightCardController blightCardController = null;

            if (blightCard.Identifier != null)
            {
                string controllerName = "Handelabra.SpiritIsland.Engine.Controller." + blightCard.Identifier + "BlightCardController";

                try
                {
                    // get the controller directly from its identifier.
                    Type type = Type.GetType(controllerName);
                    // Type.GetType with a name that is not assembly-qualified searches only the
                    // calling assembly and the core library, so the controller class must live in
                    // this assembly.
                    if (type != null)
                    {
                        object controller = Activator.CreateInstance(type, gameController, blightCard);
                        if (controller != null && controller is BlightCardController)
                        {
                            blightCardController = (BlightCardController)controller;
                        }
                    }
                    else
                    {
                        Log.Warning("CreateBlightCardController could not create class " + controllerName + ".");
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e.Message);
                }
            }
            else
            {
                Log.Error("CreateBlightCardController was passed a BlightCard without an Identifier!");
            }

            return blightCardController;
        }

        /// <summary>
        /// Same lookup as the blight helper, but in the FearCards sub-namespace: Identifier Abc
        /// resolves Handelabra.SpiritIsland.Engine.Controller.FearCards.AbcFearCardController,
        /// constructed with (GameController, FearCard). Null is returned for a missing class, a
        /// result that is not a FearCardController, or a caught exception.
        /// </summary>
        public static FearCardController CreateFearCardController(GameController gameController, FearCard fearCard)
        {
            FearCardController fearCardController = null;

            if (fearCard.Identifier != null)
            {
                string controllerName = "Handelabra.SpiritIsland.Engine.Controller.FearCards." + fearCard.Identifier + "FearCardController";

                try
                {
                    // get the controller directly from its identifier.
                    Type type = Type.GetType(controllerName);
                    if (type != null)
                    {
                        object controller = Activator.CreateInstance(type, gameController, fearCard);
                        if (controller != null && controller is FearCardController)
                        {
                            fearCardController = (FearCardController)controller;
                        }
                    }
                    else
                    {
                        Log.Warning("CreateFearCardController could not create class " + controllerName + ".");
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e.Message);
                }
            }
            else
            {
                Log.Error("CreateFearCardController was passed a FearCard without an Identifier!");
            }

            return fearCardController;
        }



        #endregion
    }


}
