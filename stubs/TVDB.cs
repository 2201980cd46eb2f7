// Stand-in for the TVDBLib library and the theTVDB.com guide behind it, which can't be reached
// here. It answers from the sample guide Guide.xml; only what ProcessInfo calls is here.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GuideStandIns;

namespace TVDBLib
{
    public class TVDB
    {
        /// <summary>
        /// The real library keeps its cache in this folder; the sample guide needs none.
        /// </summary>
        public TVDB(string folder)
        {
        }

        /// <summary>
        /// The first show whose name contains the text, ignoring case, or null.
        /// </summary>
        public Series GetFirstSeries(string name)
        {
            XElement found = GuideFile.Find(name).FirstOrDefault();
            if (found == null)
            {
                return null;
            }

            return new Series
            {
                ID = (string)found.Attribute("id"),
                SeriesName = (string)found.Attribute("name"),
                FirstAired = (string)found.Attribute("started"),
                Genre = (string)found.Attribute("genre"),
                Status = (string)found.Attribute("status")
            };
        }

        /// <summary>
        /// All episodes of the show in one flat list, ordered by season then episode, with
        /// specials under season 0.
        /// </summary>
        public SeriesFull GetSeriesFullInformation(string id)
        {
            XElement found = GuideFile.Shows().First(s => (string)s.Attribute("id") == id);

            return new SeriesFull
            {
                Episodes = found.Elements("Episode")
                    .OrderBy(e => (int)e.Attribute("season"))
                    .ThenBy(e => (int)e.Attribute("number"))
                    .Select(e => new Episode
                    {
                        SeasonNumber = (string)e.Attribute("season"),
                        EpisodeNumber = (string)e.Attribute("number"),
                        EpisodeName = (string)e.Attribute("title"),
                        FirstAired = (string)e.Attribute("airdate")
                    }).ToList()
            };
        }
    }

    public class Series
    {
        public string ID { get; set; }
        public string SeriesName { get; set; }
        public string FirstAired { get; set; }
        public string Genre { get; set; }
        public string Status { get; set; }
    }

    public class SeriesFull
    {
        public List<Episode> Episodes { get; set; } = new List<Episode>();
    }

    public class Episode
    {
        public string SeasonNumber { get; set; }
        public string EpisodeNumber { get; set; }
        public string EpisodeName { get; set; }
        public string FirstAired { get; set; }
    }
}
