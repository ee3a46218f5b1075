/*
 * Loads the XML configuration on first use of SingleConfig and answers every later lookup from
 * that one in-memory document, so edits to the file afterwards are not seen. GetAreaDeviceList
 * gives the device names of each area. GetConfigInfo finds a device element by area and device
 * name and wraps it in a ConfigInfo, whose indexer reads settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using IConfig;

namespace VideoConfig
{
    /// <summary>
    /// Reads VideoConfig.xml from the application's base folder: areas holding devices, every
    /// setting an attribute, looked up on the device, then its area, then the root.
    /// </summary>
    public class FileConfigReader
    {
        private static FileConfigReader singleConfig;
        private XmlDocument document = new XmlDocument();

        private FileConfigReader()
        {
            // Throws if the file is missing or not well-formed; singleConfig then stays null, so
            // the next access tries again.
            document.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VideoConfig.xml"));
        }

        public static FileConfigReader SingleConfig
        {
            get
            {
                // Locking on the type makes the load happen once even when threads race for the
                // first access.
                lock (typeof(FileConfigReader))
                {
                    if (singleConfig == null)
                        singleConfig = new FileConfigReader();
                    return singleConfig;
                }
            }
        }

        public Dictionary<string, List<string>> GetAreaDeviceList()
        {
            Dictionary<string, List<string>> list = new Dictionary<string, List<string>>();
            // Only Area elements directly under the root count, and only Device elements directly
            // under an area.
            foreach (XmlElement area in document.DocumentElement.SelectNodes("Area"))
            {
                List<string> devices = new List<string>();
                foreach (XmlElement device in area.SelectNodes("Device"))
                    devices.Add(device.GetAttribute("name"));
                // If two areas share a name, the later one replaces the earlier.
                list[area.GetAttribute("name")] = devices;
            }
            return list;
        }

        /// <summary>
        /// The settings of a device, or null where the area holds no device of that name.
        /// </summary>
        public IConfigInfo GetConfigInfo(string areaName, string deviceName)
        {
            foreach (XmlElement device in document.DocumentElement.SelectNodes("Area/Device"))
            {
                // If an area and device name pair repeats, the first match in document order wins.
                if (((XmlElement)device.ParentNode).GetAttribute("name") == areaName && device.GetAttribute("name") == deviceName)
                    return new ConfigInfo(device);
            }
            return null;
        }

        private class ConfigInfo : IConfigInfo
        {
            private XmlElement element;

            public ConfigInfo(XmlElement element)
            {
                this.element = element;
            }

            public string this[string key]
            {
                get
                {
                    // Walks up from the device through the area to the root. The XmlDocument
                    // itself is not an XmlElement, so the loop stops there. For example, with
                    // cruisewait set on both area and root, the area's value is returned.
                    for (XmlElement node = element; node != null; node = node.ParentNode as XmlElement)
                    {
                        if (node.HasAttribute(key))
                            return node.GetAttribute(key);
                    }
                    return null;
                }
            }
        }
    }
}
