/*
 * Builds dated file paths under a base folder, creating the folders on the way, for files such as
 * alarm records.
 */
using System;
using System.IO;

namespace VideoFile
{
    public static class FilePath
    {
        /// <summary>
        /// basePath/areaName/deviceName/yyyy-MM-dd/HHmmssfff.extension, the folder created.
        /// </summary>
        public static string GetDatePathTimeFile(string basePath, string areaName, string deviceName, DateTime time, string extension)
        {
            string folder = Path.Combine(basePath, areaName, deviceName, time.ToString("yyyy-MM-dd"));
            Directory.CreateDirectory(folder);
            // At 14:05:09.123 this gives 140509123.txt; two calls within the same millisecond give
            // the same name.
            return Path.Combine(folder, time.ToString("HHmmssfff") + "." + extension);
        }
    }
}
