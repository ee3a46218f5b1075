using System;

namespace IPlayer
{
    /// <summary>
    /// The decoding library: the encoder feeds it the stream, it hands each decoded YV12 frame
    /// (buffer, width, height) to DecodeCallback and a device context of the window to PaintCallback.
    /// </summary>
    public interface IPlayerSDK
    {
        Action<IntPtr, int, int> DecodeCallback { get; set; }
        Action<IntPtr> PaintCallback { get; set; }

        bool Play(IntPtr hWnd);
        bool InputData(IntPtr buffer, int width, int height);
        bool Stop();
    }
}
