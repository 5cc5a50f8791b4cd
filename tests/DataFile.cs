using System;
using System.IO;

namespace TrueSuite.Tests
{
    /// <summary>
    /// A temporary folder holding the TrueSuite data file, which the TRUESUITE_DATA_FILE setting
    /// points at while a test runs.
    /// </summary>
    public class DataFile : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public DataFile()
        {
            Directory.CreateDirectory(Folder);
        }

        public void Write(string xml)
        {
            string path = Path.Combine(Folder, "TrueSuite.xml");
            File.WriteAllText(path, xml);
            Environment.SetEnvironmentVariable("TRUESUITE_DATA_FILE", path);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TRUESUITE_DATA_FILE", null);
            Directory.Delete(Folder, true);
        }
    }
}
