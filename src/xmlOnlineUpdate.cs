using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

namespace Series_Manager
{
    /// <summary>
    /// Checks the update feed, a small XML file naming the newest version and where to get it:
    /// &lt;Update&gt;&lt;Version&gt;1.2.0.0&lt;/Version&gt;&lt;Link&gt;http://...&lt;/Link&gt;&lt;/Update&gt;.
    /// The message boxes live in methods of their own, so reading and comparing need no window.
    /// </summary>
    public class xmlOnlineUpdate
    {
        public string URL = "http://seriesmanager.example/update.xml";

        // What the last read of the feed found; both null when it could not be read.
        public Version NewVersion;
        public string DownloadLink;

        /// <summary>
        /// The check at startup: speaks only when the feed names a newer version, since no
        /// network at startup is normal.
        /// </summary>
        public void GetXMLData()
        {
            if (ReadFeed() && IsNewer())
            {
                OfferDownload();
            }
        }

        /// <summary>
        /// The check the user asked for: opens the download link, or says why not.
        /// </summary>
        public void GetNewUpdate()
        {
            if (!ReadFeed())
            {
                ShowMessage("Unable to check for updates, please try again later.");
            }
            else if (IsNewer())
            {
                Process.Start(DownloadLink);
            }
            else
            {
                ShowMessage("You have the latest version.");
            }
        }

        private bool ReadFeed()
        {
            NewVersion = null;
            DownloadLink = null;
            try
            {
                XElement feed = XDocument.Load(URL).Root;
                NewVersion = new Version((string)feed.Element("Version"));
                DownloadLink = (string)feed.Element("Link");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool IsNewer()
        {
            return NewVersion > Assembly.GetExecutingAssembly().GetName().Version;
        }

        private void OfferDownload()
        {
            if (MessageBox.Show("Version " + NewVersion + " is available. Open the download page?", "Check for Updates", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                Process.Start(DownloadLink);
            }
        }

        private void ShowMessage(string message)
        {
            MessageBox.Show(message, "Check for Updates");
        }
    }
}
