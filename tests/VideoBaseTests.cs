/*
 * Exercises VideoBase end to end through TestVideo, which initializes against area Gate,
 * optionally logs in and opens the video, and on Dispose stops cruise and analysis and closes the
 * video. Tests cover the area and device list, login with the transfer channel, live painting into
 * a Panel, snapshots, recordings, pan, tilt and lens moves, angle queries and events, alarm
 * analysis and cruising. Many tests sleep or poll because frames, moves and alarm files appear
 * over time rather than within the call. Parallel tests are turned off because all tests share the
 * same devices and the same Snap, Record and Alarm folders.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using IAlarm;
using IVideo;
using Video;
using VideoStub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The control as a program joins it with the shipped settings, on the stand-ins.
    /// </summary>
    public class TestVideo : VideoBase
    {
        /// <summary>
        /// Initialize reads the Gate settings for deviceName. When open is true, the control is
        /// also logged in and opened, so tests can call video-bound methods at once.
        /// </summary>
        public TestVideo(string deviceName, bool open)
        {
            Initialize("Gate", deviceName);
            if (open)
            {
                LoginEncoder();
                OpenVideo();
            }
        }

        public StubVideoSDK Stub
        {
            // InnerVideo is cast to StubVideoSDK so tests can drive callbacks and read the
            // transfer state directly. The cast throws InvalidCastException if the settings load
            // some other type.
            get { return (StubVideoSDK)InnerVideo; }
        }

        protected override void Dispose(bool disposing)
        {
            // Cruise and analysis are stopped before the video is closed, and CloseVideo runs only
            // while the video is open. This runs through using at the end of every test.
            StopCruise();
            StopAnalyze();
            if (IsOpened)
                CloseVideo();
            base.Dispose(disposing);
        }
    }

    public class VideoBaseTests
    {
        [Fact]
        public void ListsAreasAndDevices()
        {
            // GetAreaDeviceList is static, so it reads the settings without any device. The
            // shipped settings hold one area, Gate, with Camera1 and Camera2 in that order.
            Dictionary<string, List<string>> list = VideoBase.GetAreaDeviceList();
            Assert.Equal(new string[] { "Gate" }, list.Keys);
            Assert.Equal(new string[] { "Camera1", "Camera2" }, list["Gate"]);
        }

        [Fact]
        public void InitializesDevice()
        {
            using (TestVideo video = new TestVideo("Camera2", false))
            {
                Assert.True(video.IsInitialized);
                Assert.Equal(10, video.Revise);
                Assert.Equal(116u, video.Longitude);
                // A second Initialize returns true but keeps the first device, so DeviceName stays
                // Camera2. Revise 10 and Longitude 116 match the values in
                // SettingsFallBackFromDeviceToAreaToRoot.
                Assert.True(video.Initialize("Gate", "Camera1"));
                Assert.Equal("Camera2", video.DeviceName);
            }
        }

        [Fact]
        public void LogsInAndOutWithTransfer()
        {
            using (TestVideo video = new TestVideo("Camera1", false))
            {
                // Login also opens the transfer channel and logout closes it, so the channel lasts
                // as long as the login.
                Assert.True(video.LoginEncoder());
                Assert.True(video.IsLogined);
                Assert.True(video.Stub.IsTransferOpened);
                Assert.True(video.LogoutEncoder());
                Assert.False(video.IsLogined);
                Assert.False(video.Stub.IsTransferOpened);
            }
        }

        [Fact]
        public void ShowsLiveVideo()
        {
            using (TestVideo video = new TestVideo("Camera1", false))
            using (Panel show = new Panel())
            {
                show.Size = new Size(320, 240);
                // DecodeShow is set before OpenVideo so frames are drawn into the panel. Each
                // VideoPaint must carry a Graphics, and more than three paints are expected within
                // 400 ms.
                video.DecodeShow = show;
                int paints = 0;
                video.VideoPaint += delegate(object sender, VideoPaintEventArgs e) { Assert.NotNull(e.Graphics); paints++; };
                video.LoginEncoder();
                Assert.True(video.OpenVideo());
                Thread.Sleep(400);
                Assert.True(video.CloseVideo());
                Assert.False(video.IsOpened);
                Assert.True(paints > 3);

                Bitmap shown = new Bitmap(320, 240);
                show.DrawToBitmap(shown, new Rectangle(0, 0, 320, 240));
                // All 320 * 240 = 76800 pixels are scanned for a red channel of exactly 235, so
                // some drawn frame must still be on the panel after CloseVideo.
                bool bright = false;
                for (int i = 0; i < 320 * 240; i++)
                    bright |= shown.GetPixel(i % 320, i / 320).R == 235;
                Assert.True(bright);
            }
        }

        [Fact]
        public void SnapsImage()
        {
            using (TestVideo video = new TestVideo("Camera1", true))
            {
                // Snapshots go under Snap/area/device/date. The count taken before the snap keeps
                // leftover files from earlier runs from breaking the check. The last listed .bmp
                // must be 320 pixels wide.
                string folder = Path.Combine("Snap", "Gate", "Camera1", DateTime.Now.ToString("yyyy-MM-dd"));
                int before = Directory.Exists(folder) ? Directory.GetFiles(folder).Length : 0;
                Assert.True(video.SnapVideo());
                string[] files = Directory.GetFiles(folder, "*.bmp");
                Assert.Equal(before + 1, files.Length);
                using (Bitmap image = new Bitmap(files[files.Length - 1]))
                    Assert.Equal(320, image.Width);
            }
        }

        [Fact]
        public void RecordsVideo()
        {
            using (TestVideo video = new TestVideo("Camera2", true))
            {
                DateTime start = DateTime.Now;
                Assert.True(video.StartRecord());
                Thread.Sleep(300);
                Assert.True(video.StopRecord());
                Assert.False(video.IsRecording);
                // The folder is dated by the start time, and the first file in it is taken. The
                // bound 3 * 320 * 240 * 3 / 2 = 345600 bytes is three times a 320x240 frame at 1.5
                // bytes per pixel, the YV12 size, so the 300 ms recording must hold at least that
                // much.
                FileInfo file = new DirectoryInfo(Path.Combine("Record", "Gate", "Camera2", start.ToString("yyyy-MM-dd"))).GetFiles()[0];
                Assert.True(file.Length >= 3 * 320 * 240 * 3 / 2);
            }
        }

        [Fact]
        public void PansAndTiltsInEightDirections()
        {
            using (TestVideo video = new TestVideo("Camera1", true))
            {
                // Each move is paired by index with the sign expected for its horizon change and
                // for the final vertical angle. Before each move the head goes to 180 and 0 and
                // the horizon is read. After a 200 ms move and a stop, pans must raise or lower
                // the horizon and tilts must end above or below 0.
                Func<byte, bool>[] moves = { video.PanLeft, video.PanRight, video.TiltUp, video.TiltDown, video.PanLeftTiltUp, video.PanLeftTiltDown, video.PanRightTiltUp, video.PanRightTiltDown };
                int[] pans = { -1, 1, 0, 0, -1, -1, 1, 1 };
                int[] tilts = { 0, 0, 1, -1, 1, -1, 1, -1 };
                for (int i = 0; i < moves.Length; i++)
                {
                    video.GoHorizon(180);
                    video.GoVertical(0);
                    video.AsyncGetHorizon();
                    short horizon = video.Horizon;
                    Assert.True(moves[i](100));
                    Thread.Sleep(200);
                    Assert.True(video.PTZStop());
                    Thread.Sleep(50);
                    video.AsyncGetHorizon();
                    video.AsyncGetVertical();
                    Assert.Equal(pans[i], Math.Sign(video.Horizon - horizon));
                    Assert.Equal(tilts[i], Math.Sign(video.Vertical));
                }
                // Reading 100 ms after the last stop must give the same horizon, which shows
                // PTZStop halts motion. PanTiltSpeed keeps the last speed passed, 100.
                short stopped = video.Horizon;
                Thread.Sleep(100);
                video.AsyncGetHorizon();
                Assert.Equal(stopped, video.Horizon);
                Assert.Equal(100, video.PanTiltSpeed);
            }
        }

        [Fact]
        public void DrivesLens()
        {
            using (TestVideo video = new TestVideo("Camera1", true))
            {
                Assert.True(video.ZoomTele());
                Assert.True(video.ZoomWide());
                Assert.True(video.FocusNear());
                Assert.True(video.FocusFar());
                Assert.True(video.IrisOpen());
                Assert.True(video.IrisClose());
            }
        }

        [Fact]
        public void GoesToAnglesWithRevise()
        {
            using (TestVideo video = new TestVideo("Camera2", true))
            {
                // Camera2 has a revise of 10, yet the angles read back must equal the angles sent.
                Assert.True(video.GoHorizon(120));
                Assert.True(video.GoVertical(20));
                Assert.True(video.AsyncGetHorizon());
                Assert.True(video.AsyncGetVertical());
                Assert.Equal(120, video.Horizon);
                Assert.Equal(20, video.Vertical);
            }
        }

        [Fact]
        public void AnswersAnglesThroughEvents()
        {
            using (TestVideo video = new TestVideo("Camera1", true))
            {
                List<short> horizons = new List<short>();
                List<short> verticals = new List<short>();
                video.ReceiveHorizon += delegate(object sender, HorizonEventArgs e) { horizons.Add(e.Horizon); };
                video.ReceiveVertical += delegate(object sender, VerticalEventArgs e) { verticals.Add(e.Vertical); };
                // Moving right and down from the opened position must end with a positive horizon
                // and a negative vertical. The event lists are read right after the AsyncGet calls
                // return, so the events must have fired by then.
                Assert.True(video.PanRightTiltDown(100));
                Thread.Sleep(200);
                video.PTZStop();
                Assert.True(video.AsyncGetHorizon());
                Assert.True(video.AsyncGetVertical());
                Assert.True(horizons[0] > 0);
                Assert.True(verticals[0] < 0);
            }
        }

        [Fact]
        public void RaisesAndWritesAlarms()
        {
            using (TestVideo video = new TestVideo("Camera1", true))
            {
                EventArgsAlarmGroupInfo group = null;
                // Only the first group raised is kept, since later groups would otherwise replace
                // it.
                video.Alarm += delegate(object sender, EventArgsAlarmGroupInfo e) { if (group == null) group = e; };
                string text = AnalyzeUntilWritten(video);
                Assert.True(video.StopAnalyze());
                Assert.False(video.IsAnalyzing);

                Assert.Equal("Camera1", group.DeviceName);
                // The first group holds five alarms, and the first one has a 40-wide region. The
                // group's text file has six lines, and five images are named after it with an
                // underscore suffix.
                Assert.Equal(5, group.Alarms.Count);
                Assert.Equal(40, group.Alarms[0].AlarmRegion.Width);
                Assert.Equal(6, File.ReadAllLines(text).Length);
                Assert.Equal(5, Directory.GetFiles(Path.GetDirectoryName(text), Path.GetFileNameWithoutExtension(text) + "_*.bmp").Length);
            }
        }

        [Fact]
        public void WritesAlarmsWithNoSubscriber()
        {
            using (TestVideo video = new TestVideo("Camera2", true))
            {
                // Analysis writes its text file even when no handler is attached to Alarm.
                string text = AnalyzeUntilWritten(video);
                Assert.Equal(6, File.ReadAllLines(text).Length);
            }
        }

        [Fact]
        public void CruisesThroughAngles()
        {
            using (TestVideo video = new TestVideo("Camera2", true))
            {
                List<short> seen = new List<short>();
                Assert.True(video.StartCruise());
                // Horizon is polled every 50 ms for up to 60 rounds, about 3 s, and distinct
                // values other than 350 are collected until four are seen. They must be 0, 90, 180
                // and 270 in that order, and Horizon updates during cruise without
                // AsyncGetHorizon.
                for (int i = 0; i < 60 && seen.Count < 4; i++)
                {
                    short horizon = video.Horizon;
                    if (horizon != 350 && !seen.Contains(horizon))
                        seen.Add(horizon);
                    Thread.Sleep(50);
                }
                Assert.True(video.StopCruise());
                Assert.False(video.IsCruising);
                Assert.Equal(new short[] { 0, 90, 180, 270 }, seen);
            }
        }

        /// <summary>
        /// Starts analysis with the device's alarm folder emptied, and gives the first group's text file.
        /// </summary>
        private static string AnalyzeUntilWritten(TestVideo video)
        {
            // Deleting the device's alarm folder first means any text file found was written by
            // this run. Polling runs up to 100 times every 100 ms, about 10 s. It returns the
            // first non-empty .txt in any subfolder, or null on timeout, which makes the caller's
            // File.ReadAllLines throw ArgumentNullException.
            string folder = Path.Combine("Alarm", "Gate", video.DeviceName);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Assert.True(video.StartAnalyze());
            for (int i = 0; i < 100; i++)
            {
                if (Directory.Exists(folder))
                {
                    string[] files = Directory.GetFiles(folder, "*.txt", SearchOption.AllDirectories);
                    if (files.Length > 0 && new FileInfo(files[0]).Length > 0)
                        return files[0];
                }
                Thread.Sleep(100);
            }
            return null;
        }
    }
}
