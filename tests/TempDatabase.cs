using System;
using System.IO;
using Draleria.TVSPro.Controller;
using Xunit;

// The data layer keeps one database path and password for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Draleria.TVSPro.Tests
{
    /// <summary>
    /// A new database file in a folder of its own, opened through the Controller as the program
    /// opens it; the folder goes when the test ends.
    /// </summary>
    public class TempDatabase : IDisposable
    {
        public const string Password = "geheim";
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "tvs-" + Guid.NewGuid().ToString("N"));
        public readonly string File;

        public TempDatabase()
        {
            File = Path.Combine(Folder, "TeletasterIRP.sdf");
            Assert.True(Controller.Controller.Init(File, Password));
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
