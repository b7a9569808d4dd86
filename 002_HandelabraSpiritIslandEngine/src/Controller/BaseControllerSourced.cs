/*
 * Extends BaseController with the source controllers that led to this one. It finds controllers of
 * a given type by walking those sources and, recursively, the sources of any sourced entries. Each
 * Source property runs FindFirstTypeInSourceChain. When the request is for a power, card or
 * spirit, that method first checks whether this controller or a source is a power in use. If so,
 * the answer is that power or its owning card or spirit.
 */
using System.Collections.Generic;
using System.Linq;

using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public abstract class BaseControllerSourced : BaseController
    {
        public IEnumerable<BaseController> SourceControllers { get; protected set; }
        /// <summary>
        /// The first listed source, or null when there are none or the list is null.
        /// </summary>
        public BaseController SourceController => SourceControllers?.FirstOrDefault();
        public GameAction SourceGameAction => FindFirstTypeInSourceChain<GameAction>();
        public StatusEffectController SourceStatusEffectController => FindFirstTypeInSourceChain<StatusEffectController>();
        public PowerController SourcePowerController => FindFirstTypeInSourceChain<PowerController>();
        public CardController SourceCardController => FindFirstTypeInSourceChain<CardController>();
        public GrowthOptionController SourceGrowthOptionController => FindFirstTypeInSourceChain<GrowthOptionController>();
        public StateController SourceStateController => FindFirstTypeInSourceChain<StateController>();
        public PresenceTrackNodeController SourcePresenceTrackNodeController => FindFirstTypeInSourceChain<PresenceTrackNodeController>();
        /// <summary>
        /// Reads the model of the first source only, not of the first source that has a model.
        /// </summary>
        public BaseModel SourceModel => SourceController?.BaseModel;
        public virtual SpiritController SourceSpiritController => FindFirstTypeInSourceChain<SpiritController>();
        public UsePowerAction SourceUsePowerAction => FindFirstTypeInSourceChain<UsePowerAction>();
        public ScenarioController SourceScenarioController => FindFirstTypeInSourceChain<ScenarioController>();
        public GainPowerCardAction SourceGainPowerCardAction => FindFirstTypeInSourceChain<GainPowerCardAction>();
        public ResolveFearCardAction SourceResolveFearCardAction => FindFirstTypeInSourceChain<ResolveFearCardAction>();
        public Activation SourceActivation => FindFirstTypeInSourceChain<Activation>();
        public DealDamageAction SourceDealDamageAction => FindFirstTypeInSourceChain<DealDamageAction>();
        public AddBlightAction SourceAddBlightAction => FindFirstTypeInSourceChain<AddBlightAction>();
        public RavageAction SourceRavageAction => FindFirstTypeInSourceChain<RavageAction>();

        /// <summary>
        /// Example: if the first source is a PowerController or a SpiritController, its Title is
        /// used. Otherwise the title of any CardController found in the chain is used, and failing
        /// that the first source's ToString. With no sources the text is GameController.
        /// </summary>
        protected string SourceString
        {
            get
            {
                if(SourceController != null)
                    return SourceController is PowerController || SourceController is SpiritController ?
                        SourceController.Title :
                        SourceCardController != null ?
                            SourceCardController.Title :
                            SourceController.ToString();
                return "GameController";
            }
        }

        /// <summary>
        /// Holds every controller in the chain with duplicates removed, since every source is a
        /// BaseController.
        /// </summary>
        public List<BaseController> SourceChain => FindTypeInSourceChain<BaseController>();

        public BaseControllerSourced(GameController gameController, BaseController source) : this (gameController, source.ToEnumerable())
        {
        }

        public BaseControllerSourced(GameController gameController, IEnumerable<BaseController> sources) : base(gameController)
        {
            SourceControllers = sources;
        }

        /// <summary>
        /// Walks depth first: each source is added if it is a T, and then its own chain is appended
        /// before the next source. Distinct keeps the first occurrence of each controller in that
        /// order.
        /// </summary>
        public List<T> FindTypeInSourceChain<T>() where T : BaseController
        {
            List<T> mySource = new List<T>();
            
            if (SourceControllers != null && SourceControllers.Any())
            {
                foreach(var source in SourceControllers)
                {
                    if (source is T)
                        mySource.Add(source as T);
                    if (source is BaseControllerSourced)
                        mySource.AddRange((source as BaseControllerSourced).FindTypeInSourceChain<T>());
                }
            }

            return mySource.Distinct().ToList();
        }

        public T FindFirstTypeInSourceChain<T>() where T : BaseController
        {
            // A power in use on this controller itself wins over anything found among the sources.
            T sourceFromPowerInUse = GetSourceFromPowerInUse<T>(this);
            if (sourceFromPowerInUse != null)
                return sourceFromPowerInUse;

            if (SourceControllers != null && SourceControllers.Any())
            {
                foreach (var source in SourceControllers)
                {
                    // For power, card and spirit requests, each source is first tried as a power
                    // in use, before the plain type check and before recursing into it.
                    if (typeof(T) == typeof(PowerController) || typeof(T) == typeof(CardController) || typeof(T) == typeof(SpiritController))
                    {
                        sourceFromPowerInUse = GetSourceFromPowerInUse<T>(source);
                        if (sourceFromPowerInUse != null)
                            return sourceFromPowerInUse;
                    }

                    if (source is T)
                        return source as T;

                    if (source is BaseControllerSourced)
                    {
                        // This searches the whole ancestry of one source before the next source is
                        // tried, so an earlier source's deep ancestor beats a later direct match.
                        var found = (source as BaseControllerSourced).FindFirstTypeInSourceChain<T>();
                        if (found != null)
                            return found;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Only power, card and spirit requests are handled here, and any other type returns null.
        /// The power comes from a PowerController source itself or from the PowerToUse of a
        /// UsePowerAction or UsePowerActivation.
        /// </summary>
        private T GetSourceFromPowerInUse<T>(BaseController source) where T : BaseController
        {
            if(typeof(T) == typeof(PowerController) || typeof(T) == typeof(CardController) || typeof(T) == typeof(SpiritController))
            {
                PowerController powerController = null;
                if (source is PowerController)
                    powerController = source as PowerController;
                else if (source is UsePowerAction)
                    powerController = (source as UsePowerAction).PowerToUse;
                else if (source is UsePowerActivation)
                    powerController = (source as UsePowerActivation).PowerToUse;
                if (powerController != null)
                {
                    if (typeof(T) == typeof(PowerController)) return powerController as T;
                    // If the owner card or spirit is null, the result is null and the caller goes
                    // on to the plain type check.
                    if (typeof(T) == typeof(CardController)) return powerController.OwnerPowerCardController as T;
                    return powerController.OwnerSpiritController as T;
                }
            }

            return null;
        }
    }
}
