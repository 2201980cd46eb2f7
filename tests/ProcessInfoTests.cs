/*
 * Runs ProcessInfo over files made by TestFolder.Dropped and checks what GetInfo writes into each
 * FileData row: Status, Description, NewFileName and NewFilePath, with shows and titles taken from
 * Guide.xml. Failures are checked by their exact Description text, and the last test calls
 * CreateFakeShow and Reformat directly, as the edit popup does for one row.
 */
using System.Linq;
using Series_Manager;
using Xunit;

namespace SeriesManager.Tests
{
    public class ProcessInfoTests : TestFolder
    {
        [Fact]
        public void GetInfoFromTVRageMatchesAndFormatsNameAndFolder()
        {
            FileData file = Dropped("Downloads", "Harbour.Lights.S01E02.720p.AVI");
            var processinfo = new ProcessInfo();

            // Expected from Harbour.Lights.S01E02.720p.AVI: dots read as spaces, the guide's title
            // for season 1 episode 2, a lowercase extension, and an unpadded Season 1 folder from
            // the path format Root\$N\Season $S\.
            processinfo.GetInfo(file);

            Assert.Equal("Matched", file.Status);
            Assert.Equal("Harbour Lights", file.Description);
            Assert.Equal("Harbour Lights - S01E02 - The Lighthouse Keeper.avi", file.NewFileName);
            Assert.Equal(Root + @"\Harbour Lights\Season 1\", file.NewFilePath);

            // A title in the folder format loses what a folder name can't hold.
            Program.Settings.FilePathFormat = Root + @"\$N\$T\";
            FileData titled = Dropped("Downloads", "Harbour.Lights.S01E03.avi");
            processinfo.GetInfo(titled);
            Assert.Equal(Root + @"\Harbour Lights\EitherOr\", titled.NewFilePath);
        }

        [Fact]
        public void GetInfoFromTheTVDBKeepsEverySeasonOnce()
        {
            // Switching the source makes GetInfo search the guide through TVDB, which returns one
            // flat episode list; the lowercase name and the 3x02 form must still match.
            Program.Settings.source = "theTVDB.com";
            FileData file = Dropped("Downloads", "copper valley 3x02.mkv");
            var processinfo = new ProcessInfo();

            processinfo.GetInfo(file);

            Assert.Equal("Matched", file.Status);
            Assert.Equal("Copper Valley - S03E02 - Cave-In.mkv", file.NewFileName);
            // What the Series Info popup lists: every season above 0.
            ShowInfo show = processinfo.GetInfoFromSource("Copper Valley", "theTVDB.com");
            // Each number must appear once, so the flat list has to end up as one Season per
            // number; the filter drops the specials kept under season 0.
            Assert.Equal(new[] { 1, 2, 3 }, show.Seasons.Select(s => s.SeasonNumber).Where(n => n > 0));
            // A show without specials.
            show = processinfo.GetInfoFromSource("The Quiet Hours", "theTVDB.com");
            Assert.Equal(new[] { 1, 2 }, show.Seasons.Select(s => s.SeasonNumber).Where(n => n > 0));
        }

        [Fact]
        public void GetInfoFailsWithTheReason()
        {
            var processinfo = new ProcessInfo();
            FileData invalid = Dropped("Downloads", "Harbour.Lights.S01E02.SAMPLE.avi");
            FileData noEpisode = Dropped("Downloads", "Harbour.Lights.avi");
            FileData unknown = Dropped("Downloads", "Unknown.Show.S01E01.avi");
            FileData missing = Dropped("Downloads", "Harbour.Lights.S05E01.avi");

            foreach (FileData file in new[] { invalid, noEpisode, unknown, missing })
            {
                processinfo.GetInfo(file);
                Assert.Equal("Failed", file.Status);
            }

            // The episode in the last text is written lowercase as s05e01, unlike the S05E01 in
            // the file name.
            Assert.Equal("Invalid rule match: SAMPLE", invalid.Description);
            Assert.Equal("No episode number found", noEpisode.Description);
            Assert.Equal("Show Not Found: Unknown Show", unknown.Description);
            Assert.Equal("Episode Not Found: Harbour Lights s05e01", missing.Description);
        }

        [Fact]
        public void BareEpisodeTakesTheShowFromItsFolder()
        {
            // The file name holds only S02E01, so the show name has to come from the folder,
            // without its "- Season 2" part.
            FileData file = Dropped("The Quiet Hours - Season 2", "S02E01.avi");

            new ProcessInfo().GetInfo(file);

            Assert.Equal("Matched", file.Status);
            Assert.Equal("The Quiet Hours - S02E01 - Dawn.avi", file.NewFileName);
        }

        [Fact]
        public void EditSetFormatsWithAlternateNameAndReplacedSpaces()
        {
            // An alternate name is stored as the guide's name and the name to use, separated by a
            // semicolon.
            Program.Settings.AlternateNames.Add("Harbour Lights;Harbour Lights (2008)");
            Program.Settings.ReplaceSpaces = true;
            Program.Settings.ReplaceSpacesWith = ".";
            var processinfo = new ProcessInfo();

            // As popupEditItemSet_Click does for one row.
            ShowInfo show = processinfo.CreateFakeShow("Harbour Lights", 2, 3, "Last Ferry");
            Episode episode = show.FindEpisode(2, 3);
            // Reformat gives the name without extension; with false as its last argument
            // ReplaceSpaces acts, while the folder call with true keeps the spaces, as the two
            // expected values show.
            string name = processinfo.Reformat(show, 2, 3, episode, Program.Settings.FileNameFormat, false) + ".avi";
            string folder = processinfo.Reformat(show, 2, 3, episode, Program.Settings.FilePathFormat, true);

            Assert.Equal("Harbour.Lights.(2008).-.S02E03.-.Last.Ferry.avi", name);
            Assert.Equal(Root + @"\Harbour Lights (2008)\Season 2\", folder);
        }
    }
}
