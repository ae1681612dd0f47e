using Android.Media;
using Android.OS;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Garviro.Essentials
{
    /// <summary>
    /// Contains all the methods to start/stop the Microphone in order to record audio
    /// </summary>
    public static class Microphone
    {
        private const string EMULATOR = "EMULATOR";
        private static MediaRecorder s_recorder;
        /// <summary>
        /// One fixed path for every recording, so each new recording overwrites the previous file.
        /// </summary>
        private static readonly string s_filePath = $"{System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)}/temporaryFile";

        #region Public Static Tasks
        /// <summary>
        /// Starts the microphone recording by checking permissions before and then calls the Platform 
        /// specific Microphone recording methods
        /// </summary>
        /// <param name="samplingRate">Sampling rate of the recording.</param>
        /// <param name="audioQuality">Quality of the recording.</param>
        public static async Task StartRecordingAsync(int samplingRate, AudioQuality audioQuality)
        {
            // The permission is only checked, never requested. It throws PermissionException
            // before any recorder is created.
            await CheckMicrophonePermissionAsync();
            await StartRecordingPlatformAsync(samplingRate, audioQuality);
        }

        /// <summary>
        /// Stops the microphone recording by checking permissions before and then calls the Platform 
        /// specific Microphone recording methods. After the recording, it returns the recorded audio
        /// </summary>
        /// <returns>Audio file in a memory stream</returns>
        public static async Task<MemoryStream> StopRecordingAsync()
        {
            // The permission is checked again here, so a stop can throw if permission was
            // withdrawn during recording.
            await CheckMicrophonePermissionAsync();
            return await StopRecordingPlatformAsync();
        }
        #endregion

        #region Private Static Plaform Specific Tasks
        /// <summary>
        /// Recording audio recording for Android
        /// </summary>
        /// <inheritdoc cref="StartRecordingAsync(int, AudioQuality)"/>
        public static async Task StartRecordingPlatformAsync(int samplingRate, AudioQuality audioQuality)
        {
            // ToUpper makes the product name match regardless of case.
            if (Build.Product.ToUpper().Contains(EMULATOR))
            {
                throw new System.InvalidOperationException("The microphone recording is disabled for emulators. It might work in the future and the condition in RecordAudio_Android.cs could be removed.");
            }

            // A recorder left from an earlier start still holds the microphone until released.
            s_recorder?.Release();
            // Initialize the MediaRecorder with the right parameters
            s_recorder = new MediaRecorder();
            // MediaRecorder needs this order: source, output format, encoder and rate, output
            // file, then Prepare, then Start.
            s_recorder.SetAudioSource(AudioSource.Mic);
            s_recorder.SetOutputFormat(OutputFormat.ThreeGpp);
            s_recorder.SetAudioEncoder(AudioEncoder.Aac);
            // samplingRate is passed through unchecked.
            s_recorder.SetAudioSamplingRate(samplingRate);
            s_recorder.SetOutputFile(s_filePath);
            try
            {
                s_recorder.Prepare();

                // Begin recording
                s_recorder.Start();
            }
            catch
            {
                // A recorder that failed to start is released, so it does not hold the microphone.
                s_recorder.Release();
                s_recorder = null;
                throw;
            }
        }

        /// <summary>
        /// Stops the MediaRecorder instance and releases all the resources.
        /// We then convert the file to a MemoryStream and return it.
        /// </summary>
        /// <returns>MemoryStream with the audio file recorded in the MediaRecorder initiated in the StartRecording task</returns>
        public static async Task<MemoryStream> StopRecordingPlatformAsync()
        {
            if (s_recorder != null)
            {
                // After Release this recorder cannot be reused; the next start builds a new one.
                s_recorder.Stop();
                s_recorder.Reset();
                s_recorder.Release();
                s_recorder = null;

                // Load audio file for StreamReader and then create a stream copy to return it
                using StreamReader playStreamReader = File.OpenText(s_filePath);
                MemoryStream memStream = new();

                // Copies raw bytes through BaseStream, so the reader's text decoding never touches
                // the audio.
                playStreamReader.BaseStream.CopyTo(memStream);
                // Rewound so the caller reads from the start.
                memStream.Position = 0;

                // Delete the local file since it won't be used anymore
                RemoveAudioFile(s_filePath);
                // The file is deleted first, so the returned stream holds the only copy of the
                // recording.
                return memStream;
            }
            else
            {
                throw new System.InvalidOperationException("Microphone stream wasn't properly initialized!");
            }
        }

        /// <summary>
        /// Removes an audio file
        /// </summary>
        /// <param name="filename"></param>
        private static void RemoveAudioFile(string filename)
        {
            Java.IO.File file = new(filename);
            // A missing file is left alone and raises nothing.
            if (file.Exists())
                file.Delete();
        }

        private static async Task CheckMicrophonePermissionAsync()
        {
            PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Microphone>();
            // Only Denied and Disabled throw; any other status, including Unknown, lets recording
            // proceed.
            if (status.Equals(PermissionStatus.Denied) || status.Equals(PermissionStatus.Disabled))
                throw new PermissionException("Microphone permission is disabled or denied.");
        }
        #endregion
    }
}
