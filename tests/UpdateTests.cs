/*
 * Points xmlOnlineUpdate at a local feed file, which XDocument.Load reads just as it reads a URL,
 * and checks what GetXMLData leaves in NewVersion and DownloadLink.
 */
using System;
using System.IO;
using Series_Manager;
using Xunit;

namespace SeriesManager.Tests
{
    public class UpdateTests : TestFolder
    {
        [Fact]
        public void StartupCheckKeepsWhatTheFeedNamesAndForgetsItWhenTheFeedIsUnreadable()
        {
            string feed = Path.Combine(Root, "update.xml");
            File.WriteAllText(feed, "<Update><Version>0.9.1.0</Version><Link>http://localhost/sm-0.9.1.zip</Link></Update>");
            var update = new xmlOnlineUpdate { URL = feed };

            // An older version: nothing is shown (a message box could not even start here).
            update.GetXMLData();
            // Both values are kept even though the version is not newer.
            Assert.Equal(new Version(0, 9, 1, 0), update.NewVersion);
            Assert.Equal("http://localhost/sm-0.9.1.zip", update.DownloadLink);

            update.URL = Path.Combine(Root, "missing.xml");
            update.GetXMLData();
            // ReadFeed clears both before loading, so the failed read does not leave the earlier
            // values behind.
            Assert.Null(update.NewVersion);
            Assert.Null(update.DownloadLink);
        }
    }
}
