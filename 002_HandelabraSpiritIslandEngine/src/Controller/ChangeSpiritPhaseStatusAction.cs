/*
 * Sets a spirit's phase status at once. The action keeps the status the spirit had when the action
 * was built, so the text can show the change from old to new. A null target status is allowed and
 * leaves the spirit with no status. Only a change into PlayPayPower asks for a save after the
 * action.
 */
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class ChangeSpiritPhaseStatusAction : GameAction
    {
        public SpiritController SpiritChangingStatus { get; private set; }
        public SpiritPhaseStatus? FromSpiritPhaseStatus { get; private set; }
        public SpiritPhaseStatus? ToSpiritPhaseStatus { get; private set; }

        public override bool ShouldUseCoroutines
        {
            get
            {
                return false;
            }
        }
        
        public ChangeSpiritPhaseStatusAction(GameController gameController, BaseController source, SpiritController spirit, SpiritPhaseStatus? toSpiritPhaseStatus)
            : base(gameController, source)
        {
            SpiritChangingStatus = spirit;
            // Captured at construction, not when DoAction runs, so the text does not reflect a
            // status that changed between the two.
            FromSpiritPhaseStatus = spirit.SpiritPhaseStatus;
            ToSpiritPhaseStatus = toSpiritPhaseStatus;
        }

        public override void DoAction()
        {
            SpiritChangingStatus.Spirit.SetSpiritPhaseStatus(ToSpiritPhaseStatus);
        }

        public override string ToString()
        {
            return $"[{GetType().Name}: {nameof(SpiritChangingStatus)}={SpiritChangingStatus}, {nameof(FromSpiritPhaseStatus)}={FromSpiritPhaseStatus}, {nameof(ToSpiritPhaseStatus)}={ToSpiritPhaseStatus}]";
        }

        public override string ToFriendlyString(bool past)
        {
            // Null statuses are left out of the text: from null to X reads "changes to the X
            // status", and from X to null reads "changes from the X status to no status".
            var fromStatusString = FromSpiritPhaseStatus.HasValue ? $"from the {FromSpiritPhaseStatus} status " : "";
            var toStatusString = ToSpiritPhaseStatus.HasValue ? $"the {ToSpiritPhaseStatus} status" : "no status";
            return $"{SpiritChangingStatus.ShortTitle} changes {fromStatusString}to {toStatusString}.";
        }

        public override bool ShouldSaveAfterAction()
        {
            // Only a change to PlayPayPower triggers a save; any other target, including null,
            // does not.
            return ToSpiritPhaseStatus == SpiritPhaseStatus.PlayPayPower;
        }
    }
}
