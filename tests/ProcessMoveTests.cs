/*
 * Checks ProcessMove.MoveFile on rows that GetInfo has already filled, since the target is
 * NewFilePath joined with NewFileName; the outcome shows in Status and Description.
 */
using System.IO;
using Series_Manager;
using Xunit;

namespace SeriesManager.Tests
{
    public class ProcessMoveTests : TestFolder
    {
        [Fact]
        public void MoveAfterGetInfoPutsTheFileInPlaceAndRemovesTheEmptiedFolder()
        {
            FileData file = Dropped("Harbour.Lights.S02", "Harbour.Lights.S02E01.avi");
            new ProcessInfo().GetInfo(file);

            new ProcessMove().MoveFile(file);

            Assert.Equal("Moved", file.Status);
            Assert.True(File.Exists(Path.Combine(file.NewFilePath, file.NewFileName)));
            // Harbour.Lights.S02 held only this file, so the emptied source folder is expected to
            // be gone.
            Assert.False(Directory.Exists(file.FilePath));
        }

        [Fact]
        public void MoveFailsOnAnExistingTargetOrAMissingSource()
        {
            // With overwriting off, an existing target must fail the move rather than be replaced.
            Program.Settings.OverwriteFiles = false;
            var processinfo = new ProcessInfo();
            FileData taken = Dropped("Downloads", "Harbour.Lights.S01E01.avi");
            FileData gone = Dropped("Downloads", "Harbour.Lights.S01E03.avi");
            processinfo.GetInfo(taken);
            processinfo.GetInfo(gone);
            Directory.CreateDirectory(taken.NewFilePath);
            File.WriteAllText(Path.Combine(taken.NewFilePath, taken.NewFileName), "already there");
            // The source is deleted only after GetInfo, so the row still has a target but nothing
            // to move.
            File.Delete(gone.FileFullPath);

            new ProcessMove().MoveFile(taken);
            new ProcessMove().MoveFile(gone);

            Assert.Equal("Failed", taken.Status);
            Assert.Equal("Unable to move file: File already exists!", taken.Description);
            // A failed move leaves the source where it was.
            Assert.True(File.Exists(taken.FileFullPath));
            Assert.Equal("Failed", gone.Status);
            Assert.Equal("Unable to move file: File does not exist!", gone.Description);
        }
    }
}
