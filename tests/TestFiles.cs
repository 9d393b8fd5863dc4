using System;
using System.IO;
using Xunit;

// Tests share the registry, the XML error handler and stderr, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JobManager.Tests
{
    static class TestFiles
    {
        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "jobmanager-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Write(string dir, string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }
    }
}
