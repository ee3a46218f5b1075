/*
 * Checks guard rules of VideoBase through the TestVideo subclass: reaching its non-public
 * CreateType by reflection, the FileConfigReader settings lookup, angle range checks, the order of
 * login, open and record calls, parsing of serial replies split across callbacks, and YV12 to RGB
 * decoding. Errors are expected to carry a message or parameter name that ends in "|" plus the
 * name of the method that raised them. Each test disposes its TestVideo, which stops cruise and
 * analysis and closes an open video.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using IConfig;
using IVideo;
using ImageProcessing;
using Video;
using VideoConfig;
using Xunit;

namespace Tests
{
    public class RuleTests
    {
        [Fact]
        public void CreateTypeNamesWhatCannotBeLoaded()
        {
            using (TestVideo video = new TestVideo("Camera1", false))
            {
                // CreateType is non-public, so it is found with NonPublic and Instance flags.
                // MethodInfo.Invoke wraps anything the method throws in a
                // TargetInvocationException, so the real ApplicationException is read from
                // InnerException.
                MethodInfo createType = typeof(VideoBase).GetMethod("CreateType", BindingFlags.NonPublic | BindingFlags.Instance);
                TargetInvocationException e = Assert.Throws<TargetInvocationException>(delegate { createType.Invoke(video, new object[] { "VideoStub.dll", "VideoStub.Missing" }); });
                Assert.IsType<ApplicationException>(e.InnerException);
                Assert.Equal("Load Assembly VideoStub.dll Type VideoStub.Missing Failed!|Initialize", e.InnerException.Message);
            }
        }

        [Fact]
        public void SettingsFallBackFromDeviceToAreaToRoot()
        {
            // Camera2 in area Gate yields revise, longitude and port, which the test name says may
            // come from the device, the area or the root of the settings. An unknown key gives
            // null, and an unknown device, Camera3, gives no config at all.
            IConfigInfo config = FileConfigReader.SingleConfig.GetConfigInfo("Gate", "Camera2");
            Assert.Equal("10", config["revise"]);
            Assert.Equal("116", config["longitude"]);
            Assert.Equal("8000", config["port"]);
            Assert.Null(config["missing"]);
            Assert.Null(FileConfigReader.SingleConfig.GetConfigInfo("Gate", "Camera3"));
        }

        [Fact]
        public void AnglesOutOfRangeAreRefused()
        {
            using (TestVideo video = new TestVideo("Camera1", true))
            {
                // ParamName ends with the method name after "|", like the messages in
                // CallsNeedLoginAndOpenVideo. -400 and 41 are refused and so is -76, while -75 is
                // accepted, so -75 is the lowest vertical angle allowed.
                Assert.EndsWith("|GoHorizon", Assert.Throws<ArgumentOutOfRangeException>(delegate { video.GoHorizon(-400); }).ParamName);
                Assert.EndsWith("|GoVertical", Assert.Throws<ArgumentOutOfRangeException>(delegate { video.GoVertical(41); }).ParamName);
                Assert.Throws<ArgumentOutOfRangeException>(delegate { video.GoVertical(-76); });
                Assert.True(video.GoVertical(-75));
            }
        }

        [Fact]
        public void CallsNeedLoginAndOpenVideo()
        {
            using (TestVideo video = new TestVideo("Camera1", false))
            {
                // Before login, OpenVideo and StartCruise throw, but PanLeft returns false instead
                // of throwing. After login, SnapVideo and ZoomTele throw until the video is
                // opened, while PTZStop only returns false.
                Assert.Equal("User hasn't logined encoder!|OpenVideo", Assert.Throws<InvalidOperationException>(delegate { video.OpenVideo(); }).Message);
                Assert.False(video.PanLeft(10));
                Assert.Equal("User hasn't logined encoder!|StartCruise", Assert.Throws<InvalidOperationException>(delegate { video.StartCruise(); }).Message);
                video.LoginEncoder();
                Assert.Equal("Video hasn't been opened!|SnapVideo", Assert.Throws<InvalidOperationException>(delegate { video.SnapVideo(); }).Message);
                Assert.Equal("Video hasn't been opened!|ZoomTele", Assert.Throws<InvalidOperationException>(delegate { video.ZoomTele(); }).Message);
                Assert.False(video.PTZStop());
                video.OpenVideo();
                // StopRecord throws when no recording was started, even with the video open.
                Assert.Equal("Video recording hasn't been started!|StopRecord", Assert.Throws<InvalidOperationException>(delegate { video.StopRecord(); }).Message);
                video.StartCruise();
                // After CloseVideo the video counts as unopened, so StopCruise throws. Reopening
                // leaves an open video for Dispose to close.
                video.CloseVideo();
                Assert.Equal("Video hasn't been opened!|StopCruise", Assert.Throws<InvalidOperationException>(delegate { video.StopCruise(); }).Message);
                video.OpenVideo();
            }
        }

        [Fact]
        public void AngleRepliesAreTakenFromAnyChunking()
        {
            using (TestVideo video = new TestVideo("Camera1", true))
            {
                List<short> angles = new List<short>();
                video.ReceiveHorizon += delegate(object sender, HorizonEventArgs e) { angles.Add(e.Horizon); };
                video.ReceiveVertical += delegate(object sender, VerticalEventArgs e) { angles.Add(e.Vertical); };
                // Each reply is a seven-byte frame. The first callback carries both frames in one
                // buffer. The next two split the horizon frame after three bytes and send the rest
                // of it together with the vertical frame. All four angles must still arrive in
                // order, so the parser has to keep a partial frame between callbacks.
                byte[] horizon = { 0xff, 1, 0, 0x59, 0x2e, 0xe0, 0x68 };
                byte[] vertical = { 0xff, 1, 0, 0x5b, 0x84, 0xd0, 0xb0 };
                video.Stub.Transfer485Callback(horizon.Concat(vertical).ToArray());
                video.Stub.Transfer485Callback(horizon.Take(3).ToArray());
                video.Stub.Transfer485Callback(horizon.Skip(3).Concat(vertical).ToArray());
                Assert.Equal(new short[] { 120, 20, 120, 20 }, angles);
            }
        }

        [Fact]
        public void YV12DecodesToBT601Colours()
        {
            // A 4x2 frame: the Y plane, then V, then U, one chroma sample for each 2x2 block.
            byte[] frame = { 76, 76, 29, 29, 76, 76, 29, 29, 255, 107, 85, 255 };
            // The array is pinned so its address stays fixed while DecodeYV12ToRGB reads through
            // the raw pointer. The handle is freed only after decoding returns.
            GCHandle handle = GCHandle.Alloc(frame, GCHandleType.Pinned);
            Bitmap image = new Bitmap(4, 2);
            YV12.DecodeYV12ToRGB(handle.AddrOfPinnedObject(), image);
            handle.Free();
            // Pixel (1,1) lies in the left 2x2 block and (2,0) in the right one, so each block's
            // own chroma sample sets its colour. The expected channel is 254, not 255, which pins
            // the decoder's exact arithmetic.
            Assert.Equal(Color.FromArgb(254, 0, 0).ToArgb(), image.GetPixel(1, 1).ToArgb());
            Assert.Equal(Color.FromArgb(0, 0, 254).ToArgb(), image.GetPixel(2, 0).ToArgb());
        }
    }
}
