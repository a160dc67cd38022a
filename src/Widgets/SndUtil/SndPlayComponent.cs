/*
 * Wraps a native sound library behind a managed class for playing, recording, scanning and
 * gain-processing audio files. The constructor hands the native side a function pointer to Notify
 * and sets the starting play parameters. Commands go out either as direct SndUtilImport calls or
 * as small JSON-style strings under the play_param key. Progress comes back through Notify, which
 * turns each notification type into one of the public events. Notify also keeps a recording flag
 * and gathers waveform points between the start and end of a scan, then hands the gathered list to
 * ScanEnded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace RALLAREN.Core.Widgets.SndUtil
{
    public class SndPlayComponent
    {

        #region DllImports
        [DllImport("kernel32.dll")]
        private static extern int GetCurrentThreadId();

        [DllImport("user32")]
        public static extern int PostThreadMessage(int idThread, int msg, int wParam, int lParam) ;

        [DllImport("user32")]
        public static extern int GetMessage(out MSG lpMsg, int hwnd, int wMsgFilterMin, int wMsgFilterMax);

        #endregion

        #region Delegate defines
        public struct POINTAPI
        {
            public int x;
            public int y;
        }
        /// <summary>
        /// Sequential managed copy of the Win32 message record, filled in by GetMessage, so its
        /// field order must stay as declared.
        /// </summary>
        public struct MSG
        {
            public int hwnd;
            public int message;
            public int wParam;
            public int lParam;
            public int time;
            public POINTAPI pt;
        }
        #region public delegates (events)
        /// <summary>
        /// Raised once for each waveform notification that arrives while recording, with only that
        /// notification's parsed points.
        /// </summary>
        public delegate void RecordingWaveFormDelegate(List<short> samplePoints);
        public event RecordingWaveFormDelegate RecordingWaveForm;

        /// <summary>
        /// Receives the _samplePoints field itself rather than a copy, so a handler that keeps the
        /// list will see it cleared when the next scan begins.
        /// </summary>
        public delegate void ScanEndedDelegate(List<short> samplePoints, IntPtr pUserData);
        public event ScanEndedDelegate ScanEnded;

        /// <summary>
        /// Raised with the parsed current-position text for every position notification except the
        /// "2" and "-2" stop markers.
        /// </summary>
        public delegate void PlayPositionChangedDelegate(float position);
        public event PlayPositionChangedDelegate PlayPositionChanged;

        ///player
        public delegate void SndDelegate(IntPtr pUserData);
        public event SndDelegate PlayEnded;
        public event SndDelegate Playing;
        public event SndDelegate Scanning;
        /// <summary>
        /// isFinish is true when the position notification text is "2" and false when it is "-2".
        /// </summary>
        public delegate void PlayStopDelegate(IntPtr pUserData, bool isFinish);
        public event PlayStopDelegate PlayStop;
        ///recorder
        public event SndDelegate RecordStarted;
        public event SndDelegate RecordEnded;
        /////autogain
        public event AutoGainEndDelegate AutoGainEnd;
        /// <summary>
        /// rtnCode is the agc_code number parsed from the notification text, or 0 when it cannot be
        /// found or parsed.
        /// </summary>
        public delegate void AutoGainEndDelegate(int rtnCode, IntPtr pUserData);
        public event AutoGainEndDelegate GainFileEnd;
        /// <summary>
        /// Unlike the other SndDelegate events, this one is raised with the notification's value
        /// pointer, not the user-data pointer.
        /// </summary>
        public event SndDelegate AudioCheckEnd;

        #endregion
        #endregion

        /// <summary>
        /// Separator between samples in waveform notification text, for example "12|-5|300".
        /// </summary>
        private const char SPLIT_WAVEFORMNOTIFY = '|';

        #region constants
        private const string SND_NOTIFYKEY = "notify";
        private const string SND_NOTIFY_WAVEFORM = "notify_waveform";
        private const string SND_MANUAL_CLOSE = "manual_close";
        private const string SND_RANGE_PLAY = "range_play";
        private const string SND_BEGINPOS = "beginpos";
        private const string SND_ENDPOS = "endpos";
        private const string SND_PAUSE = "pause";
        private const string SND_CONTINUE = "continue";
        private const string SND_PLAY_PARAM = "play_param";
        #endregion

        /// <summary>
        /// Kept as a field so the delegate stays reachable while native code holds the function
        /// pointer made from it; a collected delegate would leave that pointer invalid.
        /// </summary>
        private SndUtilImport.NotifyDel notifyHandle;


        /// <summary>
        /// Set by record-begin and cleared by record-end notifications; it decides whether waveform
        /// points are gathered or forwarded live.
        /// </summary>
        private bool _recording = false;
        private List<short> _samplePoints = new List<short>();

        public SndPlayComponent()
        {

            this.Initialize();
        }

        /// <summary>
        /// The callback is set up first, so the notifications switched on next have somewhere to
        /// go.
        /// </summary>
        private void Initialize()
        {
            notifyHandle = new SndUtilImport.NotifyDel(this.Notify);
            IntPtr pCallbackFunc = Marshal.GetFunctionPointerForDelegate(notifyHandle);
            // The callback address is sent as the decimal text of the pointer value.
            this.SetParam(SND_NOTIFYKEY, pCallbackFunc.ToString());
            this.SetParam("notify_curplaypos", "1");

            // Doubled braces are literal in string.Format, so this produces {"manual_close":"1"}.
            string value = string.Format("{{\"{0}\":\"{1}\"}}", SND_MANUAL_CLOSE, "1");
            this.SetParam(SND_PLAY_PARAM, value);
        }

        /// <summary>
        /// Reads return 0 when the reply text is not an integer, while a native failure makes
        /// GetParam throw.
        /// </summary>
        public int OutputVolume
        {
            get
            {
                int retInt = 0;
                string retStr = GetParam("get_playvol");
                int.TryParse(retStr, out retInt);
                return retInt;
            }
            set
            {
                this.SetParam("set_playvol", value.ToString());
            }
        }

        public int InputVolume
        {
            get
            {
                int retInt = 0;
                string retStr = GetParam("get_recvol");
                int.TryParse(retStr, out retInt);
                return retInt;
            }
            set
            {
                this.SetParam("set_recvol", value.ToString());
            }
        }

        /// <summary>
        /// The native SetParam reports success as 1, and any other result is turned into an
        /// exception.
        /// </summary>
        private void SetParam(string key, string value)
        {
            int lret = 0;
            lret = SndUtilImport.SetParam(key, value);
            if (lret != 1)
            {
                throw new Exception("SndUtilImport,SetParam Failed");
            }

        }

     
        /// <summary>
        /// pUserData is an unmanaged UTF-16 copy of the file name, passed as the native call's user
        /// data. fileLen starts at 0 and holds whatever the native call writes back.
        /// </summary>
        public void CheckRec(string fileName, out int fileLen)
        {
            int lRet = 0;
            fileLen = 0;
            IntPtr pUserData = Marshal.StringToHGlobalUni(fileName);
            lRet = SndUtilImport.Autogain(fileName, ref fileLen, pUserData);
            if (lRet != 1)
            {
                throw new Exception("SndUtilImport,sndAutogain Failed");
            }
        }

        /// <summary>
        /// fileLen goes in as 6000 by reference, and the caller gets the value the native call
        /// leaves in it.
        /// </summary>
        public void GainFile(string fileName, out int fileLen)
        {
            int lRet = 0;
            fileLen = 6000;
            IntPtr pUserData = (IntPtr)0;
            lRet = SndUtilImport.Gainfile(fileName, ref fileLen, pUserData);
            if (lRet != 1)
            {
                throw new Exception("SndUtilImport,sndGainfile Failed");
            }
        }
        /// <summary>
        /// Same pattern as GainFile, but fileLen starts at 10000.
        /// </summary>
        public void Audiocheck(string fileName, out int fileLen)
        {
            int lRet = 0;
            fileLen = 10000;
            IntPtr pUserData = IntPtr.Zero;
            lRet = SndUtilImport.Audiocheck(fileName, ref fileLen, pUserData);
            if (lRet != 1)
            {
                throw new Exception("SndUtilImport,Audiocheck Failed");
            }

        }

        /// <summary>
        /// Reads a value into an 8192-byte buffer. The native call reports len in characters, so
        /// len * 2 bytes are decoded as UTF-16, for example len 3 decodes 6 bytes. Success here is
        /// a return of 0, not the 1 that SetParam expects.
        /// </summary>
        private string GetParam( string key)
        {
            string sRet = string.Empty;
            int lret = 0;
            byte[] value = new byte[8192];

            int len = 0;
            lret = SndUtilImport.GetParam(key, value, ref len);

            sRet = Encoding.Unicode.GetString(value, 0, len * 2);

            if (lret != 0)
            {
                throw new Exception("SndUtilImport,GetParam Failed");
            }
            return sRet;
        }

        /// <summary>
        /// Sends the request text in the buffer itself, encoded as UTF-16. The native call may
        /// overwrite the buffer, and the whole buffer is then decoded and returned as the reply.
        /// </summary>
        private string GetParam(string key,  string value)
        {
            int lret = 0;
            byte[] bytes=new byte[8192];
            bytes= Encoding.Unicode.GetBytes(value);
            int len = 0;
            lret = SndUtilImport.GetParam(key, bytes, ref len);

            value = Encoding.Unicode.GetString(bytes);
            if (lret != 0)
            {
                throw new Exception("SndUtilImport,GetParam Failed");
            }
            return value;
        }

        /// <summary>
        /// The scan length reported by the native call is divided by 10, so 1234 becomes 123.4.
        /// Waveform points for the scan arrive later through Notify and ScanEnded.
        /// </summary>
        public float Scan(string fileName)
        {
            int fileLen = 0;
            int lret = 0;
            IntPtr pUserData = Marshal.StringToHGlobalUni(fileName);

            lret = SndUtilImport.Scanfile(fileName, ref fileLen, pUserData);
            if (lret != 1)
            {
                throw new System.Exception("SndUtilImport,Scanfile Failed");
            }
            return fileLen / 10f;
        }
        
        /// <summary>
        /// Integer division by 100 before the native call, so 2550 becomes 25 and any value below
        /// 100 becomes 0.
        /// </summary>
        public void Record(string fileName, int length)
        {
            int lret = 0;
            length /= 100;
            IntPtr pUserData = IntPtr.Zero;
            lret = SndUtilImport.Record(fileName, length, pUserData);
            if (lret != 1)
            {
                throw new Exception("SndUtilImport,Record Failed");
            }
        }

        /// <summary>
        /// Sends {"continue":"1"} as a query and returns 1 when the reply contains both "continue"
        /// and "1" anywhere in its text; they need not appear as a pair.
        /// </summary>
        public int ResumePlay()
        {
            string value = string.Empty;
            string locationValue = string.Format("{{\"{0}\":\"{1}\"}}", SND_CONTINUE, "1");
            value = GetParam(SND_PLAY_PARAM, locationValue);
            if (value.Contains(SND_CONTINUE) && value.Contains("1"))
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Throws on a native failure and also when the reported length is 0. Otherwise it returns
        /// the length the native call reported.
        /// </summary>
        public int Play(string fileName)
        {
            int fileLen = 0;
            int lret = 0;
            IntPtr pUserData = IntPtr.Zero;
            
            lret = SndUtilImport.Play(fileName, ref fileLen, pUserData);
            if (lret != 1 || fileLen==0)
            {
                throw new Exception("SndUtilImport,Play Failed");
            }
            return fileLen;
        }

        /// <summary>
        /// Calls the native SetParam directly rather than through the helper, with the same rule
        /// that only 1 means success, for example {"zoom":"4"} for rate 4.
        /// </summary>
        public void Zoom(int rate)
        {
            int lret = 0;
            string value = string.Format("{{\"{0}\":\"{1}\"}}", "zoom", rate);
            lret = SndUtilImport.SetParam(SND_PLAY_PARAM, value);
            if (lret != 1 )
            {
                throw new Exception("SndUtilImport,Zoomint Failed");
            }

        }
        /// <summary>
        /// Range play is set through play_param. Start 1.5 and end 3 give
        /// {"range_play":"1","beginpos":"1.5","endpos":"3"}, with the numbers formatted by the
        /// current culture.
        /// </summary>
        public void Play(float startPos, float endPos)
        {
            int lret = 0;
            string value = string.Format("{{\"{0}\":\"{1}\",\"{2}\":\"{3}\",\"{4}\":\"{5}\"}}", SND_RANGE_PLAY, "1", SND_BEGINPOS, startPos, SND_ENDPOS, endPos);


            lret = SndUtilImport.SetParam(SND_PLAY_PARAM, value);
            if (lret != 1)
            {
                throw new Exception("SndUtilImport,RangePlay Failed");
            }

        }

        public void Stop()
        {
            int lret = 0;
            lret = SndUtilImport.Stop();
            if (lret != 1)
            {
                throw new Exception("SndUtilImport,Stop Failed");
            }
        }
        /// <summary>
        /// Sends {"pause":"1"} and reports 1 when the reply contains both "pause" and "1", the same
        /// substring test as ResumePlay.
        /// </summary>
        public int Pause()
        {
            string sRet = string.Empty;
            string locationValue = string.Format("{{\"{0}\":\"{1}\"}}", SND_PAUSE, "1");
            sRet = GetParam(SND_PLAY_PARAM, locationValue);
            if (sRet.Contains(SND_PAUSE) && sRet.Contains("1"))
            {
                return 1;
            }
            return 0;
        }

        #region private methods

        /// <summary>
        /// native notification callback function
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="pUserdata"></param>
        private void Notify(SndUtilNotifyTypes key, IntPtr value, IntPtr pUserdata)
        {
            // The notification value is read as a UTF-16 string, whatever the key.
            string notifyText = Marshal.PtrToStringUni(value);
           

            switch (key)
            {
                case SndUtilNotifyTypes.kNID_SndWaveform:

                    // Outside recording, points pile up in _samplePoints for the current scan.
                    // While recording, each batch is parsed again and only passed to
                    // RecordingWaveForm.
                    if (!_recording)
                    {
                        _samplePoints.AddRange(this.ParseNotifyText4WaveForm(notifyText));
                    }
                    if (_recording && RecordingWaveForm != null)
                    {
                        RecordingWaveForm(this.ParseNotifyText4WaveForm(notifyText));
                    }

                    break;
                case SndUtilNotifyTypes.kNID_SndCurPlayPos:
                    // "2" and "-2" are stop markers, not positions. Any other text that parses as
                    // a float is reported as the position.
                    if (notifyText.Equals("2")) 
                    {
                        if (PlayStop != null)
                            this.PlayStop(pUserdata, true);
                    }
                    else if (notifyText.Equals("-2"))
                    {
                        if (PlayStop != null)
                            this.PlayStop(pUserdata, false);
                    }
                    else
                    {
                        if (null != PlayPositionChanged)
                        {
                        float position = 0;
                        if (float.TryParse(notifyText, out position))
                        {
                            this.PlayPositionChanged(position);
                        }
                    }
                    }
                    
                    break;
                case SndUtilNotifyTypes.kNID_SndPlayBegin:
                    if (this.Playing != null)
                    {
                        this.Playing(pUserdata);
                    }
                    break;
                case SndUtilNotifyTypes.kNID_SndPlayEnd:
                    if (this.PlayEnded != null)
                    {
                        this.PlayEnded(pUserdata);
                    }
                    break;
                case SndUtilNotifyTypes.kNID_SndRecordBegin://record start
                    // Waveform notifications are switched on and the flag is set before
                    // RecordStarted runs, so waveform data arriving after that is routed to
                    // RecordingWaveForm.
                    this.SetParam(SND_NOTIFY_WAVEFORM, "1");
                    _recording = true;
                    if (this.RecordStarted != null)
                    {
                        this.RecordStarted(pUserdata);
                    }
                    break;
                case SndUtilNotifyTypes.kNID_SndRecordEnd://record end
                    _recording = false;
                    if (this.RecordEnded != null)
                    {
                        this.RecordEnded(pUserdata);
                    }
                    break;
                case SndUtilNotifyTypes.kNID_SndScanfileBegin:
                    // The gathered points are cleared at each scan start, so ScanEnded only sees
                    // the current scan's samples.
                    this.SetParam(SND_NOTIFY_WAVEFORM, "1");
                    _samplePoints.Clear();

                    if (this.Scanning != null)
                    {
                        this.Scanning(pUserdata);
                    }
                    break;
                case SndUtilNotifyTypes.kNID_SndScanfileEnd:
                    // Waveform notifications are switched off before ScanEnded is raised.
                    this.SetParam(SND_NOTIFY_WAVEFORM, "0");
                    if (this.ScanEnded != null)
                    {
                        this.ScanEnded(this._samplePoints, pUserdata);
                    }
                    break;
                case SndUtilNotifyTypes.kNID_SndAutogainEnd:

                    
                    if (this.AutoGainEnd != null)
                    {
                        int lagc_code = 0;
                        string tmp=string.Empty;
                        try
                        {
                            // Takes the text after "agc_code", skips to the first ':' and cuts at
                            // the next ','. For example {"agc_code":3,"x":1} yields "3". A missing
                            // key or comma makes Substring throw, which is swallowed and leaves
                            // the code at 0.
                            int l = notifyText.IndexOf("agc_code");
                            tmp = notifyText.Substring(l);
                            l = tmp.IndexOf(":");
                            tmp = tmp.Substring(l+1);
                            l = tmp.IndexOf(",");
                            tmp = tmp.Substring(0, l);
                            int.TryParse(tmp, out lagc_code);
                        }
                        catch
                        { }
                        this.AutoGainEnd(lagc_code,pUserdata);
                    }
                    break;
                case SndUtilNotifyTypes.kNID_SndGainfileEnd:
                    if (this.GainFileEnd != null)
                    {
                        int lagc_code = 0;
                        string tmp = string.Empty;
                        try
                        {
                            // Same agc_code extraction as the AutoGainEnd case, with 0 as the
                            // fallback.
                            int l = notifyText.IndexOf("agc_code");
                            tmp = notifyText.Substring(l);
                            l = tmp.IndexOf(":");
                            tmp = tmp.Substring(l + 1);
                            l = tmp.IndexOf(",");
                            tmp = tmp.Substring(0, l);
                            int.TryParse(tmp, out lagc_code);
                        }
                        catch
                        { }
                        this.GainFileEnd(lagc_code, pUserdata);
                    }
                    break;
                case SndUtilNotifyTypes.kNID_SndAudiocheckBegin:
                    break;

                case SndUtilNotifyTypes.kNID_SndAudiocheckEnd:

                    if (this.AudioCheckEnd != null)
                    {
                        this.AudioCheckEnd(value);
                    }

                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// Splits on '|' and keeps only the parts that parse as short. For example "10|x|-3|" gives
        /// [10, -3], and values outside the short range are dropped.
        /// </summary>
        private List<short> ParseNotifyText4WaveForm(string notifyText)
        {
            List<short> rtn = new List<short>();
            string[] seprate = notifyText.Split(SPLIT_WAVEFORMNOTIFY);
            foreach (string value in seprate)
            {
                short s = 0;
                if (short.TryParse(value, out s))
                {
                    rtn.Add(s);
                }
            }
            return rtn;
        }

        #endregion
    }
}
