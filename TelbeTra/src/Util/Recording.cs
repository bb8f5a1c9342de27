using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TelbeTra.Util
{
    /// <summary>
    /// Records narration from the microphone into a WAV file and plays narration files back,
    /// through the Windows MCI (winmm mciSendString). Three MCI devices are used at most: the
    /// recorder, the sync file (played while timings are clicked) and the preview file.
    /// </summary>
    public static class Recording
    {
        private const string REC_ALIAS = "coralrec";
        private const string SYNC_ALIAS = "coralsync";
        private const string PREV_ALIAS = "coralprev";

        // Used when the sound card rejects the asked format: 11.025 kHz, 8 bits, mono (telephone quality)
        private const int DEFAULT_CHANNELS = 1;
        private const int DEFAULT_BITS = 8;
        private const int DEFAULT_RATE = 11025;

        private static string strRecordFile;

        /// <summary>
        /// True when the last StartRecord had to fall back to the default format
        /// </summary>
        public static bool bWereSettingsDefaulted;

        /// <summary>
        /// Starts recording into a WAV file with the given format
        /// </summary>
        /// <returns>True if recording started</returns>
        public static bool StartRecord(string strWavFile, int intChannels, int intBits, int intSamplingRate)
        {
            return StartRecord(strWavFile, intChannels, intBits, intSamplingRate, false, false);
        }

        /// <summary>
        /// Starts recording into a WAV file; if the sound card does not support the format, the
        /// default format is used and bWereSettingsDefaulted is set.
        /// </summary>
        /// <returns>True if recording started</returns>
        public static bool StartRecord(string strWavFile, int intChannels, int intBits, int intSamplingRate, bool bFirstTimeSupportError, bool bClickSupportError)
        {
            bWereSettingsDefaulted = false;
            if (!MicMixer.CheckIfFormatIsSupported((short)intChannels, intSamplingRate, (short)intBits))
            {
                bWereSettingsDefaulted = true;
                intChannels = DEFAULT_CHANNELS;
                intBits = DEFAULT_BITS;
                intSamplingRate = DEFAULT_RATE;
            }

            DumpRecording();
            if (Mci("open new type waveaudio alias " + REC_ALIAS) != 0)
                return false;

            int intAlign = intChannels * intBits / 8;
            if (Mci("set " + REC_ALIAS + " time format ms bitspersample " + intBits + " channels " + intChannels +
                    " samplespersec " + intSamplingRate + " bytespersec " + (intSamplingRate * intAlign) +
                    " alignment " + intAlign) != 0 ||
                Mci("record " + REC_ALIAS) != 0)
            {
                Mci("close " + REC_ALIAS);
                return false;
            }
            strRecordFile = strWavFile;
            return true;
        }

        public static void PauseRecording()
        {
            Mci("pause " + REC_ALIAS);
        }

        public static void ResumeRecording()
        {
            Mci("resume " + REC_ALIAS);
        }

        /// <summary>
        /// Stops recording and saves the WAV file given to StartRecord
        /// </summary>
        /// <returns>True if the file was saved</returns>
        public static bool StopRecording()
        {
            if (strRecordFile == null)
                return false;

            bool bSaved = Mci("stop " + REC_ALIAS) == 0 && Mci("save " + REC_ALIAS + " \"" + strRecordFile + "\"") == 0;
            Mci("close " + REC_ALIAS);
            strRecordFile = null;
            return bSaved;
        }

        /// <summary>
        /// Stops recording and throws the recording away
        /// </summary>
        public static void DumpRecording()
        {
            Mci("stop " + REC_ALIAS);
            Mci("close " + REC_ALIAS);
            strRecordFile = null;
        }

        /// <summary>
        /// Opens the narration to synchronize with
        /// </summary>
        /// <returns>Its length in milliseconds, or -1 if it cannot be opened</returns>
        public static int LoadSyncFile(string strFile)
        {
            return Load(SYNC_ALIAS, strFile);
        }

        public static void PlaySyncFile()
        {
            Mci("play " + SYNC_ALIAS + " from 0");
        }

        public static void PauseSyncFile()
        {
            Mci("pause " + SYNC_ALIAS);
        }

        public static void ResumeSyncFile()
        {
            Mci("resume " + SYNC_ALIAS);
        }

        public static void StopSyncFile()
        {
            Mci("stop " + SYNC_ALIAS);
        }

        public static void SilentCloseSyncFile()
        {
            Mci("close " + SYNC_ALIAS);
        }

        /// <summary>
        /// Opens a narration to preview
        /// </summary>
        /// <returns>Its length in milliseconds, or -1 if it cannot be opened</returns>
        public static int LoadPreview(string strFile)
        {
            return Load(PREV_ALIAS, strFile);
        }

        /// <summary>
        /// Plays the preview from the current position
        /// </summary>
        /// <returns>True if it plays</returns>
        public static bool PlayPrevFile()
        {
            return Mci("play " + PREV_ALIAS) == 0;
        }

        public static void PausePreview()
        {
            Mci("pause " + PREV_ALIAS);
        }

        public static void ResumePreview()
        {
            Mci("resume " + PREV_ALIAS);
        }

        public static void StopPreview()
        {
            StopPreview(false);
        }

        /// <summary>
        /// Stops the preview, and rewinds it to the start so that the next play starts over
        /// </summary>
        public static void StopPreview(bool bRewind)
        {
            Mci("stop " + PREV_ALIAS);
            if (bRewind)
                Mci("seek " + PREV_ALIAS + " to start");
        }

        public static void ClosePrevMedia()
        {
            Mci("close " + PREV_ALIAS);
        }

        /// <summary>
        /// Closes every MCI device this program opened
        /// </summary>
        public static void CloseAllFiles()
        {
            Mci("close all");
            strRecordFile = null;
        }

        private static int Load(string strAlias, string strFile)
        {
            Mci("close " + strAlias);
            string strType = strFile.ToLower().EndsWith(".wav") ? "waveaudio" : "mpegvideo";
            StringBuilder sbLength = new StringBuilder(128);
            int intLength;
            if (Mci("open \"" + strFile + "\" type " + strType + " alias " + strAlias) != 0)
                return -1;
            if (Mci("set " + strAlias + " time format milliseconds") != 0 ||
                mciSendString("status " + strAlias + " length", sbLength, sbLength.Capacity, IntPtr.Zero) != 0 ||
                !int.TryParse(sbLength.ToString(), out intLength))
            {
                Mci("close " + strAlias);
                return -1;
            }
            return intLength;
        }

        private static int Mci(string strCommand)
        {
            return mciSendString(strCommand, null, 0, IntPtr.Zero);
        }

        [DllImport("winmm.dll", CharSet = CharSet.Unicode)]
        private static extern int mciSendString(string lpstrCommand, StringBuilder lpstrReturnString, int uReturnLength, IntPtr hwndCallback);
    }
}
