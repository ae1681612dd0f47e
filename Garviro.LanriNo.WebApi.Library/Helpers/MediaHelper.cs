/*
 * Splits a media-type string on '/' into a container format and a data format. A single word must
 * name the WAVE or AMR container, with case ignored, and gets a fixed encoding. Two words are
 * taken as given. Null, empty, unmatched single words, or three or more words return false with
 * both outputs empty.
 */
using System;
using Garviro.LanriNo.WebApi.Library.Media;

namespace Garviro.LanriNo.WebApi.Library.Helpers
{
    public class MediaHelper
    {
        public static bool TryGetMediaType(string mediaType, out string containerFormat, out string dataFormat)
        {
            bool result = false;
            containerFormat = string.Empty;
            dataFormat = string.Empty;

            if (!string.IsNullOrEmpty(mediaType))
            {
                string[] typeWords = mediaType.Split('/');

                switch (typeWords.Length)
                {
                    case 1:
                        // For example, "wave" yields "WAVE" and "LPCM": the enum names, not the
                        // input's casing.
                        if (string.Equals(typeWords[0], AudioContainer.WAVE.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            containerFormat = AudioContainer.WAVE.ToString();
                            dataFormat = AudioEncoding.LPCM.ToString();
                            result = true;
                            break;
                        }

                        if (string.Equals(typeWords[0], AudioContainer.AMR.ToString(), StringComparison.OrdinalIgnoreCase))
                        {
                            containerFormat = AudioContainer.AMR.ToString();
                            dataFormat = AudioEncoding.AMR.ToString();
                            result = true;
                            break;
                        }
                        break;

                    // For example, "audio/mp4" gives "audio" and "mp4", unchecked and with their
                    // case kept.
                    case 2:
                        containerFormat = typeWords[0];
                        dataFormat = typeWords[1];
                        result = true;
                        break;
                }
            }

            return result;
        }
    }
}
