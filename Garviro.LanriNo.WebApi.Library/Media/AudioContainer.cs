/*
 * Lists audio container formats, numbered implicitly from 0 in declared order.
 */
namespace Garviro.LanriNo.WebApi.Library.Media
{
    public enum AudioContainer
    {
        AIFF,
        AMR,
        AU,
        CAF,
        MP3,
        M4A,
        SD2,
        SND,
        WAVE
    }
}
