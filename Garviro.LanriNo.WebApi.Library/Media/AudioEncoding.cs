/*
 * Lists audio encodings, numbered implicitly from 0 in declared order.
 */
namespace Garviro.LanriNo.WebApi.Library.Media
{
    public enum AudioEncoding
    {
        A_LAW,
        AAC,
        ALAC,
        AMR,
        LPCM,
        MP3,
        HE_AAC,
        U_LAW
    }
}
