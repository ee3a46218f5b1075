// Stand-in for the network video encoder with its SDK and the pan/tilt head on its RS-485 link:
// no network and no device. Live video is a bright square moving on a dark ground, made as YV12
// frames and fed to the player; the head keeps its pan and tilt in hundredths of a degree.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using ImageProcessing;
using IPlayer;
using IVideo;

namespace VideoStub
{
    public class StubVideoSDK : IVideoSDK
    {
        private const int width = 320;
        private const int height = 240;
        private const int side = 40;

        private bool isLogined;
        private bool isTransferOpened;
        private IPlayerSDK player;
        private Action<byte[]> transfer485Callback;
        private Timer timer;
        private byte[] frame = new byte[width * height * 3 / 2];
        private int frameIndex;
        private FileStream record;
        private int pan;
        private int tilt;
        private int panStep;
        private int tiltStep;

        public StubVideoSDK()
        {
            // The ground and the square are grey, so both chroma planes stay at 128.
            for (int i = width * height; i < frame.Length; i++)
                frame[i] = 128;
        }

        public bool IsLogined { get { return isLogined; } }
        public bool IsOpened { get { return timer != null; } }
        public bool IsRecording { get { return record != null; } }
        public bool IsTransferOpened { get { return isTransferOpened; } }

        public IPlayerSDK Player
        {
            get { return player; }
            set { player = value; }
        }

        public Action<byte[]> Transfer485Callback
        {
            get { return transfer485Callback; }
            set { transfer485Callback = value; }
        }

        /// <summary>
        /// This stub only sets the flag and ignores ip, port, user and password, where the
        /// encoder's SDK opens a session with the encoder at that address.
        /// </summary>
        public void LoginEncoder(string ip, ushort port, string user, string password)
        {
            isLogined = true;
        }

        public void LogoutEncoder()
        {
            isLogined = false;
        }

        public void OpenTransfer485()
        {
            isTransferOpened = true;
        }

        public void CloseTransfer485()
        {
            isTransferOpened = false;
        }

        public bool SendTransfer485(byte[] message)
        {
            byte sum = 0;
            for (int i = 1; i < 6; ++i)
                sum += message[i];
            if (!isTransferOpened || message[6] != sum)
                return false;

            int value = message[4] << 8 | message[5];
            switch (message[3])
            {
                case 0x4b: pan = value; return true;
                case 0x4d: tilt = value; return true;
                case 0x51: return Answer(message[1], 0x59, pan);
                case 0x53: return Answer(message[1], 0x5b, tilt);
                default: return false;
            }
        }

        private bool Answer(byte address, byte command, int value)
        {
            byte[] reply = new byte[] { 0xff, address, 0, command, (byte)(value >> 8), (byte)value, 0 };
            for (int i = 1; i < 6; ++i)
                reply[6] += reply[i];
            if (transfer485Callback != null)
                transfer485Callback(reply);
            return true;
        }

        /// <summary>
        /// The channel argument is ignored here; video always comes from the one synthetic source.
        /// </summary>
        public void OpenVideoDecode(byte channel, IntPtr hWnd)
        {
            lock (frame)
            {
                if (timer == null && player.Play(hWnd))
                    timer = new Timer(NextFrame, null, 0, 40);
            }
        }

        public void CloseVideo()
        {
            lock (frame)
            {
                if (timer == null)
                    return;
                timer.Dispose();
                timer = null;
                player.Stop();
            }
        }

        private void NextFrame(object state)
        {
            lock (frame)
            {
                if (timer == null)
                    return;
                pan = (pan + panStep + 36000) % 36000;
                tilt = (tilt + tiltStep + 36000) % 36000;

                int left = frameIndex * 4 % (width - side);
                int top = frameIndex * 2 % (height - side);
                frameIndex++;
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        frame[y * width + x] = (byte)(x >= left && x < left + side && y >= top && y < top + side ? 235 : 16);

                if (record != null)
                    record.Write(frame, 0, frame.Length);
                GCHandle handle = GCHandle.Alloc(frame, GCHandleType.Pinned);
                player.InputData(handle.AddrOfPinnedObject(), width, height);
                handle.Free();
            }
        }

        public bool SnapVideo(string file)
        {
            lock (frame)
            {
                if (timer == null)
                    return false;
                using (Bitmap image = new Bitmap(width, height))
                {
                    GCHandle handle = GCHandle.Alloc(frame, GCHandleType.Pinned);
                    YV12.DecodeYV12ToRGB(handle.AddrOfPinnedObject(), image);
                    handle.Free();
                    image.Save(file, ImageFormat.Bmp);
                }
                return true;
            }
        }

        public void StartRecord(string file)
        {
            lock (frame)
                record = new FileStream(file, FileMode.Append);
        }

        public void StopRecord()
        {
            lock (frame)
            {
                record.Dispose();
                record = null;
            }
        }

        public bool PanLeft(byte speed) { return Move(-speed, 0); }
        public bool PanRight(byte speed) { return Move(speed, 0); }
        public bool TiltUp(byte speed) { return Move(0, -speed); }
        public bool TiltDown(byte speed) { return Move(0, speed); }
        public bool PanLeftTiltUp(byte speed) { return Move(-speed, -speed); }
        public bool PanLeftTiltDown(byte speed) { return Move(-speed, speed); }
        public bool PanRightTiltUp(byte speed) { return Move(speed, -speed); }
        public bool PanRightTiltDown(byte speed) { return Move(speed, speed); }
        public bool PTZStop() { return Move(0, 0); }

        private bool Move(int panStep, int tiltStep)
        {
            this.panStep = panStep;
            this.tiltStep = tiltStep;
            return IsOpened;
        }

        /// <summary>
        /// Zoom, focus and iris move nothing in this stub and only report whether video is open,
        /// where the SDK sends these commands to the lens.
        /// </summary>
        public bool ZoomIn() { return IsOpened; }
        public bool ZoomOut() { return IsOpened; }
        public bool FocusNear() { return IsOpened; }
        public bool FocusFar() { return IsOpened; }
        public bool IrisOpen() { return IsOpened; }
        public bool IrisClose() { return IsOpened; }
    }
}
