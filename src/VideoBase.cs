/*
 * Wraps one configured camera device in a Windows Forms control. Initialize reads the device's
 * settings, loads the video, player, analysis, strategy, script and alarm parts by reflection, and
 * wires their callbacks back to this control. Decoded frames from the player go to an optional
 * display control and to the analysis strategy, whose begin, alarm and end events build an alarm
 * group that is raised to subscribers and then written out. Recording, pan, tilt, zoom and angle
 * commands pass guard checks on login and open state before reaching the video part. Exact angle
 * commands travel as 7-byte frames over the 485 transfer, and the replies are parsed back into the
 * horizon and vertical fields. Initialize must run first, then LoginEncoder and OpenVideo, before
 * most commands work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using ImageProcessing;
using IPlayer;
using IVideo;
using IScript;
using IAlarm;
using IConfig;
using IAlarm.RegionFunction;
using VideoFile;
using VideoConfig;
using IAnalyze;

namespace Video
{
    /// <summary>
    /// Implements IVideoBase; the members in the IVideoBase region map each interface member onto
    /// the video part, the cruise script or the device settings.
    /// </summary>
    public class VideoBase : UserControl, IVideoBase
    {
        private IAnalyze.IAnalyze analyze;
        private IAnalyzeStrategy analyzeStrategy;
        private ICruiseAnalyzeScript cruise;

        /// <summary>
        /// Parts created by Initialize from configured assembly and type names. They stay null
        /// until it runs, so every member that uses them needs Initialize to have run first.
        /// </summary>
        private IVideoSDK video;
        private IPlayerSDK player;
        private IConfigInfo configInfo;
        private IAlarmWriter alarmWriter;

        /// <summary>
        /// Delegate fields behind the custom events below; the add and remove accessors lock on
        /// this instance while they change them.
        /// </summary>
        private EventHandler<EventArgsAlarmGroupInfo> alarm;
        private EventHandler<HorizonEventArgs> receiveHorizon;
        private EventHandler<VerticalEventArgs> receiveVertical;
        private EventHandler<VideoPaintEventArgs> videoPaint;

        private bool isInitialized;
        private string areaName;
        private string deviceName;

        /// <summary>
        /// Last speed passed to a pan or tilt command whose guard checks passed; exposed through
        /// PanTiltSpeed.
        /// </summary>
        private byte panTiltSpeed;
        /// <summary>
        /// Raw device angles in whole degrees, set from 485 replies in GetAngle or from successful
        /// GoHorizon and GoVertical sends. The horizon field is not yet corrected by revise; the
        /// Horizon property applies that correction.
        /// </summary>
        private short horizon;
        private short vertical;
        /// <summary>
        /// Offset in degrees from the "revise" setting. It is added when a horizontal target is
        /// sent and subtracted when Horizon is reported.
        /// </summary>
        private short revise;
        private uint longitude;
        private uint latitude;
        private uint high;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion

        /// <summary>
        /// Give subclasses access to the created parts; each is null before Initialize.
        /// </summary>
        protected IVideoSDK InnerVideo { get { return video; } }
        protected IPlayerSDK InnerPlayer { get { return player; } }
        protected IConfigInfo ConfigInfo { get { return configInfo; } }
        protected IAlarmWriter AlarmWriter { get { return alarmWriter; } }

        #region 私有成员
        private IContainer components = null;

        /// <summary>
        /// Reassembly buffer for one 7-byte 485 reply, plus the count of bytes already in it. Both
        /// persist across GetAngle calls, so a frame split over several callbacks is joined.
        /// </summary>
        byte[] message = new byte[7];
        int messageIndex = 0;

        /// <summary>
        /// Bitmap that decoded frames are converted into for DecodeShow. It is created on the first
        /// frame after DecodeShow is set, sized to that frame, and reused afterwards.
        /// </summary>
        private Bitmap decodeImage = null;
        /// <summary>
        /// Alarm group of the current analysis run and whether any alarm arrived in it. Both are
        /// set by the AnalyzeBegin handler and read by the alarm and end handlers.
        /// </summary>
        private EventArgsAlarmGroupInfo eventGroupInfo = null;
        private bool isAlarm = false;
        protected readonly Random random = new Random();
        private Control decodeShow = null;
        #endregion

        public VideoBase()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the area-to-devices map from the shared file configuration. It is static, so it
        /// can be called before any control exists to pick the names later passed to Initialize.
        /// </summary>
        public static Dictionary<string, List<string>> GetAreaDeviceList()
        {
            return FileConfigReader.SingleConfig.GetAreaDeviceList();
        }

        /// <summary>
        /// Takes the device's settings, creates its parts from the assemblies and types that they
        /// name and joins them. Returns true at once if already initialized.
        /// </summary>
        public bool Initialize(string areaName, string deviceName)
        {
            if (isInitialized)
                return true;

            this.areaName = areaName;
            this.deviceName = deviceName;
            // Settings are fetched before any part is created because CreatePart reads the
            // assembly and type names from configInfo.
            configInfo = FileConfigReader.SingleConfig.GetConfigInfo(areaName, deviceName);

            video = (IVideoSDK)CreatePart("videoassembly", "videotype");
            player = (IPlayerSDK)CreatePart("playerassembly", "playertype");
            analyze = (IAnalyze.IAnalyze)CreatePart("analyzeassembly", "analyzetype");
            analyzeStrategy = (IAnalyzeStrategy)CreatePart("strategyassembly", "strategytype");
            cruise = (ICruiseAnalyzeScript)CreatePart("scriptassembly", "scripttype");
            alarmWriter = (IAlarmWriter)CreatePart("alarmassembly", "alarmtype");

            // Parse throws on a missing or malformed value. Because isInitialized is set only at
            // the end, any exception here or in CreatePart leaves the control uninitialized, and a
            // later call starts over.
            revise = short.Parse(configInfo["revise"]);
            longitude = uint.Parse(configInfo["longitude"]);
            latitude = uint.Parse(configInfo["latitude"]);
            high = uint.Parse(configInfo["high"]);

            // The player's decode and paint callbacks feed DecodeCall and PaintCall, and the video
            // part drives the player. The strategy gets the analyzer and reports its runs to the
            // three handlers, and the script calls back into this control by method name and by
            // setting key.
            player.DecodeCallback = DecodeCall;
            player.PaintCallback = PaintCall;
            video.Player = player;
            analyzeStrategy.Analyze = analyze;
            analyzeStrategy.AnalyzeBegin += new EventHandler<EventArgsAnalyzeBegin>(analyzeStrategy_AnalyzeBegin);
            analyzeStrategy.AnalyzeAlarm += new EventHandler<EventArgsAnalyzeAlarm>(analyzeStrategy_AnalyzeAlarm);
            analyzeStrategy.AnalyzeEnd += new EventHandler<EventArgsAnalyzeEnd>(analyzeStrategy_AnalyzeEnd);
            cruise.CallFunction = CallFunction;
            cruise.CallParameter = CallParameter;

            isInitialized = true;
            return true;
        }

        /// <summary>
        /// Resolves the assembly setting against the application base directory, so a bare file
        /// name works; an absolute path in the setting is used as given, because Path.Combine
        /// returns it unchanged.
        /// </summary>
        private object CreatePart(string assemblyKey, string typeKey)
        {
            return CreateType(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configInfo[assemblyKey]), configInfo[typeKey]);
        }

        /// <summary>
        /// Reassembles 7-byte angle replies from the 485 transfer callback, which can deliver a
        /// reply in pieces or several replies at once; a complete frame starts with 0xff and carries
        /// the command in byte 3 and a big-endian value in bytes 4-5.
        /// </summary>
        private void GetAngle(byte[] data)
        {
            //消息读取与存放
            foreach (byte value in data)
            {
                //当消息缓冲区中应有至少一个消息时，为了防止出错，寻找一个标志位置0的字符开始
                if (messageIndex >= 7 || (messageIndex > 0 && message[0] != 0xff))
                    messageIndex = 0;

                // For example, bytes 0x12 then 0xff arriving on an empty buffer store 0x12 at
                // index 0. On the next byte the check sees message[0] != 0xff, resets the index
                // and stores 0xff at index 0, so stray bytes are dropped one at a time until a
                // start byte is found.
                message[messageIndex++] = value;

                //当消息缓冲区中至少应有一个消息是，进行操作
                if ((messageIndex >= 7) && message[0] == 0xff)
                {
                    ushort angle;
                    switch (message[3])
                    {
                        case 0x59: //水平角度操作中得到的返回值
                            // The value is in hundredths of a degree, and integer division drops
                            // the fraction. For example, data bytes 0x11, 0x94 give 0x1194 = 4500
                            // and a horizon of 45; 4599 would also give 45.
                            angle = BitConverter.ToUInt16(new byte[] { message[5], message[4] }, 0);
                            horizon = Convert.ToInt16(angle / 100);
                            if (receiveHorizon != null)
                                receiveHorizon(this, new HorizonEventArgs(horizon));
                            break;
                        case 0x5b://垂直角度操作中得到的返回值
                            angle = BitConverter.ToUInt16(new byte[] { message[5], message[4] }, 0);
                            // Readings below 18000 become negative angles, and those from 18000 up
                            // become positive angles counted back from 36000. So 1500 gives -15
                            // and 35000 gives 10, the inverse of the mapping GoVertical sends.
                            vertical = angle < 18000 ? Convert.ToInt16(-angle / 100) : Convert.ToInt16((36000 - angle) / 100);
                            if (receiveVertical != null)
                                receiveVertical(this, new VerticalEventArgs(vertical));
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Lets the cruise script invoke any public method of this control's runtime type by name,
        /// so a subclass's public methods are reachable too. A missing name, an ambiguous overload,
        /// wrong arguments or an exception thrown by the method all return null, the same as a void
        /// method or one that returns null.
        /// </summary>
        private object CallFunction(string name, params object[] parameters)
        {
            try
            {
                Type type = GetType();
                MethodInfo info = type.GetMethod(name);
                if (info != null)
                    return info.Invoke(this, parameters);
                else
                    return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gives the script read access to any setting of this device by key.
        /// </summary>
        private string CallParameter(string parameter)
        {
            return configInfo[parameter];
        }

        /// <summary>
        /// Called by the player for each decoded YV12 frame. When a display control is set, the
        /// frame is converted into decodeImage and the control is invalidated, so decodeShow_Paint
        /// draws it on the UI thread. Every frame also goes to the analysis strategy, whether or
        /// not it is displayed.
        /// </summary>
        private void DecodeCall(IntPtr buffer, int width, int height)
        {
            if (decodeShow != null)
            {
                if (decodeImage == null)
                    decodeImage = new Bitmap(width, height);
                YV12.DecodeYV12ToRGB(buffer, decodeImage);
                decodeShow.Invalidate();
            }
            analyzeStrategy.InputVideoStream(buffer, width, height);
        }

        /// <summary>
        /// Wraps the device context supplied by the player in a Graphics object for VideoPaint
        /// subscribers, and disposes it once they have drawn.
        /// </summary>
        private void PaintCall(IntPtr hDC)
        {
            using (Graphics graphics = Graphics.FromHdc(hDC))
                OnVideoPaint(new VideoPaintEventArgs(graphics));
        }

        /// <summary>
        /// Loads the assembly from the path and calls the type's public parameterless constructor.
        /// A missing file, an unknown type name or the lack of such a constructor all raise an
        /// exception here. It is rethrown as an ApplicationException whose message names the
        /// assembly and type and ends in "|Initialize", the same "text|method" form the guard
        /// checks use.
        /// </summary>
        private object CreateType(string assemblyFile, string typename)
        {
            try
            {
                Assembly assembly = Assembly.LoadFrom(assemblyFile);
                Type type = assembly.GetType(typename);
                ConstructorInfo info = type.GetConstructor(new Type[0]);
                return info.Invoke(null);
            }
            catch (Exception e)
            {
                throw new ApplicationException(string.Format("Load Assembly {0} Type {1} Failed!|Initialize", assemblyFile, typename), e);
            }
        }

        /// <summary>
        /// Forwards to the strategy's SyncAnalyzeStrategy, so Initialize must have run.
        /// </summary>
        public void AnalyzeStrategy()
        {
            analyzeStrategy.SyncAnalyzeStrategy();
        }

        /// <summary>
        /// Raises VideoPaint; it is virtual, so a subclass can draw before or after the
        /// subscribers.
        /// </summary>
        protected virtual void OnVideoPaint(VideoPaintEventArgs e)
        {
            if (videoPaint != null)
                videoPaint(this, e);
        }

        /// <summary>
        /// Guards shared by the command methods: true requires the state to be on and false
        /// requires it off. A mismatch throws InvalidOperationException with the calling method's
        /// name after the "|".
        /// </summary>
        private void CheckLogined(bool state, string function)
        {
            if (state && !video.IsLogined)
                throw new InvalidOperationException("User hasn't logined encoder!|" + function);
            if (!state && video.IsLogined)
                throw new InvalidOperationException("User has logined encoder!|" + function);
        }
        private void CheckOpened(bool state, string function)
        {
            if (state && !video.IsOpened)
                throw new InvalidOperationException("Video hasn't been opened!|" + function);
            if (!state && video.IsOpened)
                throw new InvalidOperationException("Video has been opened!|" + function);
        }
        private void CheckRecording(bool state, string function)
        {
            if (state && !video.IsRecording)
                throw new InvalidOperationException("Video recording hasn't been started!|" + function);
            if (!state && video.IsRecording)
                throw new InvalidOperationException("Video recording has been started!|" + function);
        }
        private void CheckTransfer485(bool state, string function)
        {
            if (state && !video.IsTransferOpened)
                throw new InvalidOperationException("Transfer 485 hasn't been opened!|" + function);
            if (!state && video.IsTransferOpened)
                throw new InvalidOperationException("Transfer 485 has been started!|" + function);
        }

        /// <summary>
        /// Starts a new alarm group for this analysis run, stamped with the current raw horizon and
        /// vertical fields rather than the revised Horizon property. A group left from an earlier
        /// run with no alarm is simply replaced.
        /// </summary>
        private void analyzeStrategy_AnalyzeBegin(object sender, EventArgsAnalyzeBegin e)
        {
            isAlarm = false;
            eventGroupInfo = new EventArgsAlarmGroupInfo(e.GroupID, areaName, deviceName, horizon, vertical, e.AnalyzeCount);
        }

        /// <summary>
        /// Adds each alarm to the current group, keyed by the alarm time in ticks, and raises Alarm
        /// with the whole group each time, so subscribers see it grow. An alarm that arrives with
        /// no group only sets isAlarm.
        /// </summary>
        private void analyzeStrategy_AnalyzeAlarm(object sender, EventArgsAnalyzeAlarm e)
        {
            isAlarm = true;
            if (eventGroupInfo != null)
            {
                eventGroupInfo.Add(e.AlarmTime.Ticks, new AlarmInfo(eventGroupInfo.GroupID, e.FrameIndex, e.AlarmFrame, e.AlarmTime, e.AlarmRegion, e.AlarmRegionType));
                if (alarm != null)
                    alarm(this, eventGroupInfo);
            }
        }

        /// <summary>
        /// Writes the group only if at least one alarm arrived during the run. It then drops the
        /// group, so a later alarm without a new begin is not added to a group already written.
        /// </summary>
        private void analyzeStrategy_AnalyzeEnd(object sender, EventArgsAnalyzeEnd e)
        {
            if (isAlarm && eventGroupInfo != null)
            {
                alarmWriter.Write(eventGroupInfo);
                eventGroupInfo = null;
            }
        }

        /// <summary>
        /// Accepts only the first non-null control and hooks its Paint event. Later assignments,
        /// including null, are ignored, so the display target cannot be swapped or detached once
        /// set.
        /// </summary>
        public Control DecodeShow
        {
            get { return decodeShow; }
            set 
            {
                if (decodeShow == null && value != null)
                {
                    decodeShow = value;
                    decodeShow.Paint += new PaintEventHandler(decodeShow_Paint);
                }
            }
        }

        /// <summary>
        /// Draws the last decoded frame stretched to the display control's current size, holding a
        /// lock on the bitmap while drawing.
        /// </summary>
        private void decodeShow_Paint(object sender, PaintEventArgs e)
        {
            //显示解码后的YV12到target上
            if (decodeImage != null && decodeShow != null)
            {
                lock (decodeImage)
                    e.Graphics.DrawImage(decodeImage, new Rectangle(new Point(0, 0), decodeShow.Size));
            }
        }

        #region IVideoBase 成员

        /// <summary>
        /// The custom accessors lock on this instance while changing the delegate field; raising
        /// the event reads the field directly.
        /// </summary>
        public event EventHandler<EventArgsAlarmGroupInfo> Alarm
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                alarm += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                alarm -= value;
            }
        }

        public event EventHandler<HorizonEventArgs> ReceiveHorizon
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                receiveHorizon += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                receiveHorizon -= value;
            }
        }

        public event EventHandler<VerticalEventArgs> ReceiveVertical
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                receiveVertical += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                receiveVertical -= value;
            }
        }

        public event EventHandler<VideoPaintEventArgs> VideoPaint
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                videoPaint += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                videoPaint -= value;
            }
        }

        public bool IsInitialized
        {
            get { return isInitialized; }
        }

        /// <summary>
        /// These state properties read straight from the video and script parts, so they need
        /// Initialize to have run.
        /// </summary>
        public bool IsLogined
        {
            get { return video.IsLogined; }
        }

        public bool IsOpened
        {
            get { return video.IsOpened; }
        }

        public bool IsRecording
        {
            get { return video.IsRecording; }
        }

        public bool IsAnalyzing
        {
            get { return cruise.IsAnalyzing; }
        }

        public bool IsCruising
        {
            get { return cruise.IsCruising; }
        }

        public string AreaName
        {
            get { return areaName; }
        }

        public string DeviceName
        {
            get { return deviceName; }
        }

        public byte PanTiltSpeed
        {
            get { return panTiltSpeed; }
        }

        public short Horizon
        {
            // Converts the raw device angle into the user's frame by removing revise and wrapping
            // into 0-359. For example, raw 5 with revise 10 gives (5 - 10 + 360) % 360 = 355.
            get { return (short)((horizon - revise + 360) % 360); }
        }

        public short Vertical
        {
            get { return vertical; }
        }

        public short Revise
        {
            get { return revise; }
        }

        public uint Longitude
        {
            get { return longitude; }
        }

        public uint Latitude
        {
            get { return latitude; }
        }

        public uint High
        {
            get { return high; }
        }

        /// <summary>
        /// Returns true at once when already logged in. After a successful login, the 485 transfer
        /// is opened only if the "videotransfer" setting parses as true. GetAngle is set as its
        /// callback before opening, so replies arriving as soon as it opens are handled.
        /// </summary>
        public bool LoginEncoder()
        {
            if (video.IsLogined)
                return true;

            string ip = configInfo["ip"];
            // ushort.Parse throws on a missing or non-numeric port, or on one above 65535.
            ushort port = ushort.Parse(configInfo["port"]);
            string user = configInfo["user"];
            string password = configInfo["password"];

            video.LoginEncoder(ip, port, user, password);
            if (video.IsLogined)
            {
                bool transfer;
                if (bool.TryParse(configInfo["videotransfer"], out transfer) && transfer)
                {
                    video.Transfer485Callback = GetAngle;
                    video.OpenTransfer485();
                }
            }

            return video.IsLogined;
        }

        /// <summary>
        /// Throws if not logged in; the 485 transfer, if open, is closed before the logout call.
        /// </summary>
        public bool LogoutEncoder()
        {
            CheckLogined(true, "LogoutEncoder");

            if (video.IsTransferOpened)
                video.CloseTransfer485();
            video.LogoutEncoder();

            return !video.IsLogined;
        }

        /// <summary>
        /// Requires login. If the "channel" setting is not a number from 0 to 255, no open is
        /// attempted and the current state, false, is returned. The control's own window handle is
        /// passed as the render target, and reading Handle creates that handle if it does not exist
        /// yet.
        /// </summary>
        public bool OpenVideo()
        {
            CheckLogined(true, "OpenVideo");

            byte channel;
            if (video.IsOpened)
                return true;

            if (byte.TryParse(configInfo["channel"], out channel))
                video.OpenVideoDecode(channel, this.Handle);

            return video.IsOpened;
        }

        /// <summary>
        /// Throws unless logged in and opened; returns true when the video part reports the video
        /// closed afterwards.
        /// </summary>
        public bool CloseVideo()
        {
            CheckLogined(true, "CloseVideo");
            CheckOpened(true, "CloseVideo");

            if (!(video.IsLogined && video.IsOpened))
                return false;

            video.CloseVideo();

            return !video.IsOpened;
        }

        /// <summary>
        /// The snapshot goes to a bitmap file whose path FilePath.GetDatePathTimeFile builds from
        /// the "snap" base setting, the area, the device and the current time; the video part's
        /// result is returned.
        /// </summary>
        public bool SnapVideo()
        {
            CheckLogined(true, "SnapVideo");
            CheckOpened(true, "SnapVideo");

            string basePath = configInfo["snap"];
            string targetFile = FilePath.GetDatePathTimeFile(basePath, areaName, deviceName, DateTime.Now, "bmp");
            return video.SnapVideo(targetFile);
        }

        /// <summary>
        /// If already recording, returns true without starting a second recording. Otherwise an mp4
        /// path is built the same way from the "record" setting.
        /// </summary>
        public bool StartRecord()
        {
            CheckLogined(true, "StartRecord");
            CheckOpened(true, "StartRecord");

            if (video.IsRecording) return true;

            string basePath = configInfo["record"];
            string targetFile = FilePath.GetDatePathTimeFile(basePath, areaName, deviceName, DateTime.Now, "mp4");

            video.StartRecord(targetFile);

            return video.IsRecording;
        }

        /// <summary>
        /// Throws unless logged in, opened and recording.
        /// </summary>
        public bool StopRecord()
        {
            CheckLogined(true, "StopRecord");
            CheckOpened(true, "StopRecord");
            CheckRecording(true, "StopRecord");

            video.StopRecord();

            return !video.IsRecording;
        }

        /// <summary>
        /// PanLeft, PanRight, TiltUp, TiltDown and PTZStop turn a failed guard into a false return.
        /// The diagonal moves and the zoom, focus and iris commands let the
        /// InvalidOperationException propagate instead. The speed is stored only after the checks
        /// pass.
        /// </summary>
        public bool PanLeft(byte speed)
        {
            try
            {
                CheckLogined(true, "PanLeft");
                CheckOpened(true, "PanLeft");
            }
            catch
            {
                return false;
            }

            panTiltSpeed = speed;

            return video.PanLeft(panTiltSpeed);
        }

        public bool PanRight(byte speed)
        {
            try
            {
                CheckLogined(true, "PanRight");
                CheckOpened(true, "PanRight");
            }
            catch
            {
                return false;
            }
            panTiltSpeed = speed;

            return video.PanRight(panTiltSpeed);
        }

        public bool TiltUp(byte speed)
        {
            try
            {
                CheckLogined(true, "TiltUp");
                CheckOpened(true, "TiltUp");
            }
            catch
            {
                return false;
            }
            panTiltSpeed = speed;

            return video.TiltUp(panTiltSpeed);
        }

        public bool TiltDown(byte speed)
        {
            try
            {
                CheckLogined(true, "TiltDown");
                CheckOpened(true, "TiltDown");
            }
            catch
            {
                return false;
            }
            panTiltSpeed = speed;

            return video.TiltDown(panTiltSpeed);
        }

        /// <summary>
        /// Diagonal moves throw on a failed guard, then store the speed like the single-axis moves.
        /// </summary>
        public bool PanLeftTiltUp(byte speed)
        {
            CheckLogined(true, "PanLeftTiltUp");
            CheckOpened(true, "PanLeftTiltUp");
            panTiltSpeed = speed;

            return video.PanLeftTiltUp(panTiltSpeed);
        }

        public bool PanLeftTiltDown(byte speed)
        {
            CheckLogined(true, "PanLeftTiltDown");
            CheckOpened(true, "PanLeftTiltDown");
            panTiltSpeed = speed;

            return video.PanLeftTiltDown(panTiltSpeed);
        }

        public bool PanRightTiltUp(byte speed)
        {
            CheckLogined(true, "PanRightTiltUp");
            CheckOpened(true, "PanRightTiltUp");
            panTiltSpeed = speed;

            return video.PanRightTiltUp(panTiltSpeed);
        }

        public bool PanRightTiltDown(byte speed)
        {
            CheckLogined(true, "PanRightTiltDown");
            CheckOpened(true, "PanRightTiltDown");
            panTiltSpeed = speed;

            return video.PanRightTiltDown(panTiltSpeed);
        }

        /// <summary>
        /// ZoomWide maps to the video part's ZoomOut, and ZoomTele maps to ZoomIn.
        /// </summary>
        public bool ZoomWide()
        {
            CheckLogined(true, "ZoomWide");
            CheckOpened(true, "ZoomWide");

            return video.ZoomOut();
        }

        public bool ZoomTele()
        {
            CheckLogined(true, "ZoomTele");
            CheckOpened(true, "ZoomTele");

            return video.ZoomIn();
        }

        public bool FocusNear()
        {
            CheckLogined(true, "FocusNear");
            CheckOpened(true, "FocusNear");

            return video.FocusNear();
        }

        public bool FocusFar()
        {
            CheckLogined(true, "FocusFar");
            CheckOpened(true, "FocusFar");

            return video.FocusFar();
        }

        public bool IrisClose()
        {
            CheckLogined(true, "IrisClose");
            CheckOpened(true, "IrisClose");

            return video.IrisClose();
        }

        public bool IrisOpen()
        {
            CheckLogined(true, "IrisOpen");
            CheckOpened(true, "IrisOpen");

            return video.IrisOpen();
        }

        public bool PTZStop()
        {
            try
            {
                CheckLogined(true, "PTZStop");
                CheckOpened(true, "PTZStop");
            }
            catch
            {
                return false;
            }
            return video.PTZStop();
        }

        public bool GoHorizon(int angle)
        {
            // Shifts the user angle by revise into the device frame; for example, 355 with revise
            // 10 gives (355 + 10 + 360) % 360 = 5, and the Horizon getter undoes this. The
            // remainder is in 0-359 for any non-negative sum, so the range check below fires only
            // when the sum is negative and not a multiple of 360.
            angle = (angle + revise + 360) % 360;

            CheckLogined(true, "GoHorizon");
            CheckOpened(true, "GoHorizon");
            CheckTransfer485(true, "GoHorizon");

            if (angle < 0 || angle > 359)
                throw new ArgumentOutOfRangeException("Angle is out of Range. It must be between 0 and 359.|GoHorizon");

            // The angle in hundredths fits in 16 bits, so arr[1] is the high byte and arr[0] the
            // low byte, sent in that order; GoVertical uses the same layout.
            byte[] arr = BitConverter.GetBytes(angle * 100);
            byte address = byte.Parse(configInfo["address"]);
            // Frame layout shared by every 485 command here: a 0xff start byte, the device address
            // from the "address" setting, 0, the command byte, two data bytes, then a checksum.
            byte[] msg = new byte[] { 0xff, address, 0, 0x4b, arr[1], arr[0], 0 };
            // The checksum is the sum of bytes 1-5 wrapped modulo 256, since compound assignment
            // on a byte truncates. For example, address 1, command 0x4b and data 0x11, 0x94 sum to
            // 0xf1.
            for (int i = 1; i < 6; ++i)
                msg[6] += msg[i];
            bool ret = video.SendTransfer485(msg);

            // The stored horizon is the device-frame angle. It is set when the send succeeds, not
            // when the head reports arriving, and a later 485 reply overwrites it.
            if (ret)
                horizon = Convert.ToInt16(angle);
            return ret;
        }

        public bool GoVertical(int angle)
        {
            CheckLogined(true, "GoVertical");
            CheckOpened(true, "GoVertical");
            CheckTransfer485(true, "GoVertical");

            int userAngle = angle;

            // The range is checked on the user angle before conversion, unlike in GoHorizon.
            if (angle < -75 || angle > 40)
                throw new ArgumentOutOfRangeException("Angle is out of Range. It must be between -75 and 40.|GoVertical");

            // Up angles become values counted back from 36000, and down angles become positive
            // hundredths. For example, 10 becomes -10 and then 35000, and -15 becomes 1500. The
            // extremes 40 and -75 give 32000 and 7500, so both fit in the two data bytes.
            angle = -angle;
            if (angle < 0)
                angle = angle * 100 + 36000;
            else
                angle *= 100;

            byte[] arr = BitConverter.GetBytes(angle);
            byte address = byte.Parse(configInfo["address"]);
            byte[] msg = new byte[] { 0xff, address, 0, 0x4d, arr[1], arr[0], 0 };
            for (int i = 1; i < 6; ++i)
                msg[6] += msg[i];
            bool ret = video.SendTransfer485(msg);

            // The vertical field keeps the user's angle, which is the same frame GetAngle
            // produces, so no revise is applied.
            if (ret)
                vertical = Convert.ToInt16(userAngle);

            return ret;
        }

        /// <summary>
        /// Sends a query frame with empty data bytes; with address 1 the checksum is 0x52. The
        /// reading is not returned here: a reply frame with command 0x59 is handled later in
        /// GetAngle, which updates horizon and raises ReceiveHorizon. The return value only says
        /// whether the frame was sent.
        /// </summary>
        public bool AsyncGetHorizon()
        {
            CheckLogined(true, "AsyncGetHorizon");
            CheckOpened(true, "AsyncGetHorizon");
            CheckTransfer485(true, "AsyncGetHorizon");

            byte address = byte.Parse(configInfo["address"]);
            byte[] msg = new byte[] { 0xff, address, 0, 0x51, 0, 0, 0 };
            for (int i = 1; i < 6; ++i)
                msg[6] += msg[i];

            return video.SendTransfer485(msg);
        }

        /// <summary>
        /// Same as AsyncGetHorizon, but a reply with command 0x5b updates vertical and raises
        /// ReceiveVertical.
        /// </summary>
        public bool AsyncGetVertical()
        {
            CheckLogined(true, "AsyncGetVertical");
            CheckOpened(true, "AsyncGetVertical");
            CheckTransfer485(true, "AsyncGetVertical");

            byte address = byte.Parse(configInfo["address"]);
            byte[] msg = new byte[] { 0xff, address, 0, 0x53, 0, 0, 0 };
            for (int i = 1; i < 6; ++i)
                msg[6] += msg[i];

            return video.SendTransfer485(msg);
        }

        public bool StartAnalyze()
        {
            // Sets the flag before starting the cruise script and clears it again when Start
            // returns false. StartCruise follows the same order.
            if (!cruise.IsAnalyzing)
            {
                // The guards run only when a change is needed. A call made while already analyzing
                // returns true even if the encoder is no longer logged in or the video no longer
                // open.
                CheckLogined(true, "StartAnalyze");
                CheckOpened(true, "StartAnalyze");

                cruise.IsAnalyzing = true;
                if (cruise.Start())
                    return true; 
                else 
                {
                    cruise.IsAnalyzing = false;
                    return false;
                }
            }
            else
                return true;
        }

        /// <summary>
        /// Stopping only clears the script's flag and makes no other call to the script. A call
        /// made while not analyzing returns true without any checks.
        /// </summary>
        public bool StopAnalyze()
        {
            if (cruise.IsAnalyzing)
            {
                CheckLogined(true, "StopAnalyze");
                CheckOpened(true, "StopAnalyze");

                cruise.IsAnalyzing = false;
                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// Takes the same cruise.Start path as StartAnalyze; only the flag set beforehand, and
        /// cleared on failure, differs.
        /// </summary>
        public bool StartCruise()
        {
            if (!cruise.IsCruising)
            {
                CheckLogined(true, "StartCruise");
                CheckOpened(true, "StartCruise");

                cruise.IsCruising = true;
                if (cruise.Start())
                    return true;
                else
                {
                    cruise.IsCruising = false;
                    return false;
                }
            }
            else
                return true;
        }

        /// <summary>
        /// Like StopAnalyze, this only clears the cruising flag and skips the checks when cruising
        /// is already off.
        /// </summary>
        public bool StopCruise()
        {
            if (cruise.IsCruising)
            {
                CheckLogined(true, "StopCruise");
                CheckOpened(true, "StopCruise");

                cruise.IsCruising = false;
                return true;
            }
            else
                return true;
        }
        #endregion
    }
}
