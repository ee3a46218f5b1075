/*
 * Declares the camera control the host drives (IVideoBase), the encoder SDK beneath it (IVideoSDK)
 * and the event data for pan, tilt and painting. IVideoBase reports state through its Is flags and
 * raises Alarm with each finished group. IVideoSDK adds the RS-485 link, whose incoming messages
 * arrive through Transfer485Callback, and hands the stream to its Player for decoding.
 */
using System;
using System.Drawing;
using IAlarm;
using IPlayer;

namespace IVideo
{
    public interface IVideoBase
    {
        event EventHandler<EventArgsAlarmGroupInfo> Alarm;
        /// <summary>
        /// AsyncGetHorizon and AsyncGetVertical return only a bool, so the angles they ask for can
        /// reach the caller only through these events or the Horizon and Vertical properties.
        /// </summary>
        event EventHandler<HorizonEventArgs> ReceiveHorizon;
        event EventHandler<VerticalEventArgs> ReceiveVertical;
        event EventHandler<VideoPaintEventArgs> VideoPaint;

        bool IsInitialized { get; }
        bool IsLogined { get; }
        bool IsOpened { get; }
        bool IsRecording { get; }
        bool IsAnalyzing { get; }
        bool IsCruising { get; }
        string AreaName { get; }
        string DeviceName { get; }
        byte PanTiltSpeed { get; }
        short Horizon { get; }
        short Vertical { get; }
        short Revise { get; }
        uint Longitude { get; }
        uint Latitude { get; }
        uint High { get; }

        bool Initialize(string areaName, string deviceName);
        bool LoginEncoder();
        bool LogoutEncoder();
        bool OpenVideo();
        bool CloseVideo();
        bool SnapVideo();
        bool StartRecord();
        bool StopRecord();
        bool PanLeft(byte speed);
        bool PanRight(byte speed);
        bool TiltUp(byte speed);
        bool TiltDown(byte speed);
        bool PanLeftTiltUp(byte speed);
        bool PanLeftTiltDown(byte speed);
        bool PanRightTiltUp(byte speed);
        bool PanRightTiltDown(byte speed);
        bool ZoomWide();
        bool ZoomTele();
        bool FocusNear();
        bool FocusFar();
        bool IrisClose();
        bool IrisOpen();
        bool PTZStop();
        /// <summary>
        /// Takes an int although Horizon is a short. CruiseScript asks for a call named GoHorizon
        /// with one int from its cruise setting.
        /// </summary>
        bool GoHorizon(int angle);
        bool GoVertical(int angle);
        bool AsyncGetHorizon();
        bool AsyncGetVertical();
        bool StartAnalyze();
        bool StopAnalyze();
        bool StartCruise();
        bool StopCruise();
    }

    /// <summary>
    /// The network video encoder's SDK: the session, live video, snapshots, recording, the
    /// RS-485 transfer to the pan/tilt head and the head's and lens' own commands.
    /// </summary>
    public interface IVideoSDK
    {
        bool IsLogined { get; }
        bool IsOpened { get; }
        bool IsRecording { get; }
        bool IsTransferOpened { get; }
        /// <summary>
        /// The decoder the stream is handed to; its DecodeCallback receives each decoded frame.
        /// </summary>
        IPlayerSDK Player { get; set; }
        /// <summary>
        /// Receives each message coming back over the RS-485 link.
        /// </summary>
        Action<byte[]> Transfer485Callback { get; set; }

        /// <summary>
        /// The void methods here report success only through the matching Is flags, unlike the bool
        /// commands.
        /// </summary>
        void LoginEncoder(string ip, ushort port, string user, string password);
        void LogoutEncoder();
        void OpenTransfer485();
        void CloseTransfer485();
        bool SendTransfer485(byte[] message);
        /// <summary>
        /// hWnd is the window the Player plays into.
        /// </summary>
        void OpenVideoDecode(byte channel, IntPtr hWnd);
        void CloseVideo();
        bool SnapVideo(string file);
        void StartRecord(string file);
        void StopRecord();

        bool PanLeft(byte speed);
        bool PanRight(byte speed);
        bool TiltUp(byte speed);
        bool TiltDown(byte speed);
        bool PanLeftTiltUp(byte speed);
        bool PanLeftTiltDown(byte speed);
        bool PanRightTiltUp(byte speed);
        bool PanRightTiltDown(byte speed);
        bool ZoomIn();
        bool ZoomOut();
        bool FocusNear();
        bool FocusFar();
        bool IrisOpen();
        bool IrisClose();
        bool PTZStop();
    }

    /// <summary>
    /// Carries an angle in the same short form as IVideoBase.Horizon.
    /// </summary>
    public class HorizonEventArgs : EventArgs
    {
        private short horizon;

        public HorizonEventArgs(short horizon)
        {
            this.horizon = horizon;
        }

        public short Horizon
        {
            get { return horizon; }
        }
    }

    public class VerticalEventArgs : EventArgs
    {
        private short vertical;

        public VerticalEventArgs(short vertical)
        {
            this.vertical = vertical;
        }

        public short Vertical
        {
            get { return vertical; }
        }
    }

    /// <summary>
    /// Lets a handler draw over the video with the Graphics it carries.
    /// </summary>
    public class VideoPaintEventArgs : EventArgs
    {
        private Graphics graphics;

        public VideoPaintEventArgs(Graphics graphics)
        {
            this.graphics = graphics;
        }

        public Graphics Graphics
        {
            get { return graphics; }
        }
    }
}
