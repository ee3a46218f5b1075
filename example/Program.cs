/*
 * Builds a window with the VideoBase control on the left, a panel on the right that the control
 * gets as DecodeShow, and a status label below. On load it picks a device, then logs in, opens
 * video and starts cruising and analysing. On closing it stops these in reverse order. Each Alarm
 * raises a counter and posts a status line to the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using IAlarm;
using Video;

namespace Example
{
    /// <summary>
    /// Hosts the control for the first device of the settings: live video shown beside it, the
    /// camera cruising and analysing, and the count of alarms raised.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Form form = new Form();
            form.ClientSize = new Size(660, 270);
            VideoBase video = new VideoBase();
            video.SetBounds(0, 0, 320, 240);
            Panel show = new Panel();
            show.SetBounds(330, 0, 320, 240);
            Label status = new Label();
            status.SetBounds(0, 245, 650, 20);
            form.Controls.AddRange(new Control[] { video, show, status });
            video.DecodeShow = show;

            int alarms = 0;
            // The label is set through BeginInvoke so that it changes on the form's thread,
            // whichever thread raises Alarm. alarms is read only when the posted delegate runs, so
            // the count shown can already include later alarms.
            video.Alarm += delegate(object sender, EventArgsAlarmGroupInfo e)
            {
                alarms++;
                form.BeginInvoke(new MethodInvoker(delegate { status.Text = string.Format("{0} {1} at {2}: {3} alarms", e.AreaName, e.DeviceName, e.Horizon, alarms); }));
            };
            form.Load += delegate
            {
                // Only the first area the dictionary yields is used, and the loop breaks after
                // taking that area's first device.
                foreach (KeyValuePair<string, List<string>> area in VideoBase.GetAreaDeviceList())
                {
                    video.Initialize(area.Key, area.Value[0]);
                    break;
                }
                video.LoginEncoder();
                video.OpenVideo();
                video.StartCruise();
                video.StartAnalyze();
            };
            form.FormClosing += delegate
            {
                video.StopAnalyze();
                video.StopCruise();
                video.CloseVideo();
                video.LogoutEncoder();
            };
            Application.Run(form);
        }
    }
}
