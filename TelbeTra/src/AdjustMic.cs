/*
 * A Flash-hosted dialog lets the user pick microphone quality settings, make a test recording and
 * hear it played back, and save the choice into the MicrophoneSettings node of the global settings
 * XML. The movie drives everything through proxy_ExternalInterfaceCall, which dispatches named
 * calls, closing the settings file before each call and locking it again afterwards. On load,
 * stored labels such as "CD" become MESSAGES numbers via dctGlobalSettingValues and go into
 * arrLoadedData. The movie sends its current choices through extInputValidation into arrIncData,
 * and the validators and SaveData compare or write these two arrays, both indexed by DATA_TYPE.
 * Recordings go through the static Recording helper into temporary .wav files under
 * Constants.TEMP_DIR, and a timer replays the latest one until playback is stopped.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Resources;
using System.Text;
using TelbeTra.Util;
using TelbeTra.Base;
using Flash.External;

namespace TelbeTra
{
    public class AdjustMic : FlashBaseForm
    {
        /// <summary>
        /// These numbers are exchanged with the movie as call arguments and kept as strings in the
        /// data arrays. Values 1 to 22 name labels and setting choices, 101 to 106 name messages,
        /// and GetMsg turns either kind into localized text.
        /// </summary>
        private enum MESSAGES
        {
            PRESET = 1,
            SAMPLING_RATE = 2,
            SAMPLE_SIZE = 3,
            CHANNELS = 4,
            VOLUME = 5,
            CANCEL = 6,
            DONE = 7,
            TRY_RECORDING = 8,
            STOP_RECORDING_AND_PLAYBACK = 9,
            STOP_PLAYBACK = 10,
            QUAL_TELEPHONE = 11,
            QUAL_RADIO = 12,
            QUAL_CD = 13,
            QUAL_CUSTOM = 14,
            SAMPLING_11 = 15,
            SAMPLING_22 = 16,
            SAMPLING_44 = 17,
            BITS_8 = 18,
            BITS_16 = 19,
            CHAN_MONO = 20,
            CHAN_STEREO = 21,
            FORM_HEADER = 22,
            MIC_DISABLED_ADMIN = 101,
            MIC_DISABLED_FLASH = 102,
            MIC_WARN_OFF = 103,
            SETTINGS_NOT_SUPPORTED = 104,
            DIRTY_FORM = 105,
            SETTINGS_NOT_SUPPORTED_READJUSTED = 106
        }
        /// <summary>
        /// Positions of each setting inside arrLoadedData and arrIncData. LoadAllData,
        /// InputValidation and SaveData all depend on this order.
        /// </summary>
        private enum DATA_TYPE
        {
            VOLUME = 0,
            PRESET = 1,
            SAMPLING = 2,
            BITS = 3,
            CHANNELS = 4
        }
        /// <summary>
        /// RECORDING is set only for a real recording, PLAYING while the replay timer runs, and
        /// DONE otherwise. extDoClose reads it to tear down in the right order.
        /// </summary>
        private enum REC_STATE
        {
            RECORDING = 0,
            PLAYING = 1,
            DONE = 2
        }

        /// <summary>
        /// Return codes for the validators and SaveData. They are not the MESSAGES numbers of the
        /// same name: DIRTY_FORM here is 1, while MESSAGES.DIRTY_FORM is 105.
        /// </summary>
        private const int NO_ERROR = 0;
        private const int DIRTY_FORM = 1;
        private const int UNSUPPORTED_SETTINGS = 2;

        private System.ComponentModel.IContainer components = null;
        private REC_STATE recordingState = REC_STATE.DONE;

        /// <summary>
        /// mic is null when MicMixer could not be built. The exception is kept in micErr for
        /// Form_Load to show, and proxy calls then return null.
        /// </summary>
        private TelbeTra.Util.MicMixer mic;
        private TelbeTra.Util.MicException micErr;

        /// <summary>
        /// Static flag, true from Form_Load until a close that is not cancelled.
        /// </summary>
        public static bool IsCurrentScreen = false;

        /// <summary>
        /// Path of the current recording. StartRecording picks it, playback reads it, and
        /// StopPlayback deletes it.
        /// </summary>
        private string tempFile;
        /// <summary>
        /// Milliseconds between replays, set by StopRecordingStartPlayback to the recording's
        /// length plus one second.
        /// </summary>
        private double dblRecordedTime = 1;
        /// <summary>
        /// The Tag holds a bool that tells the tick handler whether a previous replay must be
        /// stopped first.
        /// </summary>
        private System.Windows.Forms.Timer tmrPlaybacker = new System.Windows.Forms.Timer();
        private DateTime dtRecordTime;

        /// <summary>
        /// One-shot timer that asks the movie to reload its values after a test recording found the
        /// settings defaulted.
        /// </summary>
        private System.Windows.Forms.Timer tmrUpdateSettings = new System.Windows.Forms.Timer();

        /// <summary>
        /// Maps the label text stored in the XML to its MESSAGES number as a decimal string, e.g.
        /// "CD" to "13". It is filled in the constructor and searched in reverse by
        /// GetGlobalHardcodedValue.
        /// </summary>
        private Dictionary<string, string> dctGlobalSettingValues = new Dictionary<string, string>();

        /// <summary>
        /// The five settings as loaded from the file: volume as text, the rest as MESSAGES numbers.
        /// </summary>
        private string[] arrLoadedData;
        /// <summary>
        /// The latest five settings from the movie in DATA_TYPE order, or the defaults set during
        /// LoadAllData's reset.
        /// </summary>
        private string[] arrIncData;

        /// <summary>
        /// Disposes the designer container only on an explicit dispose, then lets the base form
        /// release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-generated size and name only. The visible content comes from the movie loaded
        /// by the base form.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // AdjustMic
            // 

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;

            this.ClientSize = new System.Drawing.Size(322, 266);
            this.Name = "AdjustMic";
            this.Text = "AdjustMic";

            this.ResumeLayout(false);
        }

        /// <summary>
        /// The label map is filled before LoadAllData needs it, the temp folders are created, and
        /// then the mixer is opened. base.CloseSettingsFile runs before LoadAllData reads the
        /// settings file.
        /// </summary>
        public AdjustMic() : base("AdjustMic", "MicSettings.swf", 465, 376, FlashBaseForm.SettingsToUse.GLOBAL_XML, true)
        {
            // ToString("D") writes the enum's integer value, so QUAL_TELEPHONE is stored as "11".
            dctGlobalSettingValues.Add("Telephone", MESSAGES.QUAL_TELEPHONE.ToString("D"));
            dctGlobalSettingValues.Add("Radio", MESSAGES.QUAL_RADIO.ToString("D"));
            dctGlobalSettingValues.Add("CD", MESSAGES.QUAL_CD.ToString("D"));
            dctGlobalSettingValues.Add("Custom", MESSAGES.QUAL_CUSTOM.ToString("D"));
            dctGlobalSettingValues.Add("11.025 KHz", MESSAGES.SAMPLING_11.ToString("D"));
            dctGlobalSettingValues.Add("22.050 KHz", MESSAGES.SAMPLING_22.ToString("D"));
            dctGlobalSettingValues.Add("44.100 KHz", MESSAGES.SAMPLING_44.ToString("D"));
            dctGlobalSettingValues.Add("8 bits", MESSAGES.BITS_8.ToString("D"));
            dctGlobalSettingValues.Add("16 bits", MESSAGES.BITS_16.ToString("D"));
            dctGlobalSettingValues.Add("Mono", MESSAGES.CHAN_MONO.ToString("D"));
            dctGlobalSettingValues.Add("Stereo", MESSAGES.CHAN_STEREO.ToString("D"));

            // Test recordings are written into these folders.
            CheckAndCreateTempDir();

            try
            {
                mic = new MicMixer();
            }
            catch (System.Exception ex)
            {
                mic = null;
                micErr = (MicException)ex;
            }

            base.CloseSettingsFile();
            LoadAllData();
        }

        /// <summary>
        /// Dispatches a call from the movie by function name. Branches that return exit directly,
        /// and the finally still relocks the settings file. extDoClose and unknown names fall
        /// through to the base handler. Any exception, including a non-numeric argument given to
        /// int.Parse, shows an error and closes the form.
        /// </summary>
        public override object proxy_ExternalInterfaceCall(object sender, ExternalInterfaceCallEventArgs e)
        {
            try
            {
                // With no mixer, every call returns null before the settings file is touched or
                // the base handler is reached.
                if (mic == null)
                    return null;
            }
            catch (System.Exception)
            {
            }
            
            object returnValue = null;
            
            try
            {

                this.CloseSettingsFile();

                switch (e.FunctionCall.FunctionName)
                {
                    case "extChangeVolume":
                        // The movie sends volume as an integer percentage, which is scaled to a
                        // fraction: "75" becomes 0.75.
                        mic.ChangeMicRecordingVolume((double)int.Parse(e.FunctionCall.Arguments[0].ToString()) / 100.0);
                        return null;
                    case "extCheckIfSupported":
                        return CheckIfSettingsAreSupported((MESSAGES)int.Parse(e.FunctionCall.Arguments[0].ToString()), (MESSAGES)int.Parse(e.FunctionCall.Arguments[1].ToString()), (MESSAGES)int.Parse(e.FunctionCall.Arguments[2].ToString()));
                    case "extTestRecording":
                        // On OS versions whose major number is 6 the input source is left alone.
                        // On any other version the microphone is selected before each recording or
                        // playback call.
                        if (Environment.OSVersion.Version.Major != 6)
                            mic.SetMicAsInput();
                        // With the test flag set, the result reports whether the recorder fell
                        // back to defaults, not whether recording started.
                        return StartRecording((MESSAGES)int.Parse(e.FunctionCall.Arguments[0].ToString()), (MESSAGES)int.Parse(e.FunctionCall.Arguments[1].ToString()), (MESSAGES)int.Parse(e.FunctionCall.Arguments[2].ToString()), true);
                    case "extStartRecording":
                        if (Environment.OSVersion.Version.Major != 6)
                            mic.SetMicAsInput();
                        return StartRecording((MESSAGES)int.Parse(e.FunctionCall.Arguments[0].ToString()), (MESSAGES)int.Parse(e.FunctionCall.Arguments[1].ToString()), (MESSAGES)int.Parse(e.FunctionCall.Arguments[2].ToString()), false);
                    case "extStopRecordingStartPlayback":
                        if (Environment.OSVersion.Version.Major != 6)
                            mic.SetMicAsInput();
                        StopRecordingStartPlayback();
                        return null;
                    case "extStopPlayback":
                        if (Environment.OSVersion.Version.Major != 6)
                            mic.SetMicAsInput();
                        StopPlayback();
                        return null;
                    case "extLoadVol":
                        return GetData(AdjustMic.DATA_TYPE.VOLUME);
                    case "extLoadPreset":
                        return GetData(AdjustMic.DATA_TYPE.PRESET);
                    case "extLoadRate":
                        return GetData(AdjustMic.DATA_TYPE.SAMPLING);
                    case "extLoadBits":
                        return GetData(AdjustMic.DATA_TYPE.BITS);
                    case "extLoadChann":
                        return GetData(AdjustMic.DATA_TYPE.CHANNELS);
                    case "extGetMsg":
                        return GetMsg((MESSAGES)int.Parse(e.FunctionCall.Arguments[0].ToString()));
                    case "extGetErrorMsg":
                        return GetErrorMsg(int.Parse(e.FunctionCall.Arguments[0].ToString()));
                    case "extDoClose":
                        // Recording is stopped first, which starts playback and sets PLAYING. The
                        // second check then stops playback and deletes the temp file, so the form
                        // closes in DONE.
                        if (this.recordingState == REC_STATE.RECORDING)
                            this.StopRecordingStartPlayback();
                        if (this.recordingState != REC_STATE.DONE)
                            this.StopPlayback();
                        this.FormIsClosingNormally = true;
                        this.Close();
                        break;
                    case "extSaveData":
                        return SaveData();
                    case "extInputValidation":
                        // The movie sends arguments in the order rate, bits, channels, volume,
                        // preset. InputValidation reorders them.
                        InputValidation(e.FunctionCall.Arguments[0].ToString().Trim(), e.FunctionCall.Arguments[1].ToString().Trim(), e.FunctionCall.Arguments[2].ToString().Trim(), e.FunctionCall.Arguments[3].ToString().Trim(), e.FunctionCall.Arguments[4].ToString().Trim());
                        return null;
                    case "extStartDirtyValidation":
                        return StartDirtyValidator();
                    case "extStartValidation":
                        return StartValidator();
                }
            
            }
            catch (System.Exception ex)
            {
                ErrorMessage.Show(ex);
                this.FormIsClosingNormally = true;
                this.Close();
            }
            finally
            {
                // This runs after every branch, including the early returns, so the settings file
                // is locked again after each call.
                LockSettingsFile();
            }

            // returnValue is never assigned in the switch, so it is null here, and the base
            // handler answers.
            returnValue = returnValue == null ? base.proxy_ExternalInterfaceCall(sender, e) : returnValue;
            return returnValue;
        }

        /// <summary>
        /// Marks this screen as current. If the mixer could not be created, the stored error is
        /// shown and the form closes at once, with both close flags set before Close.
        /// </summary>
        protected override void Form_Load(ref object sender, ref EventArgs e)
        {
            IsCurrentScreen = true;
            if (mic == null)
            {
                ErrorMessage.Show(micErr);
                this.FormIsClosingNormally = true;
                this.bAllowAltF4 = true;
                this.Close();
            }
        }

        /// <summary>
        /// A cancelled close keeps the flag set because the form stays open.
        /// </summary>
        protected override void Form_Closing(ref object sender, ref FormClosingEventArgs e)
        {
            if (!e.Cancel)
                IsCurrentScreen = false;
        }

        private void CheckAndCreateTempDir()
        {
            // TrimEnd avoids a doubled separator when the temp path ends in a backslash.
            // CreateDirectory also creates any missing parent folders.
            string strTempDir = Path.GetTempPath().TrimEnd(new char[] { '\\' }) + "\\" + Constants.PRODUCTNAME;
            if (!Directory.Exists(strTempDir))
                Directory.CreateDirectory(strTempDir);

            if (!Directory.Exists(Constants.TEMP_DIR))
                Directory.CreateDirectory(Constants.TEMP_DIR);

        }

        /// <summary>
        /// Compares the five settings pairwise. A difference counts only when neither side is the
        /// Custom preset number "14". Example: loaded preset "13" against incoming "14" is ignored,
        /// but loaded rate "17" against incoming "16" returns DIRTY_FORM. arrIncData must have been
        /// filled by InputValidation first.
        /// </summary>
        private int StartDirtyValidator()
        {
            for (int i = 0; i < arrLoadedData.Length; i++)
            {
                if (arrLoadedData[i] != arrIncData[i])
                {
                    if (arrLoadedData[i] != MESSAGES.QUAL_CUSTOM.ToString("D") && arrIncData[i] != MESSAGES.QUAL_CUSTOM.ToString("D"))
                        return AdjustMic.DIRTY_FORM;
                }
            }
            return AdjustMic.NO_ERROR;
        }

        /// <summary>
        /// Rebuilds the MicrophoneSettings node from arrIncData. Volume is written as it is, and
        /// the other values are turned back from MESSAGES numbers into labels. Exceptions
        /// propagate; otherwise the result is always NO_ERROR.
        /// </summary>
        private int SaveData()
        {
            this.CloseSettingsFile();

            XmlDocument doc = new XmlDocument();
            doc.Load(this.strGlobalSettingsFile);

            System.Text.StringBuilder strWrite = new System.Text.StringBuilder();
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Indent = true;
            xmlWriterSettings.IndentChars = "   ";
            // Fragment conformance lets the writer emit five sibling elements with no single root.
            xmlWriterSettings.ConformanceLevel = ConformanceLevel.Fragment;
            XmlWriter xmlWriter = XmlWriter.Create(strWrite, xmlWriterSettings);

            xmlWriter.WriteElementString("Volume", arrIncData[(int)AdjustMic.DATA_TYPE.VOLUME]);
            // A number with no label in the map writes an empty element. The next LoadAllData then
            // fails the dictionary lookup and resets to defaults.
            xmlWriter.WriteElementString("Preset", this.GetGlobalHardcodedValue(arrIncData[(int)AdjustMic.DATA_TYPE.PRESET]));
            xmlWriter.WriteElementString("SamplingRate", this.GetGlobalHardcodedValue(arrIncData[(int)AdjustMic.DATA_TYPE.SAMPLING]));
            xmlWriter.WriteElementString("SampleSize", this.GetGlobalHardcodedValue(arrIncData[(int)AdjustMic.DATA_TYPE.BITS]));
            xmlWriter.WriteElementString("Channels", this.GetGlobalHardcodedValue(arrIncData[(int)AdjustMic.DATA_TYPE.CHANNELS]));
            xmlWriter.Flush();
            xmlWriter.Close();
            xmlWriter = null;

            XmlNode node = doc.SelectSingleNode("//MicrophoneSettings");
            // Setting InnerXml replaces every child of the node, so any other elements under
            // MicrophoneSettings are dropped.
            node.InnerXml = strWrite.ToString();

            doc.Save(this.strGlobalSettingsFile);

            return NO_ERROR;
        }

        /// <summary>
        /// Linear reverse lookup that returns the first label whose number matches, or "" when none
        /// does. The constructor gives each label a distinct number, so at most one can match.
        /// </summary>
        private string GetGlobalHardcodedValue(string strMsgNum)
        {
            Dictionary<string, string>.Enumerator dctEnum = dctGlobalSettingValues.GetEnumerator();
            while (dctEnum.MoveNext())
            {
                if (dctEnum.Current.Value == strMsgNum)
                    return dctEnum.Current.Key;
            }
            return "";
        }

        /// <summary>
        /// Returns an empty string for every code.
        /// </summary>
        private string GetErrorMsg(int intErrorCode)
        {
            return "";
        }

        /// <summary>
        /// Checks support by actually recording. Temp .wav files are cleared, then a recording
        /// starts with arrIncData's rate, bits and channels. If it starts, the result is
        /// UNSUPPORTED_SETTINGS (2) when the recorder reports it fell back to defaults, and
        /// NO_ERROR otherwise. If StartRecord returns false, the result stays NO_ERROR. Temp files
        /// are cleared again afterwards.
        /// </summary>
        private int StartValidator()
        {
            int returnValue = NO_ERROR;
            bool txtPresetFirstTimeSupportError = false;
            bool txtPresetClickSupportError = false;

            this.DeleteAllTempWavFiles();

            // Next(999) yields 0 to 998, so names run from test-record0.wav to test-record998.wav.
            this.tempFile = Constants.TEMP_DIR + System.IO.Path.DirectorySeparatorChar + "test-record" + new Random().Next(999).ToString() + ".wav";
            if (Recording.StartRecord(this.tempFile, (int)this.GetChannFromMSG((MESSAGES)int.Parse(arrIncData[(int)AdjustMic.DATA_TYPE.CHANNELS])), (int)this.GetBitsFromMSG((MESSAGES)int.Parse(arrIncData[(int)AdjustMic.DATA_TYPE.BITS])), (int)this.GetSamplingFromMSG((MESSAGES)int.Parse(arrIncData[(int)AdjustMic.DATA_TYPE.SAMPLING])), txtPresetFirstTimeSupportError, txtPresetClickSupportError))
            {
                returnValue = Recording.bWereSettingsDefaulted ? UNSUPPORTED_SETTINGS : NO_ERROR;

                Recording.StopRecording();
                Recording.CloseAllFiles();
            }

            this.DeleteAllTempWavFiles();
            return returnValue;
        }

        /// <summary>
        /// Stores the movie's values in DATA_TYPE order. Example: rate "17", bits "19", chan "21",
        /// vol "80", preset "13" become ["80","13","17","19","21"].
        /// </summary>
        private void InputValidation(string strRate, string strBits, string strChan, string strVol, string strPreset)
        {
            List<string> lstData = new List<string>();
            lstData.Add(strVol);
            lstData.Add(strPreset);
            lstData.Add(strRate);
            lstData.Add(strBits);
            lstData.Add(strChan);
            this.arrIncData = lstData.ToArray();
        }


        /// <summary>
        /// Loads first if arrLoadedData was not set by the constructor's load, then indexes by
        /// DATA_TYPE.
        /// </summary>
        private string GetData(AdjustMic.DATA_TYPE type)
        {
            if (this.arrLoadedData == null)
                this.LoadAllData();

            return this.arrLoadedData[(int)type];
        }

        /// <summary>
        /// Reads the five elements, then validates them inside the try. Volume must parse to an
        /// integer from 0 to 100, and every other label must be a key of dctGlobalSettingValues.
        /// Example: "CD", "44.100 KHz", "16 bits", "Stereo" become "13", "17", "19", "21". A
        /// missing element throws before the try and propagates to the caller.
        /// </summary>
        private Array LoadAllData()
        {
            List<string> lstData = new List<string>();

            XmlDocument doc = new XmlDocument();
            doc.Load(this.strGlobalSettingsFile);
            XmlNode node = doc.SelectSingleNode("//MicrophoneSettings");
            lstData.Add(node.SelectSingleNode("Volume").InnerText);
            lstData.Add(node.SelectSingleNode("Preset").InnerText);
            lstData.Add(node.SelectSingleNode("SamplingRate").InnerText);
            lstData.Add(node.SelectSingleNode("SampleSize").InnerText);
            lstData.Add(node.SelectSingleNode("Channels").InnerText);

            try
            {
                int intVol = int.Parse(lstData[(int)AdjustMic.DATA_TYPE.VOLUME]);
                if (intVol < 0 || 100 < intVol)
                    throw new System.Exception();

                // An unknown label throws KeyNotFoundException, which the catch below treats like
                // a bad volume.
                lstData[(int)AdjustMic.DATA_TYPE.PRESET] = dctGlobalSettingValues[lstData[(int)AdjustMic.DATA_TYPE.PRESET]];
                lstData[(int)AdjustMic.DATA_TYPE.SAMPLING] = dctGlobalSettingValues[lstData[(int)AdjustMic.DATA_TYPE.SAMPLING]];
                lstData[(int)AdjustMic.DATA_TYPE.BITS] = dctGlobalSettingValues[lstData[(int)AdjustMic.DATA_TYPE.BITS]];
                lstData[(int)AdjustMic.DATA_TYPE.CHANNELS] = dctGlobalSettingValues[lstData[(int)AdjustMic.DATA_TYPE.CHANNELS]];  
            }
            catch (System.Exception e)
            {
                // After the message, defaults are written through SaveData and the file is read
                // again. The defaults map to labels the dictionary knows, so the recursive load
                // finds valid data. arrIncData is overwritten in the process.
                MessageBox.Show(this, Globals.LANGUAGELOADER.GetMessageValue("MicSettingsCorrupted"), Constants.FULLPRODUCTNAME, MessageBoxButtons.OK);

                // reset settings to default.  In this case, CD, 44.1k, 16 bits, Stereo, 50 volume
                List<string> lstNewSettings = new List<string>();
                lstNewSettings.Add("50");   // Volume
                lstNewSettings.Add(((int)MESSAGES.QUAL_CD).ToString());       // CD
                lstNewSettings.Add(((int)MESSAGES.SAMPLING_44).ToString());   // 44.1k
                lstNewSettings.Add(((int)MESSAGES.BITS_16).ToString());       // 16 bits
                lstNewSettings.Add(((int)MESSAGES.CHAN_STEREO).ToString());   // Stereo

                this.arrIncData = lstNewSettings.ToArray();
                this.SaveData();

                return LoadAllData();
            }

            this.arrLoadedData = lstData.ToArray();

            return this.arrLoadedData;
        }

        /// <summary>
        /// The first tick comes after 1 ms with Tag false and just plays the file. It also sets the
        /// interval to the replay period, so each later tick stops the previous preview and plays
        /// again. Example: a 2.4 s recording gives 3400, so the file replays every 3.4 s.
        /// </summary>
        private void tmrPlaybacker_Tick(object sender, EventArgs e)
        {
            tmrPlaybacker.Interval = (int)Math.Ceiling(this.dblRecordedTime);
            if ((bool)tmrPlaybacker.Tag)
                Recording.StopPreview(true);

            Recording.PlayPrevFile();
            tmrPlaybacker.Tag = true;
        }

        /// <summary>
        /// Stops the replay loop and the preview, closes the media, deletes the recording while
        /// ignoring errors, and returns to DONE.
        /// </summary>
        private void StopPlayback()
        {
            this.tmrPlaybacker.Stop();
            this.tmrPlaybacker.Enabled = false;

            Recording.StopPreview(true);
            Recording.ClosePrevMedia();
            try
            {
                if (File.Exists(tempFile))
                    File.Delete(tempFile);
            }
            catch (System.Exception)
            {
            }

            recordingState = REC_STATE.DONE;
            return;
        }

        /// <summary>
        /// Must follow StartRecording, which set tempFile and dtRecordTime. The time elapsed since
        /// then, plus one second, becomes the replay period.
        /// </summary>
        private void StopRecordingStartPlayback()
        {
            Recording.StopRecording();

            Recording.LoadPreview(tempFile);

            dblRecordedTime = (DateTime.Now - this.dtRecordTime).TotalMilliseconds;
            dblRecordedTime += 1000; // pause for 1 sec

            // A new timer is created on each call, with Tag false so its first tick does not stop
            // a preview.
            tmrPlaybacker = new System.Windows.Forms.Timer();
            tmrPlaybacker.Enabled = true;
            tmrPlaybacker.Tick += new System.EventHandler(tmrPlaybacker_Tick);
            tmrPlaybacker.Interval = 1;
            tmrPlaybacker.Tag = false;
            this.tmrPlaybacker.Start();

            recordingState = REC_STATE.PLAYING;
        }

        /// <summary>
        /// With bTestOnly set, the state is left unchanged and the file is deleted right after the
        /// check.
        /// </summary>
        private bool StartRecording(MESSAGES rate, MESSAGES bits, MESSAGES chan, bool bTestOnly)
        {
            if (!bTestOnly)
                this.recordingState = REC_STATE.RECORDING;

            this.dtRecordTime = DateTime.Now;
            bool txtPresetFirstTimeSupportError = false;
            bool txtPresetClickSupportError = false;

            // ensure that the file is brand new.  Sometimes the random number repeats
            bool bTryAgain = true;
            // Draws random names until one does not exist in TEMP_DIR.
            while (bTryAgain)
            {
                tempFile = Constants.TEMP_DIR + System.IO.Path.DirectorySeparatorChar + "test-record" + new Random().Next(999).ToString() + ".wav";
                if (!File.Exists(tempFile))
                    bTryAgain = false;
            }

            bool returnValue = Recording.StartRecord(tempFile, (int)GetChannFromMSG(chan), (int)GetBitsFromMSG(bits), (int)GetSamplingFromMSG(rate), txtPresetFirstTimeSupportError, txtPresetClickSupportError);
            if (bTestOnly)
            {
                // When the recorder fell back to defaults, a 250 ms one-shot timer tells the movie
                // to reload its values.
                if (Recording.bWereSettingsDefaulted)
                {
                    tmrUpdateSettings = new System.Windows.Forms.Timer();
                    tmrUpdateSettings.Enabled = true;
                    tmrUpdateSettings.Interval = 250;
                    tmrUpdateSettings.Tick += new System.EventHandler(tmrUpdateSettings_Tick);
                    tmrUpdateSettings.Start();
                }

                Recording.StopRecording();
                Recording.CloseAllFiles();

                try
                {
                    File.Delete(tempFile);
                }
                catch (System.Exception e)
                {
                    // Don't worry about it
                }

                // The test result is the defaulted flag: true means the requested settings were
                // not used.
                returnValue = Recording.bWereSettingsDefaulted;
            }

            // For a real recording this is StartRecord's result, and the file is kept for
            // playback.
            return returnValue;
        }

        /// <summary>
        /// One-shot: the timer is stopped and dropped before the movie's extReloadValues is called.
        /// </summary>
        private void tmrUpdateSettings_Tick(object sender, EventArgs e)
        {
            this.tmrUpdateSettings.Stop();
            this.tmrUpdateSettings.Enabled = false;
            tmrUpdateSettings = null;

            proxy.Call("extReloadValues");
        }

        /// <summary>
        /// Reports every combination as supported.
        /// </summary>
        private bool CheckIfSettingsAreSupported(MESSAGES rate, MESSAGES bits, MESSAGES chan)
        {
            bool returnValue = true;

            return returnValue;
        }

        /// <summary>
        /// Label numbers read from the AdjustMic label section, message numbers from the message
        /// table. Any other value yields "".
        /// </summary>
        private string GetMsg(MESSAGES msg)
        {
            switch (msg)
            {
                case MESSAGES.PRESET:
                    return Globals.LANGUAGELOADER.GetLabelValue("AdjustMic", "lblPreset");
                case MESSAGES.SAMPLING_RATE:
                    return Globals.LANGUAGELOADER.GetLabelValue("AdjustMic", "lblSamplingRate");
                case MESSAGES.SAMPLE_SIZE:
                    return Globals.LANGUAGELOADER.GetLabelValue("AdjustMic", "lblBitSize");
                case MESSAGES.CHANNELS:
                    return Globals.LANGUAGELOADER.GetLabelValue("AdjustMic", "lblChannels");
                case MESSAGES.VOLUME:
                    return Globals.LANGUAGELOADER.GetLabelValue("AdjustMic", "lblVolume");
                case MESSAGES.CANCEL:
                    return Globals.LANGUAGELOADER.GetLabelValue("AdjustMic", "lblCancel");
                case MESSAGES.DONE:
                    return Globals.LANGUAGELOADER.GetLabelValue("AdjustMic", "lblDone");
                case MESSAGES.TRY_RECORDING:
                    return Globals.LANGUAGELOADER.GetLabelValue("AdjustMic", "lblTryRec");
                case MESSAGES.STOP_RECORDING_AND_PLAYBACK:
                    return Globals.LANGUAGELOADER.GetLabelValue("AdjustMic", "lblStopRec");
                case MESSAGES.STOP_PLAYBACK:
                    return Globals.LANGUAGELOADER.GetLabelValue("AdjustMic", "lblStopPlay");
                case MESSAGES.QUAL_TELEPHONE:
                    return Globals.LANGUAGELOADER.GetLabelValue("AdjustMic", "lblQualTel");
                case MESSAGES.QUAL_RADIO:
                    return Globals.LANGUAGELOADER.GetLabelValue("AdjustMic", "lblQualRad");
                case MESSAGES.QUAL_CD:
                    return Globals.LANGUAGELOADER.GetLabelValue("AdjustMic", "lblQualCD");
                case MESSAGES.QUAL_CUSTOM:
                    return Globals.LANGUAGELOADER.GetLabelValue("AdjustMic", "lblQualCustom");
                case MESSAGES.SAMPLING_11:
                    return Globals.LANGUAGELOADER.GetLabelValue("AdjustMic", "lblSamp11");
                case MESSAGES.SAMPLING_22:
                    return Globals.LANGUAGELOADER.GetLabelValue("AdjustMic", "lblSamp22");
                case MESSAGES.SAMPLING_44:
                    return Globals.LANGUAGELOADER.GetLabelValue("AdjustMic", "lblSamp44");
                case MESSAGES.BITS_8:
                    return Globals.LANGUAGELOADER.GetLabelValue("AdjustMic", "lblBits8");
                case MESSAGES.BITS_16:
                    return Globals.LANGUAGELOADER.GetLabelValue("AdjustMic", "lblBits16");
                case MESSAGES.CHAN_MONO:
                    return Globals.LANGUAGELOADER.GetLabelValue("AdjustMic", "lblChanMono");
                case MESSAGES.CHAN_STEREO:
                    return Globals.LANGUAGELOADER.GetLabelValue("AdjustMic", "lblChanStereo");
                case MESSAGES.FORM_HEADER:
                    return Globals.LANGUAGELOADER.GetLabelValue("AdjustMic", "lblFormHeader");
                case MESSAGES.MIC_DISABLED_ADMIN:
                    return Globals.LANGUAGELOADER.GetMessageValue("MicDisabledByAdmin");
                case MESSAGES.MIC_DISABLED_FLASH:
                    return Globals.LANGUAGELOADER.GetMessageValue("MicDisabledByFlash");
                case MESSAGES.MIC_WARN_OFF:
                    return Globals.LANGUAGELOADER.GetMessageValue("MicWasTurnedOff");
                case MESSAGES.SETTINGS_NOT_SUPPORTED:
                    return Globals.LANGUAGELOADER.GetMessageValue("MicSettingsNotSupported");
                case MESSAGES.SETTINGS_NOT_SUPPORTED_READJUSTED:
                    return Globals.LANGUAGELOADER.GetMessageValue("MicSettingsNotSupportedReadjusted");
                case MESSAGES.DIRTY_FORM:
                    return Globals.LANGUAGELOADER.GetMessageValue("UnsavedChanges");
                default:
                    return "";
            }
        }
        /// <summary>
        /// Any value other than SAMPLING_11 or SAMPLING_22 maps to 44100 Hz, including numbers that
        /// are not rates.
        /// </summary>
        private int GetSamplingFromMSG(MESSAGES rate)
        {
            if (rate == MESSAGES.SAMPLING_11)
                return 11025;
            else if (rate == MESSAGES.SAMPLING_22)
                return 22050;
            else
                return 44100;
        }

        /// <summary>
        /// Only BITS_8 gives 8; any other value gives 16.
        /// </summary>
        private short GetBitsFromMSG(MESSAGES bits)
        {
            if (bits == MESSAGES.BITS_8)
                return 8;
            else
                return 16;
        }

        /// <summary>
        /// Only CHAN_MONO gives one channel; any other value gives two.
        /// </summary>
        private short GetChannFromMSG(MESSAGES chann)
        {
            if (chann == MESSAGES.CHAN_MONO)
                return 1;
            else
                return 2;
        }

        /// <summary>
        /// Deletes every .wav in TEMP_DIR and skips any file whose delete throws, such as one still
        /// open.
        /// </summary>
        private void DeleteAllTempWavFiles()
        {
            string[] strWaveFiles = Directory.GetFiles(Constants.TEMP_DIR, "*.wav");
            for (int i = 0; i < strWaveFiles.Length; i++)
            {
                try
                {
                    File.Delete(strWaveFiles[i]);
                }
                catch (System.Exception ex)
                {
                    // Don't care it didn't get deleted
                }
            }
        }

    }
}
