/*
 * Holds all user settings as public fields that XmlSerializer writes to and reads from a settings
 * XML file. Field initializers supply the defaults. On load, the serializer builds a default
 * instance and overwrites only the fields present in the file, so older files still get defaults
 * for newer fields. Read falls back to a fresh default instance when the file is missing or fails
 * to parse.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Windows;



namespace Series_Manager
{
    [XmlRoot("Settings")]
    public class XMLSettings
    {
        public string source = "TVRage.com";

        public bool ShowHorizontalGridLines;
        public bool AutoScroll = true;
        public bool AutoSizeColumns = true;
        public bool ReplaceSpaces;
        public bool CheckForUpdatesOnStartup = true;
        public bool OverwriteFiles = true;
        public bool DeleteEmptyDirectories = true;
        public string FileNameFormat = "$N - S$S2E$E2 - $T";
        /// <summary>
        /// The default folder format is the user's Videos folder, then the show name and season
        /// number, ending in a backslash.
        /// </summary>
        public string FilePathFormat = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) + @"\$N\Season $S\";
        public bool SearchSubFolders = true;
        public string FileFilter = "*.avi|*.mkv|*.srt|*.sub|*.mp4|";
        public bool UseFolderName = true;
        public List<string> AlternateNames = new List<string>();
        public string ReplaceSpacesWith = "";
        public bool RemoveEmptyFolders = true;
        public List<ColumnCollectionSettings> HeaderOrderAndSize = new List<ColumnCollectionSettings>();
        public bool RemoveInvalidCharacters = true;

        public bool RemoveURLs = true;

        public string URLspattern = @"(?i)\b((?:https?://|www\d{0,3}[.]|[a-z0-9.\-]+[.][a-z]{2,4}/)(?:[^\s()<>]+|\(([^\s()<>]+|(\([^\s()<>]+\)))*\))+(?:\(([^\s()<>]+|(\([^\s()<>]+\)))*\)|[^\s`!()\[\]{};:'.,<>?«»]))";

        public string InvalidRulespattern = @"sample|nuked";

        /// <summary>
        /// Accepts s01e02 or s1 e 2, 1x02, and a bare 102 or 1002 style number. In the bare form
        /// the season is 0 to 19 and not preceded by a 2, and the episode is exactly two digits.
        /// Example: Show 305 gives season 3, episode 5.
        /// </summary>
        public string SeriesEpisodepattern = @"(?<Title>^.*?)(?=s(?<Season>\d+)( *?)e( *?)(?<Episode>\d+)|(?<Season>\d+)( *?)x( *?)(?<Episode>\d+)|(?<Season>(?<!2)[01]?\d)( *?)(?<Episode>\d{2}(?!\d)))";

        public string SeriesNameFromFolderpattern = @"(^.*?)(?=season|-|s\d+)";

        /// <summary>
        /// A new GUID is made for each construction; once saved, loading replaces it with the
        /// stored value, so it stays stable.
        /// </summary>
        public string UniqueID = GetUniqueID();

        public XMLSettings()
        {

            ApplyDefaultValues(this);
        }

        public void Save()
        {
            Save(Program.XMLSettingsFile);
        }

        public void Save(string filePath)
        {
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                }

                // FileMode.Create truncates an existing file, and failures are shown in a message
                // box rather than rethrown.
                XmlSerializer serializer = new XmlSerializer(typeof(XMLSettings));

                using (FileStream stream = new FileStream(filePath, FileMode.Create))
                {
                    serializer.Serialize(stream, this);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        public static XMLSettings Read()
        {
            return Read(Program.XMLSettingsFile);

        }

        public static XMLSettings Read(string filePath)
        {
            if (!Directory.Exists(Path.GetDirectoryName(filePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            }

            if (File.Exists(filePath))
            {
                try
                {

                    XmlSerializer serializer = new XmlSerializer(typeof(XMLSettings));

                    using (FileStream stream = new FileStream(filePath, FileMode.Open))
                    {
                        return (XMLSettings)serializer.Deserialize(stream);
                    }
                    
                }
                catch (Exception e)
                {
                    // Parse or IO errors are only written to the console, and control falls
                    // through to a default instance.
                    Console.WriteLine(e.ToString());
                }

            }

            return new XMLSettings();
        }

        private static string GetUniqueID()
        {
            Guid id = Guid.NewGuid();

            return id.ToString();
        }

        public struct ColumnCollectionSettings
        {
            public string Name;
            public double size;
            public int index;
        }


        /// <summary>
        /// Sets each property that TypeDescriptor reports with a DefaultValueAttribute to that
        /// attribute's value.
        /// </summary>
        public static void ApplyDefaultValues(object self)
        {
            foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(self))
            {
                DefaultValueAttribute attrib = prop.Attributes[typeof(DefaultValueAttribute)] as DefaultValueAttribute;
                if (attrib != null)
                    prop.SetValue(self, attrib.Value);
            }
        }

    }
}
