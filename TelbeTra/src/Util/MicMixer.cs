/*
 * Finds the mixer behind the default recording device through the Windows multimedia API (winmm),
 * finds the microphone source line and its volume control, and lets callers set the microphone
 * level or switch the recording multiplexer to the microphone. The constructor runs a fixed chain:
 * it opens the wave-in mapper briefly to learn a mixer id, opens a mixer handle with that id,
 * looks under the wave-in destination for the microphone line, and reads that line's volume
 * control. Each step reads fields that the step before it set. Every later call and every nested
 * MixerLine and MixerControl object shares that one handle. Failed native calls raise
 * MicException, except in the static format check, which returns false instead.
 */
using System;
using System.Runtime.InteropServices;

namespace TelbeTra.Util {
    /// <summary>
    /// Enables the changing of microphone levels
    /// </summary>
    public class MicMixer {
        /// <summary>
        /// Device id passed to waveInOpen so that the wave mapper picks the default input device
        /// instead of a fixed device number.
        /// </summary>
        const int WAVE_MAPPER = -1;
        private MixerLine mixlineMic;
        private MixerControl mixcontMicVolume;
        private MixerLine mixWaveIn;
        private MixerControl mixcontMUX;
        /// <summary>
        /// Mixer id returned by GetInputDeviceID and passed to mixerOpen in GetAudioMixer.
        /// </summary>
        private int intAudioInDevID;
        /// <summary>
        /// Handle opened by the constructor and used by every native mixer call in this class. Only
        /// the finalizer releases it, so the handle stays open until the object is
        /// garbage-collected.
        /// </summary>
        private IntPtr mHMixer = IntPtr.Zero;

        /// <summary>
        /// Creates a new mixer for the default audio input device
        /// </summary>
        public MicMixer() {
            // The order matters: GetAudioMixer opens by intAudioInDevID, GetMicrophoneInputMixer
            // queries mHMixer, and GetMicVolumeControl reads mixlineMic. If any step fails, the
            // constructor throws and no instance exists.
            intAudioInDevID = GetInputDeviceID();
            mHMixer = GetAudioMixer();
            mixlineMic = GetMicrophoneInputMixer();
            mixcontMicVolume = GetMicVolumeControl();
        }

        /// <summary>
        /// Releases the mixer handle
        /// </summary>
        ~MicMixer() {
            // The check skips mixerClose when the constructor threw before a handle was opened.
            if (mHMixer != IntPtr.Zero)
                mixerClose(mHMixer);
        }

        /// <summary>
        /// Sets mic as input device
        /// </summary>
        public void SetMicAsInput() {
            // GetMUXControl reads mixWaveIn.mId and mCControls, so the wave-in line must be
            // fetched first. Until this method runs, mixWaveIn and mixcontMUX stay null.
            mixWaveIn = GetWaveInInputMixer();
            mixcontMUX = GetMUXControl();
            mixcontMUX.SelectMicAsInput(mixlineMic.mId);
        }

        #region Get Mixers
        /// <summary>
        /// Reads the wave-in destination line by component type and wraps its native fields in a
        /// MixerLine bound to this mixer's handle.
        /// </summary>
        private MixerLine GetWaveInInputMixer() {
            MMErrors mmResult;
            MIXERLINE mxl;

            //We'll use the controls for every line that can be obtained from WaveIn component type
            mxl = new MIXERLINE();
            mxl.cbStruct = (uint)Marshal.SizeOf(mxl);
            mxl.dwComponentType = MIXERLINE_COMPONENTTYPE.DST_WAVEIN;
            mmResult = (MMErrors)mixerGetLineInfo(this.mHMixer, ref mxl, MIXER_GETLINEINFOF.COMPONENTTYPE);
            if (mmResult != MMErrors.MMSYSERR_NOERROR)
                throw new MicException(GetErrorDescription(mmResult));
            return (new MixerLine() {
                mMixer = this,
                mDirection = 1,
                mChannels = mxl.cChannels,
                mCControls = mxl.cControls,
                mConnections = mxl.cConnections,
                mFlag = mxl.fdwLine,
                mDestination = mxl.dwDestination,
                mName = mxl.szName,
                mId = mxl.dwLineID,
                mComponentType = mxl.dwComponentType,
                mSource = mxl.dwSource,
                mHMixer = this.mHMixer
            });
        }

        /// <summary>
        /// Returns the first MUX-type control on the wave-in line. If the line has no MUX control,
        /// or if its controls can't be read, it throws.
        /// </summary>
        private MixerControl GetMUXControl() {
            MMErrors mmResult;
            MIXERLINE mxl;
            IntPtr controls;
            MIXERLINECONTROLS mxlc;

            mxl = new MIXERLINE();
            mxl.cbStruct = (uint)Marshal.SizeOf(mxl);
            mxl.dwComponentType = MIXERLINE_COMPONENTTYPE.DST_WAVEIN;
            // This query only checks that the wave-in line still answers. The id and control count
            // used below come from mixWaveIn.
            mmResult = (MMErrors)mixerGetLineInfo(this.mHMixer, ref mxl, MIXER_GETLINEINFOF.COMPONENTTYPE);
            if (mmResult != MMErrors.MMSYSERR_NOERROR)
                throw new MicException(GetErrorDescription(mmResult));

            // The buffer holds one MIXERCONTROL per control on the line. It is laid out as an
            // array, and the loop below reads entry i at offset i times the struct size.
            controls = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MIXERCONTROL)) * (int)this.mixWaveIn.mCControls);
            try {
            mxlc = new MIXERLINECONTROLS();
            mxlc.cbStruct = (uint)Marshal.SizeOf(mxlc);
            mxlc.dwLineID = this.mixWaveIn.mId;
            mxlc.cControls = this.mixWaveIn.mCControls;
            mxlc.pamxctrl = controls;
            mxlc.cbmxctrl = (uint)Marshal.SizeOf(typeof(MIXERCONTROL));
            mmResult = (MMErrors)mixerGetLineControls(this.mHMixer, ref mxlc, 0);
            if (mmResult != MMErrors.MMSYSERR_NOERROR)
                throw new MicException("Recording control must have a MUX control");

            // The loop returns on the first MUX match. Fields are copied out into a managed
            // MixerControl, so freeing the native buffer in finally is fine even on the return
            // path.
            for (int i = 0; i < mxlc.cControls; i++) {
                MIXERCONTROL mxctrl = (MIXERCONTROL)Marshal.PtrToStructure(
                    controls + Marshal.SizeOf(typeof(MIXERCONTROL)) * i,
                    typeof(MIXERCONTROL));
                if (mxctrl.dwControlType == (uint)MIXERCONTROL_CONTROLTYPE.MUX) {
                    MixerControl mixctrl = new MixerControl();
                    mixctrl.mControlId = mxctrl.dwControlID;
                    mixctrl.mControlType = (MIXERCONTROL_CONTROLTYPE)mxctrl.dwControlType;
                    mixctrl.mControlFlag = (MIXERCONTROL_CONTROLFLAG)mxctrl.fdwControl;
                    mixctrl.mMultipleItems = mxctrl.cMultipleItems;
                    mixctrl.mName = mxctrl.szName;
                    mixctrl.mMinimum = mxctrl.Bounds.dwMinimum;
                    mixctrl.mMaximum = mxctrl.Bounds.dwMaximum;
                    mixctrl.mSteps = mxctrl.Metrics.cSteps;
                    mixctrl.mLine = this.mixWaveIn;
                    mixctrl.mHMixer = this.mHMixer;
                    return mixctrl;
                }
            }
            throw new MicException("Recording control must have a MUX control");
            } finally {
                Marshal.FreeHGlobal(controls);
            }
        }
        #endregion

        #region SetVolume
        /// <summary>
        /// Changes the volume of the microphone
        /// </summary>
        /// <param name="dblPercentage">0.0-1.0</param>
        public void ChangeMicRecordingVolume(double dblPercentage) {
            // Clamps the input to 0.0–1.0. For example, 1.4 becomes 1 and -0.2 becomes 0.
            if (dblPercentage > 1)
                dblPercentage = 1;
            else if (dblPercentage < 0)
                dblPercentage = 0;

            MMErrors mmResult;
            IntPtr controlDetails;
            uint dwDefaultChannelNumber;
            MIXERCONTROLDETAILS_UNSIGNED mxcdu;
            MIXERCONTROLDETAILS mxcd;

            // Starts from the line's channel count. A control flagged UNIFORM has one shared
            // value, so only one detail entry is read and written for it.
            dwDefaultChannelNumber = this.mixlineMic.mChannels;
            //If Mono sound card, then the channels will be either 1(mono) or 2(stereo)
            //but, the mic is of course mono! so we do have to use 2 for stereo privided by the flag
            if ((this.mixcontMicVolume.mControlFlag & MIXERCONTROL_CONTROLFLAG.UNIFORM) != 0)
                dwDefaultChannelNumber = 1;

            // The buffer holds one unsigned detail entry per channel. Current values are read into
            // it first, so channels the loop skips keep their levels when the whole buffer is
            // written back.
            controlDetails = Marshal.AllocHGlobal((int)(dwDefaultChannelNumber * Marshal.SizeOf(typeof(MIXERCONTROLDETAILS_UNSIGNED))));
            try {
            mxcd = new MIXERCONTROLDETAILS();
            mxcd.cbStruct = (uint)Marshal.SizeOf(mxcd);
            mxcd.dwControlID = this.mixcontMicVolume.mControlId;
            mxcd.cChannels = dwDefaultChannelNumber;
            mxcd.hwndOwner = IntPtr.Zero;
            mxcd.cbDetails = (uint)Marshal.SizeOf(typeof(MIXERCONTROLDETAILS_UNSIGNED));
            mxcd.paDetails = controlDetails;
            // The get call fills controlDetails with the current values for mxcd.cChannels
            // channels. The same mxcd is reused for the set call below.
            mmResult = (MMErrors)mixerGetControlDetails(mHMixer, ref mxcd, MIXER_SETCONTROLDETAILSFLAG.VALUE);
            if (mmResult != MMErrors.MMSYSERR_NOERROR)
                throw new MicException(GetErrorDescription(mmResult));

            mxcdu = (MIXERCONTROLDETAILS_UNSIGNED)Marshal.PtrToStructure(
                controlDetails, typeof(MIXERCONTROLDETAILS_UNSIGNED));

            //Set the value for every channel of the line, or only for the selected one
            for (int i = 0; i < dwDefaultChannelNumber; i++) {
                // With mChannel at Uniform, every channel is written. Otherwise only index
                // mChannel - 1 is written, so Left (1) maps to index 0 and Right (2) to index 1.
                if (this.mixlineMic.mChannel == MixerLine.Channel.Uniform ||
                    (int)this.mixlineMic.mChannel - 1 == i) {
                    unsafe {
                        // Steps the pointer four bytes per channel. The stored value is 65535
                        // times the percentage, truncated: 0.5 gives 32767.5, which becomes 32767.
                        // This block needs the project to allow unsafe code.
                        uint* detailsPtr = (uint*)((int*)controlDetails.ToPointer() + i);
                        (*detailsPtr) = (uint)(((double)65535) * dblPercentage);
                    }
                }
            }
            // Writes the whole buffer back, including untouched channels that still hold the
            // values just read.
            mmResult = (MMErrors)mixerSetControlDetails(this.mHMixer, ref mxcd, MIXER_SETCONTROLDETAILSFLAG.VALUE);
            if (mmResult != MMErrors.MMSYSERR_NOERROR)
                throw new MicException(GetErrorDescription(mmResult));
            } finally {
                Marshal.FreeHGlobal(controlDetails);
            }
        }
        #endregion

        /// <summary>
        /// Checks if format is supported
        /// </summary>
        /// <param name="shtChannels">Number of channels</param>
        /// <param name="intSamples">Samples</param>
        /// <param name="shtBits">Bits</param>
        /// <returns>True or false</returns>
        public static bool CheckIfFormatIsSupported(short shtChannels,
                                                    int intSamples,
                                                    short shtBits) {
            #region Open devices one by one
            // Builds a PCM format from the arguments. Block align is channels times whole bytes
            // per sample, and the byte rate is sample rate times block align. For example, 2
            // channels, 44100 Hz and 16 bits give a block align of 4 and 176400 bytes per second.
            // With integer division, 12 bits counts as 1 byte.
            WAVE_FORMAT wfx = WAVE_FORMAT.Empty;
            wfx.formatTag = WaveFormatTag.PCM;
            wfx.nChannels = shtChannels;
            wfx.nSamplesPerSec = intSamples;
            wfx.wBitsPerSample = shtBits;
            wfx.nBlockAlign = (short)(wfx.nChannels * (wfx.wBitsPerSample / 8));
            wfx.nAvgBytesPerSec = wfx.nSamplesPerSec * wfx.nBlockAlign;
            wfx.cbSize = 0;

            IntPtr mHWaveIn = IntPtr.Zero;
            IntPtr mHMixer = IntPtr.Zero;
            int _mixerId = -1;

            try {
                // The format counts as supported only if the wave mapper opens it, a mixer opens
                // on that wave-in handle, and a mixer id can be read. The first failure throws,
                // and the exception is turned into false.
                MMErrors mmResult = (MMErrors)waveInOpen(out mHWaveIn, WAVE_MAPPER, ref wfx,
                                                       IntPtr.Zero, IntPtr.Zero, 0);
                if (mmResult != MMErrors.MMSYSERR_NOERROR)
                    throw new MicException(GetErrorDescription(mmResult));

                mmResult = (MMErrors)mixerOpen(
                    out mHMixer, mHWaveIn.ToInt32(), IntPtr.Zero,
                    IntPtr.Zero, 0xA0000000);
                if (mmResult != MMErrors.MMSYSERR_NOERROR)
                    throw new MicException(GetErrorDescription(mmResult));

                mmResult = (MMErrors)mixerGetID(mHMixer, ref _mixerId, 0);
                if (mmResult != MMErrors.MMSYSERR_NOERROR)
                    throw new MicException(GetErrorDescription(mmResult));
            } catch (Exception) {
                // The finally block below still runs after this return, so any handle opened
                // before the failure gets closed.
                return (false);
            } finally {
                // Handles are closed whether the check passed or failed. Their only purpose is the
                // probe.
                if (mHMixer != IntPtr.Zero)
                    mixerClose(mHMixer);
                if (mHWaveIn != IntPtr.Zero)
                    waveInClose(mHWaveIn);
            }
            return (true);
            #endregion
        }

        #region Get ids
        /// <summary>
        /// Opens the wave mapper with a fixed 8000 Hz, mono, 8-bit PCM format, only to reach a
        /// mixer and read its id. Unlike the format check, this method lets a MicException reach
        /// the constructor.
        /// </summary>
        private int GetInputDeviceID() {
            WAVE_FORMAT wfx = WAVE_FORMAT.Empty;
            wfx.formatTag = WaveFormatTag.PCM;
            wfx.nChannels = 1;
            wfx.nSamplesPerSec = 8000;
            wfx.wBitsPerSample = 8;
            wfx.nBlockAlign = (short)(wfx.nChannels * (wfx.wBitsPerSample / 8));
            wfx.nAvgBytesPerSec = wfx.nSamplesPerSec * wfx.nBlockAlign;
            wfx.cbSize = 0;

            IntPtr mHWaveIn = IntPtr.Zero;
            IntPtr mHMixer = IntPtr.Zero;
            int _mixerId = -1;

            try {
                MMErrors mmResult = (MMErrors)waveInOpen(out mHWaveIn, WAVE_MAPPER, ref wfx,
                                                       IntPtr.Zero, IntPtr.Zero, 0);
                if (mmResult != MMErrors.MMSYSERR_NOERROR)
                    throw new MicException(GetErrorDescription(mmResult));

                // The open wave-in handle is passed as the mixer device argument, so the mixer
                // found is the one tied to the device the mapper chose.
                mmResult = (MMErrors)mixerOpen(
                    out mHMixer, mHWaveIn.ToInt32(), IntPtr.Zero,
                    IntPtr.Zero, 0xA0000000);
                if (mmResult != MMErrors.MMSYSERR_NOERROR)
                    throw new MicException(GetErrorDescription(mmResult));

                mmResult = (MMErrors)mixerGetID(mHMixer, ref _mixerId, 0);
                if (mmResult != MMErrors.MMSYSERR_NOERROR)
                    throw new MicException(GetErrorDescription(mmResult));
            } finally {
                if (mHMixer != IntPtr.Zero)
                    mixerClose(mHMixer);
                if (mHWaveIn != IntPtr.Zero)
                    waveInClose(mHWaveIn);
            }
            // Both handles are already closed here. Only the numeric id is kept, and GetAudioMixer
            // reopens a mixer from it.
            return (_mixerId);
        }

        /// <summary>
        /// Opens a long-lived mixer handle by id and stores it as mHMixer. The finalizer releases
        /// it.
        /// </summary>
        private IntPtr GetAudioMixer() {
            IntPtr pMixerHandle = IntPtr.Zero;
            MMErrors mmResult = (MMErrors)mixerOpen(out pMixerHandle, intAudioInDevID,
                                                    IntPtr.Zero, IntPtr.Zero, 0);
            if (mmResult != MMErrors.MMSYSERR_NOERROR)
                throw new MicException(GetErrorDescription(mmResult));
            return (pMixerHandle);
        }

        /// <summary>
        /// Walks every source connected to the wave-in destination. It returns the first one that
        /// is a microphone and has at least one control, and throws if none qualifies.
        /// </summary>
        private MixerLine GetMicrophoneInputMixer() {
            MMErrors mmResult;
            uint dwLineID = 0xFFFFFFFF;
            MIXERLINE mxl;

            mxl = new MIXERLINE();
            mxl.cbStruct = (uint)Marshal.SizeOf(mxl);
            mxl.dwComponentType = MIXERLINE_COMPONENTTYPE.DST_WAVEIN;

            mmResult = (MMErrors)mixerGetLineInfo(this.mHMixer, ref mxl,
                MIXER_GETLINEINFOF.COMPONENTTYPE);
            if (mmResult != MMErrors.MMSYSERR_NOERROR)
                throw new MicException(GetErrorDescription(mmResult));
            // This holds the destination index, not a line id. Every source query below must set
            // it again, because each query overwrites mxl.
            dwLineID = mxl.dwDestination;

            // The connection count is captured before the loop, because each SOURCE query
            // overwrites mxl.cConnections with the source's own value.
            int connections = (int)mxl.cConnections;
            for (int i = 0; i < connections; i++) {
                mxl.cbStruct = (uint)Marshal.SizeOf(mxl);
                mxl.dwDestination = dwLineID;
                mxl.dwSource = (uint)i;

                mmResult = (MMErrors)mixerGetLineInfo(this.mHMixer, ref mxl, MIXER_GETLINEINFOF.SOURCE);
                if (mmResult != MMErrors.MMSYSERR_NOERROR)
                    throw new MicException(GetErrorDescription(mmResult));

                // A microphone source with no controls is skipped, since GetMicVolumeControl needs
                // at least one control on the line.
                if (mxl.cControls != 0) {
                    if (mxl.dwComponentType == MIXERLINE_COMPONENTTYPE.SRC_MICROPHONE) {
                        return (new MixerLine() {
                            mMixer = this,
                            mChannels = mxl.cChannels,
                            mCControls = mxl.cControls,
                            mConnections = mxl.cConnections,
                            mFlag = mxl.fdwLine,
                            mDestination = dwLineID,
                            mName = mxl.szName,
                            mId = mxl.dwLineID,
                            mComponentType = mxl.dwComponentType,
                            mSource = mxl.dwSource,
                            mHMixer = this.mHMixer
                        });
                    }
                }
            }
            throw new MicException("No microphone was found");
        }

        /// <summary>
        /// Lists every control on the microphone line and returns the first one of VOLUME type,
        /// bound to mixlineMic and the shared handle. If no such control exists, it throws.
        /// </summary>
        private MixerControl GetMicVolumeControl() {
            MMErrors mmResult;
            IntPtr pmxctrl;
            MIXERLINECONTROLS mxlc;

            // A zero count would lead to a zero-size buffer and an empty control list, so it fails
            // early with the same message as a missing volume control.
            if (mixlineMic.mCControls == 0)
                throw new MicException("The mic should have a volume control");

            // The array is sized from the line's control count. The loop reads entry i at byte
            // offset i times sizeof(MIXERCONTROL).
            pmxctrl = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MIXERCONTROL)) * (int)mixlineMic.mCControls);
            try {
            mxlc = new MIXERLINECONTROLS();
            mxlc.cbStruct = (uint)Marshal.SizeOf(mxlc);
            mxlc.dwLineID = mixlineMic.mId;
            mxlc.cControls = this.mixlineMic.mCControls;
            mxlc.pamxctrl = pmxctrl;
            mxlc.cbmxctrl = (uint)Marshal.SizeOf(typeof(MIXERCONTROL));
            mmResult = (MMErrors)mixerGetLineControls(this.mHMixer, ref mxlc, 0);
            if (mmResult != MMErrors.MMSYSERR_NOERROR)
                throw new MicException("The mic should have a volume control");

            for (int i = 0; i < mxlc.cControls; i++) {
                MIXERCONTROL mxctrl = (MIXERCONTROL)Marshal.PtrToStructure(
                    pmxctrl + Marshal.SizeOf(typeof(MIXERCONTROL)) * i,
                    typeof(MIXERCONTROL));
                if (mxctrl.dwControlType == (uint)MIXERCONTROL_CONTROLTYPE.VOLUME) {
                    MixerControl mixerControl = new MixerControl {
                        mControlId = mxctrl.dwControlID,
                        mControlType = (MIXERCONTROL_CONTROLTYPE)mxctrl.dwControlType,
                        mControlFlag = (MIXERCONTROL_CONTROLFLAG)mxctrl.fdwControl,
                        mMultipleItems = mxctrl.cMultipleItems,
                        mName = mxctrl.szName,
                        mMinimum = mxctrl.Bounds.dwMinimum,
                        mMaximum = mxctrl.Bounds.dwMaximum,
                        mSteps = mxctrl.Metrics.cSteps,
                        mLine = mixlineMic,
                        mHMixer = this.mHMixer
                    };
                    return mixerControl;
                }
            }
            throw new MicException("The mic should have a volume control");
            } finally {
                // Runs on every exit path. The returned MixerControl holds copied values, so it
                // never points into this buffer.
                Marshal.FreeHGlobal(pmxctrl);
            }
        }
        #endregion

        #region Imports
        /// <summary>
        /// Wave-in and mixer open, close and id calls used by the device probes and the
        /// constructor.
        /// </summary>
        [DllImport("winmm.dll")]
        private static extern int waveInOpen(out IntPtr mHWaveIn, int uDeviceID, ref WAVE_FORMAT lpFormat, IntPtr dwCallback, IntPtr dwInstance, int dwFlags);
        [DllImport("winmm.dll")]
        private static extern int mixerGetID(IntPtr hmxobj, ref int mxId, int fdwId);
        [DllImport("winmm.dll")]
        private static extern int mixerOpen(out IntPtr phmx, int pMxId, IntPtr dwCallback, IntPtr dwInstance, uint fdwOpen);
        [DllImport("winmm.dll")]
        private static extern int mixerClose(IntPtr hmx);
        [DllImport("winmm.dll")]
        private static extern int waveInClose(IntPtr hwi);

        /// <summary>
        /// Unnumbered members take their declaration order, 0 to 4. That value is what
        /// mixerGetLineInfo receives, so the order must not change.
        /// </summary>
        private enum MIXER_GETLINEINFOF {
            DESTINATION,
            SOURCE,
            LINEID,
            COMPONENTTYPE,
            TARGETTYPE,
            QUERYMASK = 0x0F
        }

        private enum MIXER_SETCONTROLDETAILSFLAG {
            VALUE,
            CUSTOM,
            QUERYMASK = 0x0F,
            HMIXER = unchecked((int)0x80000000)
        }

        /// <summary>
        /// UNIFORM is tested in ChangeMicRecordingVolume to decide whether one shared value or one
        /// value per channel is read and written.
        /// </summary>
        private enum MIXERCONTROL_CONTROLFLAG : uint {
            UNIFORM = 0x00000001,
            MULTIPLE = 0x00000002,
            DISABLED = 0x80000000
        }
        [DllImport("winmm.dll")]
        private static extern int mixerGetLineInfo(IntPtr hmxobj, ref MIXERLINE pmxl, MIXER_GETLINEINFOF fdwInfo);
        [DllImport("winmm.dll")]
        private static extern int mixerSetControlDetails(IntPtr hmxobj, ref MIXERCONTROLDETAILS pmxcd, MIXER_SETCONTROLDETAILSFLAG fdwDetails);
        [DllImport("winmm.dll")]
        private static extern int mixerGetControlDetails(IntPtr hmxobj, ref MIXERCONTROLDETAILS pmxcd, MIXER_SETCONTROLDETAILSFLAG fdwDetailsmixer);

        /// <summary>
        /// Pack = 2 with a 64-character inline string matches the native list-text layout. dwParam1
        /// is compared to a line id in SelectMicAsInput.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct MIXERCONTROLDETAILS_LISTTEXT {
            public uint dwParam1;
            public uint dwParam2;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string szName;
        }
        #endregion
        #region MIXER_GETLINECONTROLS
        [DllImport("winmm.dll")]
        private static extern int mixerGetLineControls(IntPtr hmxobj, ref MIXERLINECONTROLS pmxlc, uint fdwControls);
        #endregion

        #region ERRORS
        /// <summary>
        /// Maps six known codes to text. Any other code, including unhandled mixer errors, gives an
        /// empty string, so the MicException thrown then carries an empty message.
        /// </summary>
        private static string GetErrorDescription(MMErrors errorCode) {
            string ErrorDescription = "";

            switch (errorCode) {
                case MMErrors.MMSYSERR_ALLOCATED:
                    ErrorDescription = "Specified resource is already allocated.";
                    break;
                case MMErrors.MMSYSERR_BADDEVICEID:
                    ErrorDescription = "Specified device identifier is out of range.";
                    break;
                case MMErrors.MMSYSERR_NODRIVER:
                    ErrorDescription = "No device driver is present.";
                    break;
                case MMErrors.MMSYSERR_NOMEM:
                    ErrorDescription = "Unable to allocate or lock memory.";
                    break;
                case MMErrors.WAVERR_BADFORMAT:
                    ErrorDescription = "Attempted to open with an unsupported waveform-audio format.";
                    break;
                case MMErrors.WAVERR_SYNC:
                    ErrorDescription = "The device is synchronous but waveOutOpen was called without using the WAVE_ALLOWSYNC flag.";
                    break;
            }
            return (ErrorDescription);
        }
        #endregion

        #region Mixer classes
        /// <summary>
        /// Managed copy of one native mixer control. It keeps the line and the mixer handle so it
        /// can call winmm on its own, as SelectMicAsInput does.
        /// </summary>
        private class MixerControl {
            public string mName;
            public MixerLine mLine;
            public uint mControlId;
            public MIXERCONTROL_CONTROLTYPE mControlType;
            public MIXERCONTROL_CONTROLFLAG mControlFlag;
            public uint mMultipleItems;
            public uint mMinimum;
            public uint mMaximum;
            public uint mSteps;
            public IntPtr mHMixer;

            public MixerControl() {
            }

            /// <summary>
            /// Selects the given source line as the only active input of this MUX control
            /// </summary>
            /// <param name="inputID">Line id of the input to select</param>
            public void SelectMicAsInput(uint inputID) {
                // Both buffers start as zero, so finally frees only what was actually allocated
                // before a failure.
                IntPtr listTexts = IntPtr.Zero;
                IntPtr selections = IntPtr.Zero;
                MMErrors mmResult;

                try {
                    MIXERCONTROLDETAILS mxcdText = new MIXERCONTROLDETAILS();
                    // One list-text entry per MUX item. Each entry's dwParam1 identifies the
                    // source line that the item selects.
                    listTexts = Marshal.AllocHGlobal((int)(mMultipleItems * Marshal.SizeOf(typeof(MIXERCONTROLDETAILS_LISTTEXT))));
                    mxcdText.cbStruct = (uint)Marshal.SizeOf(mxcdText);
                    mxcdText.dwControlID = mControlId;
                    mxcdText.cChannels = 1;
                    mxcdText.cMultipleItems = mMultipleItems;
                    mxcdText.cbDetails = (uint)Marshal.SizeOf(typeof(MIXERCONTROLDETAILS_LISTTEXT));
                    mxcdText.paDetails = listTexts;
                    mmResult = (MMErrors)mixerGetControlDetails(mHMixer, ref mxcdText, MIXER_SETCONTROLDETAILSFLAG.CUSTOM);
                    if (mmResult != MMErrors.MMSYSERR_NOERROR)
                        throw new MicException("Error getting mixer control details.");

                    // The second buffer holds one four-byte boolean per item. The current
                    // selection state is read into it before any entry is changed.
                    MIXERCONTROLDETAILS mxcdSelect = new MIXERCONTROLDETAILS();
                    selections = Marshal.AllocHGlobal((int)(mMultipleItems * Marshal.SizeOf(typeof(MIXERCONTROLDETAILS_BOOLEAN))));
                    mxcdSelect.cbStruct = (uint)Marshal.SizeOf(mxcdSelect);
                    mxcdSelect.dwControlID = mControlId;
                    mxcdSelect.cChannels = 1;
                    mxcdSelect.cMultipleItems = mMultipleItems;
                    mxcdSelect.cbDetails = (uint)Marshal.SizeOf(typeof(MIXERCONTROLDETAILS_BOOLEAN));
                    mxcdSelect.paDetails = selections;
                    mmResult = (MMErrors)mixerGetControlDetails(mHMixer, ref mxcdSelect, MIXER_SETCONTROLDETAILSFLAG.HMIXER);
                    if (mmResult != MMErrors.MMSYSERR_NOERROR)
                        throw new MicException("Error getting mixer control details.");

                    //Select the requested input and deselect all others
                    for (uint i = 0; i < mxcdSelect.cMultipleItems; i++) {
                        MIXERCONTROLDETAILS_LISTTEXT listText = (MIXERCONTROLDETAILS_LISTTEXT)Marshal.PtrToStructure(
                            listTexts + (int)(Marshal.SizeOf(typeof(MIXERCONTROLDETAILS_LISTTEXT)) * i),
                            typeof(MIXERCONTROLDETAILS_LISTTEXT));
                        // Writes 1 only for the item whose dwParam1 equals inputID and 0 for every
                        // other item, so the multiplexer ends up with a single active input. If no
                        // item matches, all entries become 0. The stride of 4 matches the single
                        // uint in MIXERCONTROLDETAILS_BOOLEAN.
                        Marshal.WriteInt32(selections, (int)(i * 4), listText.dwParam1 == inputID ? 1 : 0);
                    }

                    // The set call reuses mxcdSelect, so it writes the whole selection array built
                    // by the loop.
                    mmResult = (MMErrors)mixerSetControlDetails(mHMixer, ref mxcdSelect, MIXER_SETCONTROLDETAILSFLAG.VALUE);
                    if (mmResult != MMErrors.MMSYSERR_NOERROR)
                        throw new MicException("Error getting mixer control details.");
                } finally {
                    if (listTexts != IntPtr.Zero)
                        Marshal.FreeHGlobal(listTexts);
                    if (selections != IntPtr.Zero)
                        Marshal.FreeHGlobal(selections);
                }
            }

            /// <summary>
            /// One uint field with Pack = 2 makes each entry four bytes, the stride used by
            /// WriteInt32 above.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 2)]
            public struct MIXERCONTROLDETAILS_BOOLEAN {
                private uint fValue;
            }
        }

        /// <summary>
        /// Managed copy of one mixer line's native fields, plus the shared handle and the owning
        /// MicMixer.
        /// </summary>
        private class MixerLine {
            public string mName;
            public Channel mChannel;
            public uint mChannels;
            public uint mConnections;
            public uint mCControls;
            public MIXERLINE_COMPONENTTYPE mComponentType;
            public uint mFlag;
            public uint mId;
            public uint mSource;
            public uint mDestination;
            public IntPtr mHMixer;
            public MicMixer mMixer;
            public int mDirection = 1;

            /// <summary>
            /// The defaults mark an unset line: empty name, component type -1, id with all bits
            /// set, and Uniform channel. Lines built in this class don't set mChannel, so volume
            /// changes reach every channel.
            /// </summary>
            public MixerLine() {
                mName = "";
                mComponentType = unchecked((MIXERLINE_COMPONENTTYPE)(-1));
                mChannel = Channel.Uniform;
                mId = 0xFFFFFFFF;
            }

            /// <summary>
            /// Uniform (0) means all channels. Left and Channel_1 share the value 1, and Right and
            /// Channel_2 share 2. ChangeMicRecordingVolume turns value n into channel index n - 1.
            /// </summary>
            public enum Channel {
                Uniform = 0,
                Left = 1,
                Right = 2,
                Channel_1 = 1,
                Channel_2 = 2,
                Channel_3 = 3,
                Channel_4 = 4
            }
        }
        #endregion
    }
}
