// Stand-in for the TVRageLib library and the TVRage.com guide behind it, which can't be reached
// here. It answers from the sample guide Guide.xml; only what ProcessInfo calls is here.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GuideStandIns;

namespace TVRageLib
{
    public class TVRage
    {
        /// <summary>
        /// The shows whose name contains the text, ignoring case; empty when none does. Only the
        /// name is filled in: GetShowInfo gives the rest.
        /// </summary>
        public List<Show> FindShow(string name)
        {
            return GuideFile.Find(name).Select(s => new Show { Name = (string)s.Attribute("name") }).ToList();
        }

        public Show GetShowInfo(Show show)
        {
            XElement found = GuideFile.Shows().First(s => (string)s.Attribute("name") == show.Name);

            List<Season> seasons = found.Elements("Episode")
                .GroupBy(e => (int)e.Attribute("season"))
                .OrderBy(g => g.Key)
                .Select(g => new Season
                {
                    SeasonNumber = g.Key,
                    Episodes = g.Select(e => new Episode
                    {
                        SeasonNumber = g.Key,
                        EpisodeNumber = (int)e.Attribute("number"),
                        Title = (string)e.Attribute("title"),
                        AirDate = (string)e.Attribute("airdate")
                    }).OrderBy(e => e.EpisodeNumber).ToList()
                }).ToList();

            return new Show
            {
                Name = show.Name,
                Started = (string)found.Attribute("started"),
                Genre = (string)found.Attribute("genre"),
                Status = (string)found.Attribute("status"),
                // Specials (season 0) are not counted.
                TotalSeasons = seasons.Count(s => s.SeasonNumber > 0).ToString(),
                Seasons = seasons
            };
        }
    }

    public class Show
    {
        public string Name { get; set; }
        public string Started { get; set; }
        public string Genre { get; set; }
        public string Status { get; set; }
        public string TotalSeasons { get; set; }
        public List<Season> Seasons { get; set; } = new List<Season>();
    }

    public class Season
    {
        public int SeasonNumber { get; set; }
        public List<Episode> Episodes { get; set; } = new List<Episode>();
    }

    public class Episode
    {
        public int SeasonNumber { get; set; }
        public int EpisodeNumber { get; set; }
        public string Title { get; set; }
        public string AirDate { get; set; }
    }
}
