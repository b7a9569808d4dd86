/*
 * Represents a pending decision in which a view picks elements for a spirit to gain. The view
 * hands its picks to GiveInfo, which stores them in ElementsChosen. DoActivation then deactivates
 * the activation and, if a status effect created it, expires that status effect. Only a persistent
 * activation with a non-null choice then passes the elements to GameController.GainElements. When
 * no allowed set is given, the full list of element types is offered.
 */
using Handelabra.SpiritIsland.Engine.Model;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class ChooseElementsActivation : Activation
    {
        /// <summary>
        /// Stays null until GiveInfo runs, and null means DoActivation gains nothing.
        /// </summary>
        public IEnumerable<ElementType> ElementsChosen;
        public IEnumerable<ElementType> AllowedElements;
        public SpiritController SpiritToGain { get; private set; }
        public int? NumberOfElementsToChoose { get; private set; }
        public bool AllowRepeatElements { get; private set; }
        /// <summary>
        /// Returns true, so this activation declares that it expects its info through GiveInfo.
        /// </summary>
        public override bool DoesRequireViewToCallGiveInfo
        {
            get
            {
                return true;
            }
        }
        public override string ActivationString
        {
            get
            {
                // A null count formats as empty text, so the key then has two dashes in a row
                // between the spirit and the allowed list.
                return string.Format("ChooseElements-{0}-{1}-{2}", SpiritToGain.Identifier, NumberOfElementsToChoose, AllowedElements.ToCommaList());
            }
        }
        public ChooseElementsActivation(GameController gameController, BaseController source,
                                IEnumerable<SpiritController> decisionMakers, SpiritController spiritToGain, int? numberOfElementsToChoose = null,
                                bool isOptional = false, bool allowRepeatElements = false, IEnumerable<ElementType> allowedElements = null,
                                bool isPersistent = false)
            : base(gameController, source, decisionMakers, isPersistent, !isPersistent, isOptional, false, false)
        {
            SpiritToGain = spiritToGain;
            NumberOfElementsToChoose = numberOfElementsToChoose;
            AllowRepeatElements = allowRepeatElements;
            ElementsChosen = null;

            // A null allowedElements means no restriction, so the constant list of all element
            // types is used instead.
            if (allowedElements != null)
            {
                AllowedElements = allowedElements;
            }
            else
            {
                AllowedElements = Constants.AllElementTypes;
            }
        }

        public void GiveInfo(IEnumerable<ElementType> elements)
        {
            // The flag is set before the picks are stored, and the picks are not checked against
            // AllowedElements, AllowRepeatElements or the count here.
            HasViewGivenInfo = true;
            ElementsChosen = elements;
        }

        public override IEnumerator DoActivation()
        {
            // Deactivation happens first, before any follow-up action is run.
            DeactivateSelf();

            // Each follow-up action is built, wrapped by DoAction, passed to ExhaustCoroutine and
            // then yielded through StartCoroutine, so the expiry finishes before any gain starts.
            if (SourceController is StatusEffectController)
            {
                StatusEffectController sourceStatus = SourceController as StatusEffectController;
                ExpireStatusEffectAction expireAction = GameController.ExpireStatusEffect(this, sourceStatus);
                IEnumerator expireRoutine = GameController.DoAction(expireAction);
                GameController.ExhaustCoroutine(expireRoutine);
                yield return GameController.StartCoroutine(expireRoutine);
            }

            // A non-persistent activation never gains elements here, even with a choice, and a
            // persistent one with no choice skips the gain.
            if (IsPersistent && ElementsChosen != null)
            {
                GainElementsAction gainAction = GameController.GainElements(this, SpiritToGain, ElementsChosen);
                IEnumerator gainRoutine = GameController.DoAction(gainAction);
                GameController.ExhaustCoroutine(gainRoutine);
                yield return GameController.StartCoroutine(gainRoutine);
            }
        }

        public override string ToFriendlyString()
        {
            // A null count prints as a blank, as in "Select  element(s)".
            string output = $"Select {NumberOfElementsToChoose} element(s) for {SpiritToGain.Title} to gain. [Choices: {AllowedElements.ToCommaList()}]";
            if (ElementsChosen != null && ElementsChosen.Any())
            {
                string selectionString = ElementsChosen.ToCommaList();
                output += $" [Selected: {selectionString}]";
            }
            return output; 
        }
    }
}
