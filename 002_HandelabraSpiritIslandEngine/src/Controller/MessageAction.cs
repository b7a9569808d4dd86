/*
 * Holds a text message with a priority; running it only writes the formatted text to the debug
 * log, at once rather than as a coroutine.
 */
using Handelabra.SpiritIsland;
using Handelabra.SpiritIsland.Engine.Model;

namespace Handelabra.SpiritIsland.Engine.Controller
{
    public class MessageAction : GameAction
    {
        public string Message { get; private set; }
        public MessagePriority MessagePriority { get; private set; }
        public override bool ShouldUseCoroutines => false;

        public MessageAction(GameController gameController, BaseController source, string message, MessagePriority messagePriority)
            : base(gameController, source)
        {
            Message = message;
            MessagePriority = messagePriority;
        }

        public override void DoAction()
        {
            Log.Debug(ToFriendlyString());
        }

        public override string ToFriendlyString(bool pastTense = true)
        {
            // The priority picks the framing: Critical gets a banner of equals signs, High a
            // "MESSAGE:" prefix, Low the bare text, and any other value a "Message:" prefix.
            switch (MessagePriority)
            {
                case MessagePriority.Critical:
                    return $"============{Message}============";
                case MessagePriority.High:
                    return $"MESSAGE: {Message}";
                case MessagePriority.Low:
                    return Message;
                default:
                    return $"Message: {Message}";
            }
        }
    }
}
