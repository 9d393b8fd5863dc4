using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Text;
using Ellemex.License;
using SolutionExplorerCLI;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Security.Principal;
using System.Reflection;

namespace Ellemex.Recode.Utilities
{
    public static class Utils
    {
        #region Data Types
        #endregion Data Types

        #region Enum's
        public enum FileVersionComparison { Same, Newer, Older, Error };
        #endregion Enum's
        
        #region Constructor
        static Utils()
        {
            string basePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);

            UserXmlPath = System.IO.Path.Combine(basePath, "Ellemex\\Ellemex 2028\\Ellemex Recode\\", "Xml");
            UserSettingsPath = System.IO.Path.Combine(basePath, "Ellemex\\Ellemex 2028\\Ellemex Recode\\", "settings.xml");
            UserBaseProfileInfoXmlPath = Path.Combine(UserXmlPath, "UserBaseProfiles.xml");
            GetJobsXmlPath = System.IO.Path.Combine(UserXmlPath, "Jobs.xml");
        }
        #endregion Constructor


        #region Paths
        public static string UserXmlPath { get; private set; }
        public static string UserSettingsPath { get; private set; }
        public static string UserBaseProfileInfoXmlPath  { get; private set; }
        public static string GetUserLogFolderPath()
        {
            string logPath = Path.Combine(UserXmlPath, @"Logs");
            if (!Directory.Exists(logPath))
            {
                Directory.CreateDirectory(logPath);
            }

            return logPath;
        }
        public static string GetJobsXmlPath { get; private set; }

        #endregion Paths

        #region Common helpers

        public static string ClearPath(string path)
        {
            return path.Replace("\\\\", "/").Trim();
        }

        public static Boolean SameStringNoCase(string str1, string str2)
        {
            return (0 == String.Compare(str1, str2, StringComparison.OrdinalIgnoreCase));
        }

        private static string _kwikMediaFileName = null;
        public static string KwikMediaFileName
        {
            get
            {
                if (string.IsNullOrEmpty(_kwikMediaFileName))
                {
                    _kwikMediaFileName = Path.GetFileName(GetEllemexKwikMediaFullPath());
                }

                return _kwikMediaFileName;
            }
        }
        public static long Size(this DirectoryInfo dirInfo)
        {
            long dirSize = 0;
            DirectoryInfo [] subDirs = dirInfo.GetDirectories();
            foreach (DirectoryInfo subDirInfo in subDirs)
            {
                dirSize += subDirInfo.Size();
            }

            FileInfo [] fileInfos = dirInfo.GetFiles();
            foreach (FileInfo fileInfo in fileInfos)
            {
                dirSize += fileInfo.Length;
            }

            return dirSize;
        }

        private static DriveInfo GetDriveInfo(string path)
        {
            path = path.Trim();
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            if (!Directory.Exists(path))
            {
                path = Path.GetPathRoot(path);
                if (string.IsNullOrEmpty(path))
                {
                    return null;
                }
            }

            char driveLetter = path.ToUpper()[0];
            if (driveLetter >= 'A' && driveLetter <= 'Z')
            {
                return new DriveInfo(path[0].ToString());
            }

            return null;
        }

        public static bool IsOpticalDrive(string path)
        {
            DriveInfo driveInfo = GetDriveInfo(path);
            return driveInfo != null && driveInfo.DriveType == DriveType.CDRom;
        }

        public static DriveInfo IsOpticalOrRemovableDrive(string path)
        {
            DriveInfo driveInfo = GetDriveInfo(path);
            return driveInfo == null || driveInfo.DriveType != DriveType.CDRom && driveInfo.DriveType != DriveType.Removable ? null : driveInfo;
        }

        public static DriveInfo IsHddPath(string path)
        {
            DriveInfo driveInfo = GetDriveInfo(path);
            return driveInfo == null || driveInfo.DriveType != DriveType.Fixed ? null : driveInfo;
        }

        public static string GetFileNameByFullPath(string fullFilePath)
        {
            return (!string.IsNullOrEmpty(fullFilePath) && File.Exists(fullFilePath)) ? Path.GetFileName(fullFilePath) : String.Empty;
        }

        public static String GetEllemexKwikMediaFullPath()
        {
            String nkmPath = GetEllemexApplicationPath(Ellemex.License.EllemexApplicationId.KwikMedia);
            if (!string.IsNullOrEmpty(nkmPath))
            {
                return nkmPath;
            }

            string nkmPath2 = Path.Combine(Environment.GetEnvironmentVariable("programfiles"), @"Ellemex\KM\KwikMedia.exe");
            return File.Exists(nkmPath2) ? nkmPath2 : String.Empty;
        }

        public static String GetEllemexApplicationVersion(EllemexApplicationId applicationID)
        {
            SolutionExplorer solutionExplorerInstance = null;
            try
            {
#if DEBUG
                Output("[GetEllemexApplicationVersion] Crash Candidate: Solution Explorer");
#endif
                solutionExplorerInstance = SEFactory.CreateSolutionExplorerInstance((int)applicationID);
                if (solutionExplorerInstance == null || !solutionExplorerInstance.IsInstalledApp((int)applicationID))
                {
                    return String.Empty;
                }

                ApplicationInstallationInfo applicationInstallationInfo = solutionExplorerInstance[(int)applicationID];
                if (applicationInstallationInfo != null && File.Exists(applicationInstallationInfo.InstallationPath))
                {
                    return applicationInstallationInfo.AppVersion;
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }

            return string.Empty;
        }


        public static String GetEllemexApplicationPath(EllemexApplicationId applicationID)
        {
            SolutionExplorer solutionExplorerInstance = null;
            try
            {
#if DEBUG
                Output("[GetEllemexApplicationPath] Crash Candidate: Solution Explorer");
#endif
                solutionExplorerInstance = SEFactory.CreateSolutionExplorerInstance((int)applicationID);
                if (solutionExplorerInstance == null || !solutionExplorerInstance.IsInstalledApp((int)applicationID))
                {
                    return String.Empty;
                }

                ApplicationInstallationInfo applicationInstallationInfo = solutionExplorerInstance[(int)applicationID];
                if (applicationInstallationInfo != null)
                {
                    string appPath = applicationInstallationInfo.InstallationPath;
                    if (File.Exists(appPath))
                    {
                        return appPath;
                    }
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }

            return string.Empty;
        }

        public static void InstallAIComponents(string device)
        {
            string appPath = GetEllemexApplicationPath(EllemexApplicationId.NMLPlayer);
            
            if (!(string.IsNullOrEmpty(appPath)) && File.Exists(appPath))
            {
                string strArgument = "\"--ns-arguments={\\\"type\\\":\\\"open\\\",\\\"page\\\":\\\"update\\\",\\\"appid\\\":\\\"292,291\\\",\\\"device\\\":\\\"";
                strArgument += device;
                strArgument += "\\\"}\"";

                Process.Start(appPath, strArgument);
            }
        }

        public static string GetCurrentLanguageName()
        {
            return Thread.CurrentThread.CurrentCulture.Name;
        }

        public static string GetDefaultTagForSubtitles()
        {
            return Thread.CurrentThread.CurrentCulture.ThreeLetterWindowsLanguageName;
        }

        public static bool IsApplicationInstalled(EllemexApplicationId applicationID)
        {
            return !String.IsNullOrEmpty(GetEllemexApplicationPath(applicationID));
        }

        #region EllemexMiniHub helpers
        public static String GetEllemexMiniHubFullPath()
        {
            //we are trying to locate MiniHub Path, by searching in KwikMedia.exe path.
            String nkmPath = Utils.GetEllemexKwikMediaFullPath();
            if (String.IsNullOrEmpty(nkmPath) || !File.Exists(nkmPath))
            {
                return String.Empty;
            }

            String miniHubDir = System.IO.Path.GetDirectoryName(nkmPath);

            // NK3: MiniHub was renamed to NM
            string path = Path.Combine(miniHubDir, "MediaBrowser.exe");
            if (File.Exists(path))
            {
                return path;
            }

            path = Path.Combine(miniHubDir, "MiniHub.exe");
            return File.Exists(path) ? path : String.Empty;
        }


        public static Boolean IsEllemexMiniHubInstalled()
        {
            return System.IO.File.Exists(GetEllemexMiniHubFullPath());
        }
        #endregion EllemexMiniHub helpers
        #endregion Common helpers

        #region File Versions
        public static FileVersionComparison CompareFileVersions(String file1, String file2)
        {
            FileVersionComparison res = FileVersionComparison.Error;
            if (System.IO.File.Exists(file1) && System.IO.File.Exists(file2))
            {
                FileVersionInfo vi1 = FileVersionInfo.GetVersionInfo(file1);
                FileVersionInfo vi2 = FileVersionInfo.GetVersionInfo(file2);

                if (vi1.FileMajorPart > vi2.FileMajorPart)
                {
                    res = FileVersionComparison.Newer;
                }
                else if (vi1.FileMajorPart < vi2.FileMajorPart)
                {
                    res = FileVersionComparison.Older;
                }
                else
                {
                    if (vi1.FileMinorPart > vi2.FileMinorPart)
                    {
                        res = FileVersionComparison.Newer;
                    }
                    else if (vi1.FileMinorPart < vi2.FileMinorPart)
                    {
                        res = FileVersionComparison.Older;
                    }
                    else
                    {
                        if (vi1.FileBuildPart > vi2.FileBuildPart)
                        {
                            res = FileVersionComparison.Newer;
                        }
                        else if (vi1.FileBuildPart < vi2.FileBuildPart)
                        {
                            res = FileVersionComparison.Older;
                        }
                        else
                        {// Major.Minor.Build are the same ,compare the private int
                            if (vi1.FilePrivatePart > vi2.FilePrivatePart)
                            {
                                res = FileVersionComparison.Newer;
                            }
                            else if (vi1.FilePrivatePart < vi2.FilePrivatePart)
                            {
                                res = FileVersionComparison.Older;
                            }
                            else
                            {
                                res = FileVersionComparison.Same;
                            }
                        }
                    }
                }
            }
            return res;
        }
        #endregion File Versions
        #region Shell
        public static string GetShellFileTypeName(string fileName)
        {
            NativeMethods.SHFILEINFO fileInfoStructure = new NativeMethods.SHFILEINFO();
            NativeMethods.SHGetFileInfo(fileName, 128, ref fileInfoStructure, (uint)Marshal.SizeOf(fileInfoStructure), 0x000000400 | 0x00000010);
            return fileInfoStructure.szTypeName;
        }

        public static System.Drawing.Icon GetIcon(String strPath)
        {
            // Create the Shared Shell Instance Object
            NativeMethods.SHFILEINFO shInfo = new NativeMethods.SHFILEINFO();
            int cbSHFileInfo = Marshal.SizeOf(shInfo);
            NativeMethods.SHGFI flags = NativeMethods.SHGFI.Icon | NativeMethods.SHGFI.UseFileAttributes;
            
            // Send the ICO Request into 'shInfo' variable
            NativeMethods.SHGetFileInfo(strPath, 256, ref shInfo, (uint)cbSHFileInfo, (uint)flags);

            // The copy has its own handle, so the shell's one is destroyed here.
            Icon icon = (Icon)Icon.FromHandle(shInfo.hIcon).Clone();
            NativeMethods.DestroyIcon(shInfo.hIcon);
            return icon;
        }
        #endregion Shell

        #region Output

        public static void Output(String msg)
        {
            NativeMethods.OutputDebugString(msg);
        }

        #endregion Output

        #region Conversions

        public static long ToLong(string value, ref bool bOK)
        {
            long result;
            bOK = Int64.TryParse(value, out result);
            return result;
        }

        public static double ToDouble(string value, ref bool bOK)
        {
            double result;
            bOK = Double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result);
            return result;
        }

        #endregion Conversions

        #region Resources

        /// <summary>
        /// Opens the resource whose name ends with resourceName in the assembly file
        /// resourceFileParent, which lies in this library's folder; null when there is none.
        /// </summary>
        public static Stream GetEmbededResPath(string resourceName, string resourceFileParent)
        {
            string folder = Path.GetDirectoryName(typeof(Utils).Assembly.Location);
            Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, resourceFileParent));
            string name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(resourceName));
            return name == null ? null : assembly.GetManifestResourceStream(name);
        }

        #endregion Resources

        public static int GetGCDBySubtraction(int value1, int value2)
        {
            while (value1 != 0 && value2 != 0)
            {
                if (value1 > value2)
                    value1 -= value2;
                else
                    value2 -= value1;
            }
            return Math.Max(value1, value2);
        }


    }
}

namespace Ellemex.Recode.Utilities
{
    // Helper class to render XML file.
    public class XmlDoc
    {
        public XElement Xml { get; set; }
        public XNamespace Namespace { get; set; }

        public bool IsLoaded
        {
            get
            {
                return Xml != null;
            }
        }

        public XmlDoc()
        {
            Xml = null;
        }

        public XmlDoc(XElement xElement)
        {
            Xml = xElement;
        }

        public XmlDoc(String path)
        {
            LoadFromFile(path);
        }

        protected bool LoadFromFile(String path)
        {
            try
            {
                Xml = XElement.Load(path, LoadOptions.PreserveWhitespace);
                if (Xml != null)
                {
                    Namespace = Xml.GetDefaultNamespace() ?? string.Empty;
                }
            }
            catch (System.Exception)
            {
                Xml = null;
            }
            return IsLoaded;
        }

        public XElement GetElement(String path, XElement root)
        {
            string[] keys = path.Split('/');
            foreach (string key in keys)
            {
                root = root.Element(Namespace + key);
                if (root == null)
                {
                    break;
                }
            }

            return root;
        }

        public XElement GetElement(String path)
        {
            return GetElement(path, this.Xml);
        }

        public IEnumerable<XElement> GetElements(String path)
        {
            XElement elem = GetElement(path, this.Xml);
            if (elem != null)
            {
                foreach (XElement child in elem.Elements())
                {
                    yield return child;
                }
            }
        }

        public IEnumerable<XElement> GetElements(String path, string elementName)
        {
            XElement elem = GetElement(path, this.Xml);
            if (elem != null)
            {
                foreach (XElement child in elem.Elements(Namespace + elementName))
                {
                    yield return child;
                }
            }
        }

        public String GetValue(String path, XElement root)
        {
            XElement elem = GetElement(path, root);
            return (elem != null) ? elem.Value : null;
        }

        public bool SetValue(String path, String value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return false;
            }

            XElement elem = GetElement(path);
            if (elem != null && elem.Value != value)
            {
                elem.Value = value;
                return true;
            }

            return false;
        }

        public String GetValue(String path)
        {
            XElement elem = GetElement(path);

            return (elem != null) ? elem.Value : null;
        }

        public void Save(String fullPath, bool writeBOM = false)
        {
            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.Encoding = new UTF8Encoding(writeBOM, false);
            writerSettings.Indent = true;
            writerSettings.IndentChars = "\t";

            string directoryPath = Path.GetDirectoryName(fullPath);
            if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(fullPath, writerSettings);
            try
            {
                Xml.Save(writer);
            }
            finally
            {
                writer.Close();
            }
        }

        public static XAttribute CreateAttribute(string name, Object attribute, Object defaultValue = null)
        {
            return Object.Equals(attribute, defaultValue) ? null : new XAttribute(name, attribute);
        }

        public static XAttribute CreateStringAttribute(string name, string attribute)
        {
            return (String.IsNullOrEmpty(attribute)) ? null : new XAttribute(name, attribute);
        }
    }
}

namespace Ellemex.Recode.Utilities
{
    public static class XMLExtensions
    {
        public static void AddAttribute(this XElement element, string name, Object attribute, bool condition)
        {
            if (!condition || null == element)
            {
                return;
            }

            element.Add(new XAttribute(name, attribute));
        }

        public static string GetAttribute(this XElement element, string name, string defaultValue = "")
        {
            XAttribute result = element.Attribute(name);
            if (null == result)
            {
                return defaultValue;
            }

            return result.Value;
        }

        public static int GetIntAttribute(this XElement element, string name, int defaultValue = 0)
        {
            int result;
            XAttribute attr = element.Attribute(name);
            if (null == attr || !Int32.TryParse(attr.Value, out result))
            {
                return defaultValue;
            }

            return result;
        }

        public static long GetLongAttribute(this XElement element, string name, long defaultValue = 0)
        {
            long result;
            XAttribute attr = element.Attribute(name);
            if (null == attr || !Int64.TryParse(attr.Value, out result))
            {
                return defaultValue;
            }

            return result;
        }

        public static double GetDoubleAttribute(this XElement element, string name, double defaultValue = 0)
        {
            double result;
            XAttribute attr = element.Attribute(name);
            if (null == attr || !Double.TryParse(attr.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out result))
            {
                return defaultValue;
            }

            return result;
        }

        public static Boolean GetBoolAttribute(this XElement element, string name, bool defaultValue = false)
        {
            Boolean result;
            XAttribute attr = element.Attribute(name);
            if (null == attr || !Boolean.TryParse(attr.Value, out result))
            {
                return defaultValue;
            }

            return result;
        }

        public static T GetEnumAttribute<T>(this XElement element, string name, T defaultValue)
            where T : struct
        {
            T result;
            XAttribute attr = element.Attribute(name);
            if (null == attr || !Enum.TryParse<T>(attr.Value, out result))
            {
                return defaultValue;
            }

            return result;
        }
    }
}
