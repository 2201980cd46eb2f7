using System;
using System.IO;
using Series_Manager;
using Xunit;

// The program keeps its settings in static Program.Settings, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SeriesManager.Tests
{
    /// <summary>
    /// Gives each test default settings, a temp folder, and a target path format inside it.
    /// </summary>
    public abstract class TestFolder : IDisposable
    {
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "sm-" + Guid.NewGuid().ToString("N"));

        protected TestFolder()
        {
            Directory.CreateDirectory(Root);
            Program.Settings = new XMLSettings();
            Program.Settings.FilePathFormat = Root + @"\$N\Season $S\";
        }

        /// <summary>
        /// Creates the file and makes its row as MainWindow.AddFileToCollection does.
        /// </summary>
        protected FileData Dropped(string folder, string name)
        {
            Directory.CreateDirectory(Path.Combine(Root, folder));
            string path = Path.Combine(Root, folder, name);
            File.WriteAllText(path, name);
            var fileInfo = new FileInfo(path);
            return new FileData(path)
            {
                FileName = fileInfo.Name,
                FilePath = fileInfo.DirectoryName,
                FileCreatedDateTime = fileInfo.CreationTime,
                NewFileName = ""
            };
        }

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }
}
