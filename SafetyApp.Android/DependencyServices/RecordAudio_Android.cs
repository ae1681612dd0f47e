[assembly: Xamarin.Forms.Dependency(typeof(SafetyApp.Android.DependencyServices.RecordAudio_Android))]

namespace SafetyApp.Android.DependencyServices
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using global::Android.Media;
    using global::Android.OS;
    using SafetyApp.Core.DependencyServices;

    public class RecordAudio_Android : IRecordAudio
    {
        /// <summary>
        /// Sampling rate in Hz, one the AAC encoder takes.
        /// </summary>
        const int AUDIO_SAMPLING_RATE = 16000;
        /// <summary>
        /// Each recording overwrites the same file in the personal folder.
        /// </summary>
        const string FILE_NAME = "/recordedAudio.mp4";
        const string EMULATOR = "EMULATOR";

        readonly string _filePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + FILE_NAME;

        private MediaRecorder _recorder;

        SemaphoreSlim _signal;

        public Task<bool> Start()
        {
            try
            {
                // Starts at 0 so that Stop waits until Start has finished, whether it succeeded or
                // failed.
                _signal = new SemaphoreSlim(0, 1);
                // Emulators skip recording; Start still reports true and Stop returns an empty
                // string.
                if (!Build.Product.ToUpper().Contains(EMULATOR))
                {
                    _recorder = new MediaRecorder();
                    _recorder.SetAudioSource(AudioSource.Mic);
                    // Output format must be set before the encoder, and everything before Prepare.
                    _recorder.SetOutputFormat(OutputFormat.ThreeGpp);
                    _recorder.SetAudioEncoder(AudioEncoder.Aac);
                    _recorder.SetAudioSamplingRate(AUDIO_SAMPLING_RATE);
                    _recorder.SetOutputFile(_filePath);
                    _recorder.Prepare();
                    _recorder.Start();
                }
                return Task.FromResult(true);
            }
            catch (Exception)
            {
                // A recorder that failed to prepare or start is let go, so Stop has nothing to stop.
                _recorder?.Release();
                _recorder = null;
                return Task.FromResult(false);
            }
            finally
            {
                // Runs on every path, so Stop never blocks for good once Start has been called.
                _signal.Release();
            }
        }

        public async Task<string> Stop()
        {
            try
            {
                // Calling Stop before Start throws here because _signal is null; the catch returns
                // an empty string. Released again at once, so a second Stop does not wait for good.
                await _signal.WaitAsync();
                _signal.Release();
                var base64Audio = string.Empty;
                if (_recorder != null)
                {
                    try
                    {
                        // Stop fails if no audio was recorded yet, and the catch returns empty; the
                        // recorder is released either way.
                        _recorder.Stop();
                    }
                    finally
                    {
                        _recorder.Reset();
                        _recorder.Release();
                        _recorder = null;
                    }
                    using (var reader = File.OpenText(_filePath))
                    {
                        using (var memstream = new MemoryStream())
                        {
                            // The raw bytes come from the base stream; the text reader is only
                            // used to open the file.
                            reader.BaseStream.CopyTo(memstream);
                            base64Audio = Convert.ToBase64String(memstream.ToArray());
                            // The whole file is read into memory and returned as Base64.
                            return base64Audio;
                        }
                    }
                }
                return base64Audio;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
