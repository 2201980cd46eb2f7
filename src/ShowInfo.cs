using System.Collections.Generic;
using System.Linq;

namespace Series_Manager
{
    /// <summary>
    /// A show as the chosen online guide describes it, whichever guide that is.
    /// </summary>
    public class ShowInfo
    {
        public string source { get; set; }
        public string Name { get; set; }
        public string Started { get; set; }
        public string Genre { get; set; }
        public string Status { get; set; }
        public int TotalSeasons { get; set; }
        public List<Season> Seasons { get; set; } = new List<Season>();

        /// <summary>
        /// Matches on Season.SeasonNumber, not on the episode's own SeasonNumber, and looks
        /// through every season with that number. Returns null when none holds the episode.
        /// </summary>
        public Episode FindEpisode(int season, int episode)
        {
            return Seasons.Where(s => s.SeasonNumber == season)
                          .SelectMany(s => s.Episodes)
                          .FirstOrDefault(e => e.EpisodeNumber == episode);
        }
    }

    public class Season
    {
        public int SeasonNumber { get; set; }
        public List<Episode> Episodes { get; set; } = new List<Episode>();

        public Season(int SeasonNumber)
        {
            this.SeasonNumber = SeasonNumber;
        }
    }

    public class Episode
    {
        public int SeasonNumber { get; set; }
        public int EpisodeNumber { get; set; }
        public string Title { get; set; }
        public string AirDate { get; set; }

        public Episode()
        {
        }

        public Episode(int SeasonNumber, int EpisodeNumber, string Title)
        {
            this.SeasonNumber = SeasonNumber;
            this.EpisodeNumber = EpisodeNumber;
            this.Title = Title;
        }
    }
}
