/*
 * Checks where Program looks for Settings.xml, and how XMLSettings.Read copes with a saved file
 * and with a broken one.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Series_Manager;
using Xunit;

namespace SeriesManager.Tests
{
    public class SettingsTests : TestFolder
    {
        [Fact]
        public void SettingsLiveBesideTheProgramOnlyWhenASettingsFileLiesThere()
        {
            string programFolder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            string portable = Path.Combine(programFolder, "Settings.xml");
            // A file named Settings.xml beside the assembly, even a bare empty element, makes the
            // program keep its settings there; the finally block removes it so the rest of the run
            // sees the user folder.
            File.WriteAllText(portable, "<Settings />");
            try
            {
                Program.InitializeDefaultFolderPaths();
                Assert.Equal(programFolder, Program.SettingsDir);
                Assert.Equal(portable, Program.XMLFilePath);
            }
            finally
            {
                File.Delete(portable);
            }

            // Without that file the settings go to a Series Manager folder under the user's
            // application data.
            Program.InitializeDefaultFolderPaths();
            string userFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Series Manager");
            Assert.Equal(userFolder, Program.SettingsDir);
            Assert.Equal(Path.Combine(userFolder, "Settings.xml"), Program.XMLFilePath);
        }

        [Fact]
        public void ReadKeepsSavedValuesAndFallsBackToDefaultsOnABrokenFile()
        {
            string file = Path.Combine(Root, "Settings.xml");
            // Every saved value differs from the defaults, so reading it back proves it came from
            // the file.
            var saved = new XMLSettings { source = "theTVDB.com", FileNameFormat = "$N $S2x$E2", AutoScroll = false };
            saved.AlternateNames.Add("Harbour Lights;Harbour Lights (2008)");
            // Written as XMLSettings.Save writes it: Save itself names WPF's MessageBox, which
            // Mono cannot load.
            using (var stream = File.Create(file))
            {
                new XmlSerializer(typeof(XMLSettings)).Serialize(stream, saved);
            }

            XMLSettings read = XMLSettings.Read(file);
            Assert.Equal("theTVDB.com", read.source);
            Assert.Equal("$N $S2x$E2", read.FileNameFormat);
            Assert.False(read.AutoScroll);
            Assert.Equal(new[] { "Harbour Lights;Harbour Lights (2008)" }, read.AlternateNames);
            Assert.Equal(saved.UniqueID, read.UniqueID);

            // Cut-off XML: Read gives back default settings instead of throwing, and keeps not
            // even the source written before the break.
            File.WriteAllText(file, "<Settings><source>theTVDB.com");
            read = XMLSettings.Read(file);
            Assert.Equal("TVRage.com", read.source);
            Assert.Equal("$N - S$S2E$E2 - $T", read.FileNameFormat);
        }
    }
}
