/*
 * Holds an application's install location and version text.
 */
namespace SolutionExplorerCLI
{
    public class ApplicationInstallationInfo
    {
        public string InstallationPath { get; set; }
        public string AppVersion { get; set; }
    }
}
