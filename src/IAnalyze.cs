/*
 * Declares the analysis algorithm and the strategy that feeds it frames, with the data of the
 * strategy's three events. A strategy is given an IAnalyze and receives decoded frames through
 * InputVideoStream. On each SyncAnalyzeStrategy call it raises AnalyzeBegin, any number of
 * AnalyzeAlarm and then AnalyzeEnd, as FrameAnalyzeStrategy does.
 */
using System;
using System.Drawing;
using IAlarm.RegionFunction;

namespace IAnalyze
{
    /// <summary>
    /// The image-analysis algorithm: the regions of a frame that raise an alarm.
    /// </summary>
    public interface IAnalyze
    {
        /// <summary>
        /// An empty array means the frame raises no alarm; FrameAnalyzeStrategy raises one
        /// AnalyzeAlarm per rectangle.
        /// </summary>
        Rectangle[] Analyze(Bitmap frame);
    }

    public interface IAnalyzeStrategy
    {
        event EventHandler<EventArgsAnalyzeBegin> AnalyzeBegin;
        event EventHandler<EventArgsAnalyzeAlarm> AnalyzeAlarm;
        event EventHandler<EventArgsAnalyzeEnd> AnalyzeEnd;

        IAnalyze Analyze { get; set; }

        /// <summary>
        /// Takes one YV12 frame of width by height pixels, in the form the player's DecodeCallback
        /// delivers.
        /// </summary>
        void InputVideoStream(IntPtr buffer, int width, int height);
        /// <summary>
        /// Runs one whole pass before returning; in FrameAnalyzeStrategy this blocks for up to its
        /// wait timeout.
        /// </summary>
        void SyncAnalyzeStrategy();
    }

    public class EventArgsAnalyzeBegin : EventArgs
    {
        /// <summary>
        /// Identifies the pass; FrameAnalyzeStrategy makes a new one for each pass.
        /// </summary>
        private Guid groupID;
        private int analyzeCount;

        public EventArgsAnalyzeBegin(Guid groupID, int analyzeCount)
        {
            this.groupID = groupID;
            this.analyzeCount = analyzeCount;
        }

        public Guid GroupID
        {
            get { return groupID; }
        }

        public int AnalyzeCount
        {
            get { return analyzeCount; }
        }
    }

    public class EventArgsAnalyzeAlarm : EventArgs
    {
        /// <summary>
        /// Position of the frame within its pass, counted from 0.
        /// </summary>
        private int frameIndex;
        private Bitmap alarmFrame;
        private DateTime alarmTime;
        private Rectangle alarmRegion;
        private RegionType alarmRegionType;

        public EventArgsAnalyzeAlarm(int frameIndex, Bitmap alarmFrame, DateTime alarmTime, Rectangle alarmRegion, RegionType alarmRegionType)
        {
            this.frameIndex = frameIndex;
            this.alarmFrame = alarmFrame;
            this.alarmTime = alarmTime;
            this.alarmRegion = alarmRegion;
            this.alarmRegionType = alarmRegionType;
        }

        public int FrameIndex
        {
            get { return frameIndex; }
        }

        public Bitmap AlarmFrame
        {
            get { return alarmFrame; }
        }

        public DateTime AlarmTime
        {
            get { return alarmTime; }
        }

        public Rectangle AlarmRegion
        {
            get { return alarmRegion; }
        }

        public RegionType AlarmRegionType
        {
            get { return alarmRegionType; }
        }
    }

    /// <summary>
    /// Carries no data; it only marks the end of a pass.
    /// </summary>
    public class EventArgsAnalyzeEnd : EventArgs
    {
    }
}
