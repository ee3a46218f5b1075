using System;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using IAlarm;
using VideoConfig;
using VideoFile;

namespace Video
{
    /// <summary>
    /// Writes an alarm group under the device's setting alarm: a text file for the group and
    /// each alarm's frame as an image beside it, named after the text file and the alarm's number.
    /// </summary>
    public class FileAlarmWriter : IAlarmWriter
    {
        public void Write(EventArgsAlarmGroupInfo groupInfo)
        {
            string basePath = FileConfigReader.SingleConfig.GetConfigInfo(groupInfo.AreaName, groupInfo.DeviceName)["alarm"];
            string file = FilePath.GetDatePathTimeFile(basePath, groupInfo.AreaName, groupInfo.DeviceName, DateTime.Now, "txt");

            StringBuilder text = new StringBuilder();
            text.AppendLine(string.Format("{0} {1} {2} {3} {4} {5}", groupInfo.GroupID, groupInfo.AreaName, groupInfo.DeviceName, groupInfo.Horizon, groupInfo.Vertical, groupInfo.AnalyzeCount));
            for (int i = 0; i < groupInfo.Alarms.Count; i++)
            {
                AlarmInfo info = groupInfo.Alarms[i];
                text.AppendLine(string.Format("{0} {1:yyyy-MM-dd HH:mm:ss.fff} {2} {3}", info.FrameIndex, info.AlarmTime, info.AlarmRegion, info.AlarmRegionType));
                info.AlarmFrame.Save(string.Format("{0}_{1}.bmp", Path.ChangeExtension(file, null), i), ImageFormat.Bmp);
            }
            File.WriteAllText(file, text.ToString());
        }
    }
}
