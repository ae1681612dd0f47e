/*
 * Declares an empty class; an instance carries no data, only its type.
 */
namespace SafetyApp.Core.MessagingCenterClasses
{
    public class IncomingCallMessage
    {
        public IncomingCallMessage()
        {
        }
    }
}
