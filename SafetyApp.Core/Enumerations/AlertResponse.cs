/*
 * Whether an alert went unanswered or got a positive or negative answer.
 */
namespace SafetyApp.Core.Enumerations
{
    public enum AlertResponse
    {
        NoResponse,
        PositiveResponse,
        NegativeResponse
    }
}
