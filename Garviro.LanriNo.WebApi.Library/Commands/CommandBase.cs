/*
 * Defines the shared shape of every named command: a fixed name, optional audio and video payloads
 * each paired with a type string, and result strings for the command, audio and video. The
 * constructor sets every string to empty so none starts null.
 */
namespace Garviro.LanriNo.WebApi.Library.Commands
{
    public abstract class CommandBase
    {
        public const string RESULT_ERROR_CMD_FAIL = "ERROR: Command failed.";
        public const string RESULT_SUCCESS = "Success.";
        public CommandBase(string name)
        {
            Name = name;
            AudioData = string.Empty;
            AudioType = string.Empty;
            VideoData = string.Empty;
            VideoType = string.Empty;
            AudioResult = string.Empty;
            CommandResult = string.Empty;
            VideoResult = string.Empty;
        }

        /// <summary>
        /// True only when both AudioType and AudioData are non-null and non-empty; for example,
        /// AudioType "mp3" with AudioData "" gives false.
        /// </summary>
        public bool AudioAvailable()
        {
            if ((AudioType == null) || (AudioType == string.Empty))
            {
                return false;
            }
            if ((AudioData == null) || (AudioData == string.Empty))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same rule as AudioAvailable, applied to VideoType and VideoData.
        /// </summary>
        public bool VideoAvailable()
        {
            if ((VideoType == null) || (VideoType == string.Empty))
            {
                return false;
            }
            if ((VideoData == null) || (VideoData == string.Empty))
            {
                return false;
            }
            return true;
        }

        public string AudioResult { get; set; }
        public string VideoResult { get; set; }
        public string CommandResult { get; set; }
        public string Name { get; set; }
        public string AudioData { get; set; }
        public string AudioType { get; set; }
        public string VideoData { get; set; }
        public string VideoType { get; set; }
    }
}
