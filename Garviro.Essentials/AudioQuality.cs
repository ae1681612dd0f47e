/*
 * Three audio quality levels, ordered from lowest to highest.
 */
namespace Garviro.Essentials
{
    public enum AudioQuality
    {
        Low,
        Medium,
        High
    }
}
