/*
 * Defines the contract for writing out alarm groups and the data they carry. A group holds where
 * and in which pass the alarms arose, and AlarmInfo entries are added one at a time by a long key.
 * Each AlarmInfo keeps one alarm's frame, time and region, fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using IAlarm.RegionFunction;

namespace IAlarm
{
    /// <summary>
    /// Takes one finished alarm group; FileAlarmWriter writes it to disk as text plus images.
    /// </summary>
    public interface IAlarmWriter
    {
        void Write(EventArgsAlarmGroupInfo groupInfo);
    }

    /// <summary>
    /// The alarms of one analysis pass at one camera position, kept in key order; alarms with
    /// the same key keep the order in which they came.
    /// </summary>
    public class EventArgsAlarmGroupInfo : EventArgs
    {
        private Guid groupID;
        private string areaName;
        private string deviceName;
        private short horizon;
        private short vertical;
        private int analyzeCount;
        /// <summary>
        /// keys and alarms are parallel lists that change together only in Add, so index i of one
        /// belongs to index i of the other.
        /// </summary>
        private List<long> keys = new List<long>();
        private List<AlarmInfo> alarms = new List<AlarmInfo>();

        public EventArgsAlarmGroupInfo(Guid groupID, string areaName, string deviceName, short horizon, short vertical, int analyzeCount)
        {
            this.groupID = groupID;
            this.areaName = areaName;
            this.deviceName = deviceName;
            this.horizon = horizon;
            this.vertical = vertical;
            this.analyzeCount = analyzeCount;
        }

        public Guid GroupID
        {
            get { return groupID; }
        }

        public string AreaName
        {
            get { return areaName; }
        }

        public string DeviceName
        {
            get { return deviceName; }
        }

        public short Horizon
        {
            get { return horizon; }
        }

        public short Vertical
        {
            get { return vertical; }
        }

        public int AnalyzeCount
        {
            get { return analyzeCount; }
        }

        public IList<AlarmInfo> Alarms
        {
            // A read-only wrapper over the live list. Callers cannot add through it, but alarms
            // added later still show in it.
            get { return alarms.AsReadOnly(); }
        }

        /// <summary>
        /// Scans back from the end past keys greater than the new one, so an equal key lands after
        /// the existing ones. For example, keys 1,3,3,5 and a new key 3 stop at index 3, giving
        /// 1,3,3,3,5. Adding keys in rising order needs no scan.
        /// </summary>
        public void Add(long key, AlarmInfo info)
        {
            int index = keys.Count;
            while (index > 0 && keys[index - 1] > key)
                index--;
            keys.Insert(index, key);
            alarms.Insert(index, info);
        }
    }

    /// <summary>
    /// One alarm of a group: the frame it was found in, its index and time within the pass, and the
    /// region.
    /// </summary>
    public class AlarmInfo
    {
        private Guid groupID;
        private int frameIndex;
        /// <summary>
        /// The bitmap is held by reference as passed, so whoever shares it sees the same image.
        /// </summary>
        private Bitmap alarmFrame;
        private DateTime alarmTime;
        private Rectangle alarmRegion;
        private RegionType alarmRegionType;

        public AlarmInfo(Guid groupID, int frameIndex, Bitmap alarmFrame, DateTime alarmTime, Rectangle alarmRegion, RegionType alarmRegionType)
        {
            this.groupID = groupID;
            this.frameIndex = frameIndex;
            this.alarmFrame = alarmFrame;
            this.alarmTime = alarmTime;
            this.alarmRegion = alarmRegion;
            this.alarmRegionType = alarmRegionType;
        }

        public Guid GroupID
        {
            get { return groupID; }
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
}
