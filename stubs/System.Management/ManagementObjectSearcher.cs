// STAND-IN for Windows' WMI (System.Management): WMI is a Windows service, and Mono's
// ManagementObjectSearcher.Get throws NotImplementedException. Only the members LogicalDisk calls,
// answering "select * from Win32_LogicalDisk" from this machine's DriveInfo.GetDrives().
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class EnumerationOptions
    {
        public TimeSpan Timeout { get; set; }
    }

    public class PropertyData
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class ManagementObject : IDisposable
    {
        public List<PropertyData> Properties { get; } = new List<PropertyData>();

        public object this[string propertyName]
        {
            get { return Properties.First(p => p.Name == propertyName).Value; }
        }

        public void Dispose() { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string _className;

        public ManagementObjectSearcher(string queryString)
        {
            _className = queryString.Split(' ').Last();
        }

        public EnumerationOptions Options { get; } = new EnumerationOptions();

        public IEnumerable<ManagementObject> Get()
        {
            if (!string.Equals(_className, "Win32_LogicalDisk", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Only Win32_LogicalDisk is answered here: " + _className);
            // One object per disk, as WMI gives; a mount point listed twice is a single disk.
            var seen = new HashSet<string>();
            foreach (DriveInfo drive in DriveInfo.GetDrives().Where(d => seen.Add(d.Name)))
            {
                var mo = new ManagementObject();
                Add(mo, "Name", () => drive.Name);
                Add(mo, "Description", () => drive.DriveType.ToString());
                Add(mo, "VolumeName", () => drive.VolumeLabel);
                Add(mo, "FileSystem", () => drive.DriveFormat);
                Add(mo, "FreeSpace", () => (ulong)drive.TotalFreeSpace);
                Add(mo, "Size", () => (ulong)drive.TotalSize);
                Add(mo, "DriveType", () => (uint)drive.DriveType);
                yield return mo;
            }
        }

        // A property the drive cannot give (not ready, no access) is null, as in WMI.
        private static void Add(ManagementObject mo, string name, Func<object> value)
        {
            object result;
            try { result = value(); }
            catch (Exception) { result = null; }
            mo.Properties.Add(new PropertyData { Name = name, Value = result });
        }

        public void Dispose() { }
    }
}
