/*
 * Lets a spirit use one power on a chosen target, where other controllers may grant extra targets,
 * each with an optional energy cost. Either constructor fixes the power, seeds the use count for
 * this turn and computes PowerTargetChoices. Other controllers grant or withdraw extra targets
 * through AddPowerTargets and RemovePowerTargets, and UpdateChoices recomputes the choices. A
 * target arrives through GiveInfo from the view, or is replayed from a journal entry. DoActivation
 * journals the use, picks a repeat source if the power was already used this turn, pays or refunds
 * energy, runs the use-power action, then asks modifiers to refresh every UsePowerActivation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
	public class UsePowerActivation : Activation
	{
		/// <summary>
		/// Each tuple holds an extra target, its optional energy cost and the controller that
		/// granted it; RemovePowerTargets matches on that controller.
		/// </summary>
		public List<Tuple<PowerTargetController, int?, BaseController>> ExtraPowerTargets;

		public UsePowerActivation(GameController gameController, BaseController source, PowerController powerToUse, bool payCostToRepeat = false)
			: base(gameController, source, new SpiritController[] { powerToUse.OwnerSpiritController })
		{
			PowerToUse = powerToUse;
			PayCostToRepeat = payCostToRepeat;
			ExtraPowerTargets = new List<Tuple<PowerTargetController, int?, BaseController>>();
			this.ExtraTargetsOnly = false;

			SourceControllers = SourceControllers.Union(powerToUse.ToEnumerable<BaseController>());

			// Seeded with the uses already made this turn, so ActivationString differs between a
			// first use and a repeat.
			NumberOfTimesPowerUsedByThisActivation = GameController.GetNumberOfPowerUsesThisTurn(PowerToUse, SpiritUsingPower);

			UpdateChoices();
		}

		/// <summary>
		/// Only this constructor sets PowerCardWithPower, and that is what lets ShouldBeEnabledNow
		/// and DoActivation charge the card's energy cost for a paid repeat.
		/// </summary>
		public UsePowerActivation(GameController gameController, BaseController source, PowerCardController powerCardToUse, bool payCostToRepeat = false)
			: base(gameController, source, new SpiritController[] { powerCardToUse.OwnerSpiritController })
		{
			PowerCardWithPower = powerCardToUse;
			PowerToUse = PowerCardWithPower.PowerController;
			PayCostToRepeat = payCostToRepeat;
			ExtraPowerTargets = new List<Tuple<PowerTargetController, int?, BaseController>>();
			this.ExtraTargetsOnly = false;

			SourceControllers = SourceControllers.Union(powerCardToUse.ToEnumerable<BaseController>());

			NumberOfTimesPowerUsedByThisActivation = GameController.GetNumberOfPowerUsesThisTurn(PowerToUse, SpiritUsingPower);

			UpdateChoices();
		}

		public SpiritController SpiritUsingPower { get { return this.PowerToUse.OwnerSpiritController; } }

		public PowerController PowerToUse { get; private set; }

		public PowerCardController PowerCardWithPower { get; private set; }

		public bool PayCostToRepeat { get; set; }

		public IEnumerable<PowerTargetController> PowerTargetChoices { get; private set; }

		/// <summary>
		/// These are the targets the power allows without any extra targets; a target here never
		/// carries an extra-target cost.
		/// </summary>
		public IEnumerable<PowerTargetController> PowerTargetsWithinRange
		{
			get
			{
				if (PowerToUse == null)
					return null;

				return this.PowerToUse.GetPowerTargetChoices();
			}
		}

		public bool ExtraTargetsOnly { get; private set; }

		public PowerTargetController SelectedPowerTarget { get; private set; }

		public Dictionary<ElementType, int> ElementsInUse { get; private set; }

		public RepeatPowerStatusEffectController RepeatedByStatusEffect { get; private set; }

		public override string ActivationString { get { return string.Format("UsePower-{0}-{1}-", PowerToUse.Identifier, NumberOfTimesPowerUsedByThisActivation); } }

		public override bool DoesRequireViewToCallGiveInfo { get { return true; } }

		public override bool ShouldConfigureWithUseActivationJournalEntry { get { return true; } }

		public int NumberOfTimesPowerUsedByThisActivation { get; protected set; }

		public override bool DoesAffectIsland { get { return true; } }


		public void UpdateChoices()
		{
			// Normally the choices are in-range targets plus those the power accepts given the
			// extra targets, deduplicated and materialized. In extra-targets-only mode, only the
			// granted targets are offered.
			if (!this.ExtraTargetsOnly)
			{
				IEnumerable<PowerTargetController> powerTargetsWithinRange = this.PowerTargetsWithinRange;
				IEnumerable<PowerTargetController> powerTargetChoices = this.PowerToUse.GetPowerTargetChoices(this.ExtraPowerTargets.Select(t => t.Item1));

				PowerTargetChoices = powerTargetsWithinRange.Union(powerTargetChoices).Distinct().ToList();
			}
			else
			{
				PowerTargetChoices = this.ExtraPowerTargets.Select(t => t.Item1);
			}
		}

		/// <summary>
		/// Example: an out-of-range extra target costing 2 with the spirit at 1 energy is refused;
		/// then the power's element requirement is checked against elementsInUse.
		/// </summary>
		public bool CanPowerTargetBeChosen(PowerTargetController target, Dictionary<ElementType, int> elementsInUse = null)
		{
			if (PowerTargetChoices.Contains(target))
			{
				if ((GetEnergyCostForPowerTarget(target)).HasValueGreaterThan(SpiritUsingPower.Energy))
					return false;

				if (!PowerToUse.DoesPowerHaveRequiredElements(target, elementsInUse))
					return false;

				return true;
			}

			return false;
		}

		protected override bool ShouldBeEnabledNow()
		{
			UpdateChoices();

			// Enablement looks only at the power's own targets, not at extra targets.
			bool result = this.PowerToUse.GetPowerTargetChoices().Any();

			// A card repeat that must be paid for needs energy to cover the card's cost. For
			// example, cost 3 with energy 2 disables it.
			if (result && PayCostToRepeat)
			{

				if (PowerCardWithPower != null /* meaning it's a card */ )
				{
					if (GameController.HasPowerBeenUsedThisTurn(PowerToUse, SpiritUsingPower))
					{
						if (PowerToUse.OwnerSpiritController != null)
						{
							result &= PowerCardWithPower.EnergyCost <= PowerToUse.OwnerSpiritController.Energy;
						};
					}
				}
			}
			return result;
		}

		protected override string GetWarningOutput()
		{
			if (PowerToUse == null)
				return "PowerToUse is null";
			if (SelectedPowerTarget == null)
				return "SelectedPowerTarget is null";
			if (!PowerTargetChoices.Contains(SelectedPowerTarget))
				return "SelectedPowerTarget is " + SelectedPowerTarget.Identifier + ", which is not one of the choices: " + PowerTargetChoices.Select(t => t.Identifier).ToCommaList();

			return null;
		}

		public void GiveInfo(PowerTargetController powerTarget, Dictionary<ElementType, int> elementsInUse = null)
		{
			// An off-list target is logged but still stored; GetWarningOutput then reports it
			// again before activation.
			if (!PowerTargetChoices.Contains(powerTarget))
				Log.Warning("View called " + GetType().Name + ".GiveInfo with powerTarget " + powerTarget.Identifier + ", but that is not one of the choices: " + PowerTargetChoices.Select(p => p.Identifier).ToCommaList() + ".");

			HasViewGivenInfo = true;
			SelectedPowerTarget = powerTarget;
			ElementsInUse = elementsInUse;
		}

		public override IEnumerator DoActivation()
		{
			// Expands element counts into a flat list for the journal, e.g. {Fire:2, Water:1}
			// becomes [Fire, Fire, Water].
			List<ElementType> elementsInUse = new List<ElementType>();
			if (ElementsInUse != null)
			{
				foreach (ElementType elementType in ElementsInUse.Keys)
				{
					for (int i = 0; i < ElementsInUse[elementType]; i++)
					{
						elementsInUse.Add(elementType);
					}
				}
			}
			RecordUseActivationJournalEntry(this.SelectedPowerTarget, elementsInUse, null, this.PowerToUse.Power, null);

			BaseModel repeatSource = null;
			int totalCharge = 0;
			// A repeat source is only needed when this use follows an earlier one this turn.
			if (GameController.GetNumberOfPowerUsesThisTurn(PowerToUse, SpiritUsingPower) > 0)
			{
				IEnumerable<BaseModel> repeatEffects = PowerToUse.Power.RepeatList.Where(b => b is RepeatPowerStatusEffect);
				if (repeatEffects.Any())
				{
					// Repeat effects are tried in tiers: first any restricted one (repeats-only, a
					// specific power or limited targets), then an unrestricted free one, then an
					// unrestricted paid one. The first match in the earliest non-empty tier wins.
					List<RepeatPowerStatusEffectController> repeatControllers = (GameController.FindStatusEffectControllers(sec => repeatEffects.Contains(sec.StatusEffect))).Cast<RepeatPowerStatusEffectController>().ToList();
					IEnumerable<RepeatPowerStatusEffectController> spacialRepeatControllers = repeatControllers.Where(re => re.OnlyAllowRepeats || re.SpecificPower != null || (re.AllowedTargets != null && re.AllowedTargets.Any()));
					if (spacialRepeatControllers.Any())
					{
						RepeatedByStatusEffect = spacialRepeatControllers.First();
						repeatSource = RepeatedByStatusEffect.RepeatPowerStatusEffect;
					}
					else
					{
						IEnumerable<RepeatPowerStatusEffectController> mandatoryRepeatControllers = repeatControllers.Where(re => !re.OnlyAllowRepeats && re.SpecificPower == null && (re.AllowedTargets == null || !re.AllowedTargets.Any()) && !re.PayCostToRepeat);
						if (mandatoryRepeatControllers.Any())
						{
							RepeatedByStatusEffect = mandatoryRepeatControllers.First();
							repeatSource = RepeatedByStatusEffect.RepeatPowerStatusEffect;
						}
						else
						{
							IEnumerable<RepeatPowerStatusEffectController> optionalRepeatControllers = repeatControllers.Where(re => !re.OnlyAllowRepeats && re.SpecificPower == null && (re.AllowedTargets == null || !re.AllowedTargets.Any()) && re.PayCostToRepeat);
							if (optionalRepeatControllers.Any())
							{
								RepeatedByStatusEffect = optionalRepeatControllers.First();
								repeatSource = RepeatedByStatusEffect.RepeatPowerStatusEffect;
							}
						}
					}
				}

				// If no status-effect repeat matched, the first entry of the power's repeat list
				// is used, whatever its kind.
				if (repeatSource == null)
					repeatSource = PowerToUse.Power.RepeatList.FirstOrDefault();

				// Only a card repeated by a paid effect adds the card's energy cost.
				if (PowerCardWithPower != null && RepeatedByStatusEffect != null && RepeatedByStatusEffect.PayCostToRepeat)
				{
					totalCharge = PowerCardWithPower.EnergyCost;
				}
			}
			
			List<PowerTargetController> range = PowerTargetsWithinRange.ToList();
			// Extra-target costs apply only when the selected target lies outside the power's own
			// range. Example: a paid repeat of a 2-cost card on an out-of-range target costing 1
			// pays 3.
			foreach (Tuple<PowerTargetController, int?, BaseController> t in ExtraPowerTargets.Where(t => t.Item1 == (this.SelectedPowerTarget) && !range.Contains(SelectedPowerTarget) && (t.Item2.HasValue)))
			{
				totalCharge += t.Item2.Value;
			}

			if (totalCharge > 0)
			{
				PayEnergyAction payAction = GameController.PayEnergy(this, this.PowerToUse.OwnerSpiritController, totalCharge);
				IEnumerator payCoroutine = GameController.DoAction(payAction);
				GameController.ExhaustCoroutine(payCoroutine);
				yield return GameController.StartCoroutine(payCoroutine);
			}
			else if (totalCharge < 0)
			{
				GainEnergyAction gainAction = GameController.GainEnergy(this, this.PowerToUse.OwnerSpiritController, -totalCharge);
				IEnumerator gainCoroutine = GameController.DoAction(gainAction);
				GameController.ExhaustCoroutine(gainCoroutine);
				yield return GameController.StartCoroutine(gainCoroutine);
			}

			UsePowerAction action = GameController.UsePower(this, this.PowerToUse.OwnerSpiritController, this.PowerToUse, this.SelectedPowerTarget, this.ElementsInUse, repeatSource);
			IEnumerator coroutine = GameController.DoAction(action);
			GameController.ExhaustCoroutine(coroutine);
			yield return GameController.StartCoroutine(coroutine);

			NumberOfTimesPowerUsedByThisActivation = GameController.GetNumberOfPowerUsesThisTurn(PowerToUse, SpiritUsingPower);

			// The activation stays available while the power is still usable, so a further repeat
			// can reuse it.
			if (!GameController.IsPowerUsable(PowerToUse, SpiritUsingPower))
			{
				this.DeactivateSelf();
			}
			else
			{
				EvaluateIsEnabled();
			}

			// Every UsePowerActivation is re-offered to each modifier and then recomputes its
			// choices, because this use may change which targets those modifiers grant.
			foreach (UsePowerActivation a in GameController.FindActivations<UsePowerActivation>())
			{
				foreach (BaseController modifier in GameController.FindControllersInList(AskType.ModifiesPowerActivations))
				{
					modifier.AskIfModifiesUsePowerActivation(a);
				}

				a.UpdateChoices();
			}

		}

		public override string ToString()
		{
			return "[" + GetType().Name + ": "
			+ "UsePower=" + PowerToUse.Identifier
			+ " Sources=" + SourceControllers.ToCommaList()
			+ ", Enabled=" + IsEnabled
			+ "]";
		}

		public override string ToFriendlyString()
		{
			string powerTargetString = (this.SelectedPowerTarget != null) ? (" on " + this.SelectedPowerTarget.Title) : "";
			return "[" + (this.PowerToUse.OwnerSpiritController?.ShortTitle) + "] Use " + this.PowerToUse.Title + powerTargetString + ".";
		}

		/// <summary>
		/// While the activation is proceeding it is not deactivated here; DoActivation's own
		/// usability check runs after the use.
		/// </summary>
		public void RemoveRepeatSource(BaseModel repeatSource)
		{
			PowerToUse.Power.RemoveFromRepeatList(repeatSource);

			if (!IsProceeding && !GameController.IsPowerUsable(PowerToUse, SpiritUsingPower))
			{
				this.DeactivateSelf();
			}

		}

		/// <summary>
		/// Replaces the whole extra-target list rather than appending, so only this call's targets
		/// remain, all tagged with the same cost and source. PowerTargetChoices is not refreshed
		/// until UpdateChoices runs.
		/// </summary>
		public void AddPowerTargets(BaseController source, IEnumerable<PowerTargetController> powerTargets, int? energyCost = null, bool extraTargetsOnly = false)
		{
			this.ExtraTargetsOnly = extraTargetsOnly;

			List<PowerTargetController> targets = powerTargets.ToList();
			this.ExtraPowerTargets = new List<Tuple<PowerTargetController, int?, BaseController>>();
			foreach (PowerTargetController target in targets)
			{
				this.ExtraPowerTargets.Add(Tuple.Create(target, energyCost, source));
			}
		}

		/// <summary>
		/// Sums the costs of every entry for an out-of-range target, ignoring null costs; entries
		/// of 1 and 2 give 3. A total of zero or less, an in-range target, or no entries give null,
		/// meaning no cost.
		/// </summary>
		public int? GetEnergyCostForPowerTarget(PowerTargetController target)
		{
			List<PowerTargetController> range = PowerTargetsWithinRange.ToList();

			IEnumerable<Tuple<PowerTargetController,int?,BaseController>> extraPowerTargets = ExtraPowerTargets.Where(t => t.Item1 == target && !range.Contains(target));
			if (extraPowerTargets.Any())
			{
				int? entry = extraPowerTargets.Sum(t => t.Item2);
				if (entry > 0)
				{
					return entry;
				}

			}

			return null;
		}

		public void RemovePowerTargets(BaseController source, bool clearExtraTargetsOnly = false)
		{
			if (clearExtraTargetsOnly)
				this.ExtraTargetsOnly = false;

			// Iterating over a copy lets entries be removed during the loop; ExtraTargetsOnly is
			// cleared only when asked.
			foreach (Tuple<PowerTargetController,int?,BaseController> entry in this.ExtraPowerTargets.ToList())
			{
				if (entry.Item3 == source)
				{
					this.ExtraPowerTargets.Remove(entry);
				}
			}

		}

		public override void ConfigureWithUseActivationJournalEntry(UseActivationJournalEntry entry)
		{
			base.ConfigureWithUseActivationJournalEntry(entry);
			PowerTargetController powerTarget = FindPowerTargetController(entry.PowerTarget);
			// Rebuilds counts from the journal's flat list, reversing DoActivation: [Fire, Fire,
			// Water] becomes {Fire:2, Water:1}. Without journaled elements an empty dictionary,
			// not null, is passed to GiveInfo.
			Dictionary<ElementType, int> elementTypes = new Dictionary<ElementType, int>();
			if (entry.ElementTypes != null)
			{
				foreach (ElementType elementType in Enum.GetValues(typeof(ElementType)))
				{
					int entriesCount = entry.ElementTypes.Where(e => e == elementType).Count();
					if (entriesCount > 0)
					{
						elementTypes.Add(elementType, entriesCount);
					}
				}
			}
			this.GiveInfo(powerTarget, elementTypes);
		}
	}
}
