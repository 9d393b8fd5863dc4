/*
 * Finds where a third-party application is installed by reading string values under a
 * local-machine registry key named by the numeric application id. Each value name is an executable
 * path and its data is a timestamp. getAppPath picks the existing file with the latest parseable
 * timestamp. IsInstalledApp and the indexer both build on it, and the indexer adds the file's
 * version. The current language is taken from the current thread's culture.
 */
using Microsoft.Win32;
using Ellemex.License;
using SolutionExplorerCLI;
using System;
using System.Collections.Generic;
using System.Linq;

public class SolutionExplorer
{
    #region List of Functions for Getting and setting 3rd party exe paths from registry
    public static String getAppPath(EllemexApplicationId appId)
    {
        // The enum is cast to its integer value, so the last part of the subkey is the id number;
        // an id of 5 ends the path with "5".
        String key = "Software\\Microsoft\\Windows\\CurrentVersion\\Installer\\neropack\\" + ((int) appId).ToString();

        List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
        GetAllValuesFromKey(Microsoft.Win32.Registry.LocalMachine, key, values);

        string retVal = string.Empty;
        string retValFrom = string.Empty;

        if (values.Any())
        {
            foreach (var pair in values)
            {
                // Entries whose path is empty or no longer on disk are skipped, so such a record
                // can never be returned.
                if (IsFileExist(pair.Key))
                {
                    // first time
                    if (retVal == string.Empty)
                    {
                        retVal = pair.Key;
                        retValFrom = pair.Value;
                    }
                    else // check timestamp.
                    {
                        try
                        {
                            // Parsing uses the current culture's date format. If either value
                            // fails to parse, the catch keeps the current choice. An equal
                            // timestamp also keeps it, so the earlier entry in registry order
                            // wins.
                            DateTime thisFrom = DateTime.Parse(pair.Value);
                            DateTime prevFrom = DateTime.Parse(retValFrom);

                            if (thisFrom > prevFrom)
                            {
                                retVal = pair.Key;
                                retValFrom = pair.Value;
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
        }

        // An empty string, not null, means no existing file was found; IsInstalledApp and the
        // indexer test for string.Empty.
        return retVal;
    }

    public bool IsInstalledApp(int appId)
    {
        return getAppPath((EllemexApplicationId)appId) != string.Empty;
    }

    /// <summary>
    /// The install record that getAppPath picks and the file version of that file; null when
    /// there is none.
    /// </summary>
    public ApplicationInstallationInfo this[int appId]
    {
        get
        {
            string path = getAppPath((EllemexApplicationId)appId);
            if (path == string.Empty)
                return null;
            // FileVersion can be null when the file has no version resource.
            return new ApplicationInstallationInfo
            {
                InstallationPath = path,
                AppVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(path).FileVersion
            };
        }
    }

    private static bool IsFileExist(string path)
    {
        if (path == "")
            return false;
        return System.IO.File.Exists(path);
    }

    /// <summary>
    /// Copies each string-typed value of the subkey into the list as name and data pairs, skipping
    /// values of other types. It returns -1 when the key does not exist and 0 otherwise, including
    /// when an exception is caught. A failure part-way therefore leaves the pairs already added in
    /// the list.
    /// </summary>
    private static int GetAllValuesFromKey(RegistryKey rootkey
                                   , string subKey
                                   , List<KeyValuePair<string, string>> values)
    {
        try
        {
            RegistryKey key;

            // Opened read-only, and closed when reading ends.
            key = rootkey.OpenSubKey(subKey, false);

            using (key)
            {
                if (key != null)
                {
                    string[] valueNames = key.GetValueNames();

                    if (valueNames != null)
                    {
                        foreach (string valueName in valueNames)
                        {
                            string val = key.GetValue(valueName) as string;

                            if (val != null)
                            {
                                values.Add(new KeyValuePair<string, string> (valueName, val));
                            }
                        }
                    }
                }
                else
                    return -1;
            }
        }
        catch (Exception)
        {
            return 0;
        }
        return 0;
    }

    // this is a wranning function, we only allow logic writing them but not invoking them,
    // as long as we open the writing door, those 3rd party exe might overwrite the path,
    // it will raise hearacheing issues.
    public static void setAppPath(EllemexApplicationId appId, string path)
    {
    }
   #endregion

   #region List of Functions for Getting and setting Current Language of Software

    /// <summary>
    /// Returns a culture tag such as "en-US"; the invariant culture gives an empty string.
    /// </summary>
    public static string getCurrentLanguage()
    {
        return System.Threading.Thread.CurrentThread.CurrentCulture.Name;
    }

    public static void setCurrentLanguage(string lang)
    {

    }
    #endregion
}
