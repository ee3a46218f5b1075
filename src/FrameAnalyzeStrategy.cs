/*
 * Collects frames across two threads and then analyses them. SyncAnalyzeStrategy opens a
 * collection window by setting fresh lists, then blocks. InputVideoStream, called with each
 * decoded YV12 frame, fills the lists and signals when full. The pass then analyses the taken
 * frames, raising AnalyzeAlarm between AnalyzeBegin and AnalyzeEnd. The lists and the
 * ManualResetEvent are shared by both threads and guarded by locking that event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using ImageProcessing;
using IAlarm.RegionFunction;
using IAnalyze;

namespace Video
{
    /// <summary>
    /// One analysis pass takes the next frames of the video stream and raises an alarm for each
    /// region that the analysis finds in them. Frames that come while no pass waits are dropped.
    /// </summary>
    public class FrameAnalyzeStrategy : IAnalyzeStrategy
    {
        /// <summary>
        /// Frames taken per pass; the same count is reported in AnalyzeBegin.
        /// </summary>
        private const int analyzeCount = 5;
        /// <summary>
        /// Milliseconds a pass waits for its frames. On timeout it analyses whatever came.
        /// </summary>
        private const int waitTimeout = 5000;

        private IAnalyze.IAnalyze analyze;
        /// <summary>
        /// Null outside a pass, which tells InputVideoStream to drop frames.
        /// </summary>
        private List<Bitmap> frames = null;
        private List<DateTime> times = null;
        private ManualResetEvent framesTaken = new ManualResetEvent(false);

        public event EventHandler<EventArgsAnalyzeBegin> AnalyzeBegin;
        public event EventHandler<EventArgsAnalyzeAlarm> AnalyzeAlarm;
        public event EventHandler<EventArgsAnalyzeEnd> AnalyzeEnd;

        public IAnalyze.IAnalyze Analyze
        {
            get { return analyze; }
            set { analyze = value; }
        }

        public void InputVideoStream(IntPtr buffer, int width, int height)
        {
            lock (framesTaken)
            {
                // A closed or full window drops the frame before any decoding is done.
                if (frames == null || frames.Count >= analyzeCount)
                    return;
                Bitmap frame = new Bitmap(width, height);
                YV12.DecodeYV12ToRGB(buffer, frame);
                frames.Add(frame);
                times.Add(DateTime.Now);
                // Wakes the waiting pass as soon as the count is reached, ahead of the timeout.
                if (frames.Count == analyzeCount)
                    framesTaken.Set();
            }
        }

        public void SyncAnalyzeStrategy()
        {
            if (AnalyzeBegin != null)
                AnalyzeBegin(this, new EventArgsAnalyzeBegin(Guid.NewGuid(), analyzeCount));

            lock (framesTaken)
            {
                frames = new List<Bitmap>();
                times = new List<DateTime>();
                // The event stays set from the previous pass until this Reset, so without it
                // WaitOne would return at once.
                framesTaken.Reset();
            }
            framesTaken.WaitOne(waitTimeout);
            List<Bitmap> taken;
            lock (framesTaken)
            {
                taken = frames;
                // Closing the window under the lock stops more frames being added while taken is
                // analysed, so taken and times keep matching indexes.
                frames = null;
            }

            // After a timeout, taken can hold fewer than five frames or none; with none, only
            // Begin and End are raised.
            for (int i = 0; i < taken.Count; i++)
            {
                foreach (Rectangle region in analyze.Analyze(taken[i]))
                {
                    if (AnalyzeAlarm != null)
                        AnalyzeAlarm(this, new EventArgsAnalyzeAlarm(i, taken[i], times[i], region, RegionType.Rectangle));
                }
            }

            if (AnalyzeEnd != null)
                AnalyzeEnd(this, new EventArgsAnalyzeEnd());
        }
    }
}
