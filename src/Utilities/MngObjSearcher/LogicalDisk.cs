/*
 * Reads every logical disk through the WMI Win32_LogicalDisk class and returns its properties as
 * text. GetAllLogicalDisk runs one query with a 30-second timeout and turns each disk's non-empty
 * property values into a name-to-text dictionary. Each dictionary is stored under the disk's
 * lowercased name with a trailing backslash. Each step is logged, and any exception is logged and
 * ends the scan, so the caller gets the disks read so far instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

using BackItUp.NLogger;

namespace Utilities.MngObjSearcher
{
    public class LogicalDisk
    {
        /// <summary>
        /// WMI property names that callers can look up in each disk's inner dictionary. A key is
        /// present only when its value was non-empty.
        /// </summary>
        public const string PROPERTY_DESCRIPTION = "Description";
        public const string PROPERTY_VOLUMENAME = "VolumeName";
        public const string PROPERTY_NAME = "Name";
        public const string PROPERTY_VOLUMESERIALNUMBER = "VolumeSerialNumber";
        public const string PROPERTY_FREESPACE = "FreeSpace";
        public const string PROPERTY_SIZE = "Size";
        public const string PROPERTY_PROVIDERNAME = "ProviderName";

        private const string key_Win32_LogicalDisk = "Win32_LogicalDisk";
        /// <summary>
        /// Returns an empty dictionary if the query fails before the first disk is read.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> GetAllLogicalDisk()
        {
            Dictionary<string, Dictionary<string, string>> deviceIdList = new Dictionary<string, Dictionary<string, string>>();

            LogHelper.DefaultLogger.Info("========GetAllLogicalDisk Start========");
            try
            {
                using (ManagementObjectSearcher moSearcher = new ManagementObjectSearcher("select * from Win32_LogicalDisk"))
                {
                    int diskCount = 0;

                    // Limits how long the WMI operations may wait to 30 seconds.
                    moSearcher.Options.Timeout = new TimeSpan(0, 0, 30);
                    foreach (ManagementObject mo in moSearcher.Get())
                    {
                        LogHelper.DefaultLogger.InfoFormat("===Disk [{0}] Info Start===", diskCount);

                        // Each object is disposed once its properties are copied.
                        using (mo)
                        {
                            string diskName = string.Empty;
                            Dictionary<string, string> infoList = new Dictionary<string, string>();

                            try
                            {
                                // Falls back to the object's string form if reading Name throws,
                                // for example when it is null.
                                diskName = mo["Name"].ToString();
                            }
                            catch
                            {
                                diskName = mo.ToString();
                            }

                            // Normalizes the key, so "C:" becomes "C:\" and, after the ToLower
                            // below, "c:\".
                            if (!diskName.EndsWith("\\"))
                            {
                                diskName += "\\";
                            }

                            foreach (var pro in mo.Properties)
                            {
                                string key = pro.Name;
                                string value = string.Empty;

                                if (pro.Value != null && pro.Value.ToString() != "")
                                {
                                    // Each array element is followed by a space, so a UInt16[] of
                                    // 3 and 4 becomes "3 4 ". Other types use ToString.
                                    switch (pro.Value.GetType().ToString())
                                    {
                                        case "System.String[]":
                                            string[] str = (string[])pro.Value;

                                            var strRet = "";
                                            foreach (var item in str)
                                            {
                                                strRet += item + " ";
                                            }

                                            value = strRet;
                                            break;
                                        case "System.UInt16[]":
                                            ushort[] shortData = (ushort[])pro.Value;

                                            var tempRet = "";
                                            foreach (var item in shortData)
                                            {
                                                tempRet += item.ToString() + " ";
                                            }

                                            value = tempRet;
                                            break;
                                        default:
                                            value = pro.Value.ToString();
                                            break;
                                    }
                                }

                                // Null or empty values are left out, so a missing key means the
                                // disk had no value for it.
                                if (!string.IsNullOrEmpty(value))
                                {
                                    infoList.Add(key, value);

                                    LogHelper.DefaultLogger.InfoFormat("===key:{0}, value:{1}", key, value);
                                }
                            }

                            // A second disk with the same lowercased name makes Add throw, which
                            // ends the scan in the catch below.
                            deviceIdList.Add(diskName.ToLower(), infoList);
                        }

                        LogHelper.DefaultLogger.InfoFormat("===Disk [{0}] Info End===", diskCount);
                        diskCount++;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.DefaultLogger.Error("GetAllLogicalDisk", ex);
            }

            LogHelper.DefaultLogger.Info("========GetAllLogicalDisk End========");
            return deviceIdList;
        }
    }
}
