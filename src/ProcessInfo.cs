/*
 * Turns a file path into a series match plus a proposed new name and folder. GetInfo either parses
 * the file name through ValidateFile or reuses the series, season and episode already on the
 * FileData. It then maps the title through names learned earlier, fetches the show from the
 * configured source via GetInfoFromSource, and builds the new name and path with Reformat. Results
 * and errors are written to the FileData's Status and Description rather than returned. One
 * instance keeps two lists across calls, title-to-name mappings and fetched shows, so later files
 * of the same show skip the online lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using TVDBLib;
using TVRageLib;

namespace Series_Manager
{
    class ProcessInfo
    {
       /// <summary>
       /// Result of parsing one file name; Season and Episode stay 0 and the strings other than
       /// CleanName stay null when nothing was found.
       /// </summary>
       public struct RegExResults
        {
            public string Title;
            public int Season;
            public int Episode;
            public string InvalidRules;
            public string TrashCollection;
            public string URLs;
            public string CleanName;
        }
       
        /// <summary>
        /// Cleans the name in a fixed order: URLs out, rejected words out, punctuation to spaces,
        /// whitespace collapsed. It then reads the title, season and episode. Example:
        /// Show.Name.S01E02.720p.mkv becomes Show Name S01E02 720p, giving Title Show Name, Season
        /// 1 and Episode 2.
        /// </summary>
        private RegExResults ValidateFile(string FullFilePath)
        {

            RegExResults TempResults = new RegExResults();

            string fileExt = Path.GetExtension(FullFilePath).ToLowerInvariant();
            string fileName = Path.GetFileNameWithoutExtension(FullFilePath);

            

            if (Program.Settings.RemoveURLs)
            {
                string URLs = Program.Settings.URLspattern;

                var MatchedURLs = Regex.Matches(fileName, URLs, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

                List<string> URLsLists = new List<string>();

                foreach (var URL in MatchedURLs)
                {
                    URLsLists.Add(URL.ToString());
                    // Each matched text is removed everywhere in the name before the rejected-word
                    // check runs, so words inside a link cannot cause a rejection.
                    fileName = fileName.Replace(URL.ToString(), "");
                }

                if (URLsLists.Count > 0) TempResults.URLs = String.Join(",", URLsLists.ToArray());
            }

            string InValidRules = Program.Settings.InvalidRulespattern;

            // Every hit is recorded, and GetInfo stops at any hit, so parsing after this removal
            // never feeds a match.
            var MatchedRules = Regex.Matches(fileName, InValidRules, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

            List<string> InValidRulesLists = new List<string>();

            foreach (var invalidrule in MatchedRules)
            {
                InValidRulesLists.Add(invalidrule.ToString());
                fileName = fileName.Replace(invalidrule.ToString(), "");
            }

            if (InValidRulesLists.Count > 0) TempResults.InvalidRules = String.Join(",", InValidRulesLists.ToArray());


            if (Program.Settings.RemoveInvalidCharacters)
            {
                // Keeps letters, digits and apostrophes; dots, dashes and underscores become
                // spaces, so the episode pattern sees separate words.
                fileName = Regex.Replace(fileName, @"[^a-zA-Z0-9']", " ");
            }
        

            // Collapses the runs of spaces left by the removals and replacements, and trims the
            // ends.
            fileName = Regex.Replace(fileName, @"\s+", " ").Trim();

            string SeriesEpisode = Program.Settings.SeriesEpisodepattern;

            // The configured pattern tries the s01e02, 1x02 and bare 102 forms; Title is the
            // lazily matched text before the earliest position where any form fits.
            Match match = Regex.Match(fileName, SeriesEpisode, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

            // A missing or zero number leaves the field at 0, which GetInfo reports as not found,
            // so season 0 is never accepted from a name.
            if (match.Groups["Season"].Success && match.Groups["Episode"].Success)
            {
                TempResults.Season = int.Parse(match.Groups["Season"].Value);
                TempResults.Episode = int.Parse(match.Groups["Episode"].Value);
                TempResults.Title = match.Groups["Title"].Value.Trim();

                // A name such as S01E02.avi leaves Title empty, so the parent folder names the
                // show. The title is the text before the first 'season', '-' or s plus digits, or
                // else the whole folder name. Example: the folder Lost - Season 1 gives 'Lost '
                // with its trailing space.
                if (TempResults.Title == "" && Program.Settings.UseFolderName)
                {
                    string pattern = Program.Settings.SeriesNameFromFolderpattern;
                    match = Regex.Match(Directory.GetParent(FullFilePath).Name, pattern, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                    if (match.Groups[0].Success)
                    {
                        TempResults.Title = match.Groups[0].Value;
                    }
                    else
                    {
                        TempResults.Title = Directory.GetParent(FullFilePath).Name;
                    }
                }
            }
            TempResults.CleanName = fileName + fileExt;

            return TempResults;

        }


        /// <summary>
        /// Fills InputData in place, and each early return leaves Status as Failed with the reason
        /// in Description.
        /// </summary>
        public void GetInfo(FileData InputData)
        {
            string FileFormat = Program.Settings.FileNameFormat;


            InputData.Status = "Loading";

            RegExResults ValidFileResults = new RegExResults(); 

            // Values already on the FileData are used only when all three are set; otherwise the
            // file name is parsed again.
            if (InputData.SeriesName == null || InputData.SeriesName == "" || InputData.SeriesSeason == 0 || InputData.SeriesEpisode == 0)
            {
                ValidFileResults = this.ValidateFile(InputData.FileFullPath);

                if (ValidFileResults.InvalidRules != null)
                {
                    InputData.Status = "Failed";
                    InputData.Description = "Invalid rule match: " + ValidFileResults.InvalidRules;
                    return;
                }

                if (ValidFileResults.Title == null || ValidFileResults.Title == "" || ValidFileResults.Season == 0 || ValidFileResults.Episode == 0)
                {

                    InputData.Status = "Failed";
                    // The checks run in order, so when several parts are missing the last one
                    // wins: no episode number overrides no season, which overrides no show name.
                    if (ValidFileResults.Title == null || ValidFileResults.Title == "")
                    {
                        InputData.Description = "Unable to find show name";
                    }
                    if (ValidFileResults.Season == 0)
                    {
                        InputData.Description = "No season number found";
                    }
                    if (ValidFileResults.Episode == 0)
                    {
                        InputData.Description = "No episode number found";
                    }

                    return;
                }
            }
            else
            {
                ValidFileResults.Title = InputData.SeriesName;
                ValidFileResults.Season = InputData.SeriesSeason;
                ValidFileResults.Episode = InputData.SeriesEpisode;
            }


            // Maps a parsed title to the name the source returned for it earlier, compared
            // case-insensitively; when several entries match, the last one wins.
            foreach (string item in CommonNames)
            {
                string[] split = item.Split(';');
                if (split[0].ToLowerInvariant() == ValidFileResults.Title.ToLowerInvariant())
                {
                    ValidFileResults.Title = split[1];
                }
            }


            // The cache is searched by the source's official name, ignoring case. A parsed title
            // 'abc' that resolves to 'ABC Show' would therefore miss the cache each time. The
            // mapping added below rewrites later titles, so those lookups hit the cache.
            ShowInfo info = GetInfoFromSource(ValidFileResults.Title, Program.Settings.source);
            if (info != null)
            {
                InputData.SeriesName = info.Name;
                InputData.SeriesSeason = ValidFileResults.Season;
                InputData.SeriesEpisode = ValidFileResults.Episode;

                if (ValidFileResults.Title != info.Name)
                {
                    CommonNames.Add(ValidFileResults.Title + ";" + info.Name);
                }


                // A null result is reported below as Episode Not Found.
                Episode ep = info.FindEpisode(ValidFileResults.Season, ValidFileResults.Episode);

                

                if (ep != null)
                {
                    InputData.Status = "Matched";
                    InputData.Description = info.Name;
                    InputData.SeriesEpisodeTitle = ep.Title;
                    // The new name keeps the original extension, lowercased and read from
                    // FileName, which must already be set.
                    string ext = Path.GetExtension(InputData.FileName).ToLowerInvariant();

                    InputData.NewFileName = Reformat(info, ValidFileResults.Season, ValidFileResults.Episode, ep, FileFormat) + ext;
                    // The folder pattern keeps path separators: isfolder cleans only the show name
                    // and title, not the whole path, and adds a trailing backslash.
                    InputData.NewFilePath = Reformat(info, ValidFileResults.Season, ValidFileResults.Episode, ep, Program.Settings.FilePathFormat, true);
                }
                else
                {
                    InputData.Status = "Failed";
                    // Example: season 3 episode 7 is written as s03e07.
                    InputData.Description = "Episode Not Found: " + info.Name + " s" + ValidFileResults.Season.ToString("d2") + "e" + ValidFileResults.Episode.ToString("d2");
                }
            }
            else
            {
                InputData.Status = "Failed";
                InputData.Description = "Show Not Found: " + ValidFileResults.Title;
            }

        }

        /// <summary>
        /// Expands placeholders in Format. $N is the name after alternate-name mapping, $S/$E the
        /// plain numbers, $S2/$E2 zero-padded to two digits, $T the title, $AD the air date.
        /// $N and $T lose characters invalid in a file name. Returns "" when show is null.
        /// </summary>
        public string Reformat(ShowInfo show, int seasonnumber, int episodenumber, Episode episode, string Format, bool isfolder = false)
        {
            List<string> Altkeys = Program.Settings.AlternateNames;

            string result = "";

            if (show != null)
            {
                string name = show.Name;

                // Entries are 'from;to' and are compared case-sensitively with the source's name;
                // when several entries match, the last one wins.
                foreach (string item in Altkeys)
                {
                    string[] split = item.Split(';');

                    if (split[0] == name)
                    {
                        name = split[1];
                    }
                }

                // Order matters: $S2 and $E2 must be replaced before $S and $E, or season 1 with
                // $S2 would give 12. Example: '$N - S$S2E$E2 - $T' for Lost, 1, 5, Pilot gives
                // 'Lost - S01E05 - Pilot'. episode must not be null here.
                result = Format.Replace("$N", RemoveInvalidFilePathCharacters(name))
                              .Replace("$S2", seasonnumber.ToString("d2"))
                              .Replace("$S", seasonnumber.ToString())
                              .Replace("$E2", episodenumber.ToString("d2"))
                              .Replace("$E", episodenumber.ToString())
                              .Replace("$T", RemoveInvalidFilePathCharacters(episode.Title))
                              .Replace("$AD", episode.AirDate).Trim();

                // Only file names get space replacement, and an empty replacement string turns it
                // off even when ReplaceSpaces is set.
                if (Program.Settings.ReplaceSpaces && !isfolder && Program.Settings.ReplaceSpacesWith != String.Empty)
                {
                    result = result.Replace(" ", Program.Settings.ReplaceSpacesWith);
                }

                if (isfolder)
                {
                    // Ensures exactly one trailing backslash; an empty result becomes a lone
                    // backslash.
                    string lastChar = result.Length > 0 ? result[result.Length - 1].ToString() : " ";

                    result = lastChar != @"\" ? result + @"\" : result;
                }
                else
                {
                    // Strips characters that are invalid in a file name from the whole result,
                    // including any path separators the format introduced.
                    result = RemoveInvalidFilePathCharacters(result, "");
                }

            }

            return result;
        }
        

        /// <summary>
        /// Builds a ShowInfo with one season holding one episode from the given values, in the
        /// shape Reformat reads: a Name plus an episode with Title and AirDate. No lookup or cache
        /// is involved.
        /// </summary>
        public ShowInfo CreateFakeShow(string showName, int seasonNumber, int episodeNumber, string episodeTitle)
        {
            List<Episode> Episodes;
            List<Season> Seasons;

            Episodes = new List<Episode>()
            {
                
                new Episode( seasonNumber, episodeNumber, episodeTitle )
                {
                    AirDate = "2009-10-15"
                }
            };

            Seasons = new List<Season>()
            {
                new Season( seasonNumber )
                {
                    Episodes = Episodes
                }
            };
            
            ShowInfo ShowInformation = new ShowInfo()
            {
                Name = showName,
                Seasons = Seasons
            };

            return ShowInformation;
           
        }

        /// <summary>
        /// Builds a character class from both invalid-character sets, escaped, and replaces every
        /// occurrence; the default replacement deletes them. Example: 'What?: Part 1' becomes 'What
        /// Part 1'.
        /// </summary>
        public static string RemoveInvalidFilePathCharacters(string filename, string replaceChar = "")
        {
            string regexSearch = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
            var r = new Regex(string.Format("[{0}]", Regex.Escape(regexSearch)));
            return r.Replace(filename, replaceChar);

        }

        /// <summary>
        /// Entries are 'parsed title;official name', added by GetInfo after each successful lookup
        /// whose title differed from the returned name.
        /// </summary>
        private List<string> CommonNames = new List<string>();

        /// <summary>
        /// Shows fetched so far, in fetch order; this class only ever appends to the list.
        /// </summary>
        private List<ShowInfo> ShowListCache = new List<ShowInfo>();

        /// <summary>
        /// Passing checkCache as false forces a fresh fetch, but the result is still appended to
        /// the cache. Unrecognised source names fall back to TVRage.com.
        /// </summary>
        public ShowInfo GetInfoFromSource(string showname, string source, bool checkCache = true)
        {
            ShowInfo results;

            if (checkCache)
            {
                foreach (ShowInfo cachedInfo in ShowListCache)
                {
                    // Compares, ignoring case, against the name the source returned, not the title
                    // that was searched.
                    if (cachedInfo.Name.ToLowerInvariant() == showname.ToLowerInvariant())
                    {
                        return cachedInfo;
                    }
                }
            }

            switch (source)
            {
                case "TVRage.com":
                    {
                        results = GetInfo_TVRage(showname);
                        break;
                    }
                case "theTVDB.com":
                    {
                        results = GetInfo_TVDB(showname);
                        break;
                    }
                default:
                    {
                        results = GetInfo_TVRage(showname);
                        break;
                    }
            }
            // A failed lookup is not cached, so the same missing title is searched again for each
            // file.
            if (results != null)
            {
                ShowListCache.Add(results);
            }
            return results;
        }



        /// <summary>
        /// Takes the first search hit and copies its seasons and episodes into the ShowInfo shape,
        /// returning null when the search finds nothing. TotalSeasons must be numeric text, or
        /// int.Parse throws.
        /// </summary>
        private ShowInfo GetInfo_TVRage(string showname)
        {
            TVRageLib.TVRage getInfo = new TVRageLib.TVRage();
            ShowInfo result = new ShowInfo();
            List<TVRageLib.Show> showlist = getInfo.FindShow(showname);
            if (showlist.Count > 0)
            {
                TVRageLib.Show ShowInformation = getInfo.GetShowInfo(showlist[0]);

                result.source = "TVRage.com";
                result.Name = ShowInformation.Name;
                result.Started = ShowInformation.Started;
                result.Genre = ShowInformation.Genre;
                result.Status = ShowInformation.Status;
                result.TotalSeasons = int.Parse(ShowInformation.TotalSeasons);

                foreach (TVRageLib.Season season in ShowInformation.Seasons)
                {
                    Season sn = new Season(season.SeasonNumber);
                    foreach (TVRageLib.Episode episode in season.Episodes)
                    {
                        Episode ep = new Episode();

                        ep.EpisodeNumber = episode.EpisodeNumber;
                        ep.Title = episode.Title;
                        ep.SeasonNumber = episode.SeasonNumber;
                        ep.AirDate = episode.AirDate;
                        sn.Episodes.Add(ep);
                    }

                    result.Seasons.Add(sn);
                }
            }
            else
            {
                return null;
            }
            return result;
        }

      

        /// <summary>
        /// Finds the first matching series, then downloads its full record and regroups its flat
        /// episode list into seasons.
        /// </summary>
        private ShowInfo GetInfo_TVDB(string showname)
        {
            TVDBLib.TVDB getInfo = new TVDBLib.TVDB(Program.SettingsDir);
            ShowInfo result = new ShowInfo();
            TVDBLib.Series series = getInfo.GetFirstSeries(showname);
            if (series != null)
            {
                result.source = "theTVDB.com";
                result.Name = series.SeriesName;
                result.Started = series.FirstAired;
                result.Genre = series.Genre;
                result.Status = series.Status;

                TVDBLib.SeriesFull ShowInformation = getInfo.GetSeriesFullInformation(series.ID);

                List<TVDBLib.Episode> flatep = ShowInformation.Episodes;
                Season sn = new Season(0);

                // Relies on the episodes arriving grouped and ascending by season. Example: S1E1,
                // S1E2, S2E1 give the Seasons list [empty 0, 1 with two episodes, 2].
                foreach (TVDBLib.Episode episode in flatep)
                {


                    // Closes the season being built when the episode's season differs from the
                    // count so far, so Seasons[n] is season n. A show without specials starts with
                    // the empty placeholder Season(0).
                    if (result.Seasons.Count != int.Parse(episode.SeasonNumber))
                    {

                        result.Seasons.Add(sn);
                        sn = new Season(int.Parse(episode.SeasonNumber));

                    }

                    Episode ep = new Episode();
                    ep.EpisodeNumber = int.Parse(episode.EpisodeNumber);
                    ep.Title = episode.EpisodeName;
                    ep.SeasonNumber = int.Parse(episode.SeasonNumber);
                    ep.AirDate = episode.FirstAired;
                    sn.Episodes.Add(ep);

                }
                result.Seasons.Add(sn);

                // This count includes season 0, specials or placeholder.
                result.TotalSeasons = result.Seasons.Count;
            }
            else
            {
                return null;
            }

            return result;
        }
    }
}
