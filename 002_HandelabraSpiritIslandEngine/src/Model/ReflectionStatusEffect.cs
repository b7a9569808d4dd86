/*
 * Status effect describing a reflection: a power, the spirit holding it, whether it fires before
 * or after, what it targets, whether elements count, and its source. Its fields are public and
 * writable, unlike the other status effects here. ToString tolerates a null spirit or target,
 * while Title reads PowerWithController.Title and so needs a power.
 */
using System;

namespace Handelabra.SpiritIsland.Engine.Model
{

	[Serializable]
	public class ReflectionStatusEffect : StatusEffect
	{
		public Power          PowerWithController;
		public TriggerTiming  BeforeOrAfter;
		public PowerTarget    PowerTarget;
		public bool           UseElements;
		public Spirit         SpiritWithPower;

		public override string Title => $"Reflection: Source-{ Source.Title } Uses-{ NumberOfUses } PowerWithController-{ PowerWithController.Title } BeforeOrAfter-{ BeforeOrAfter } PowerTarget-{ PowerTarget }";

		public ReflectionStatusEffect( BaseModel source, Power powerWithController, Spirit spiritWithPower, TriggerTiming beforeOrAfter, PowerTarget powerTarget,  bool useElements ) : base(source)
		{
			PowerWithController = powerWithController;
			BeforeOrAfter = beforeOrAfter;
			PowerTarget = powerTarget;
			UseElements = useElements;
			SpiritWithPower = spiritWithPower;
		}

		public override string ToString()
		{
			return $"[{GetType().Name}: Source={Source.Title}, NumberOfUses={NumberOfUses}, PowerWithController={PowerWithController.Title}, " +
				   $"SpiritWithPower={SpiritWithPower?.Title}, BeforeOrAfter={BeforeOrAfter}, PowerTarget={PowerTarget?.Title}, UseElements={UseElements}]";
		}

	}
}
