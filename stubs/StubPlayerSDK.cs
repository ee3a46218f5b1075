// Stand-in for the decoding library: the stand-in encoder's frames are already YV12, so each one
// goes straight to DecodeCallback, then PaintCallback gets a device context of the window.
using System;
using System.Drawing;
using IPlayer;

namespace VideoStub
{
    public class StubPlayerSDK : IPlayerSDK
    {
        private IntPtr hWnd = IntPtr.Zero;
        private Action<IntPtr, int, int> decodeCallback;
        private Action<IntPtr> paintCallback;

        public Action<IntPtr, int, int> DecodeCallback
        {
            get { return decodeCallback; }
            set { decodeCallback = value; }
        }

        public Action<IntPtr> PaintCallback
        {
            get { return paintCallback; }
            set { paintCallback = value; }
        }

        public bool Play(IntPtr hWnd)
        {
            this.hWnd = hWnd;
            return true;
        }

        public bool InputData(IntPtr buffer, int width, int height)
        {
            if (hWnd == IntPtr.Zero)
                return false;
            if (decodeCallback != null)
                decodeCallback(buffer, width, height);
            if (paintCallback != null)
            {
                using (Graphics graphics = Graphics.FromHwnd(hWnd))
                {
                    IntPtr hDC = graphics.GetHdc();
                    paintCallback(hDC);
                    graphics.ReleaseHdc(hDC);
                }
            }
            return true;
        }

        public bool Stop()
        {
            hWnd = IntPtr.Zero;
            return true;
        }
    }
}
