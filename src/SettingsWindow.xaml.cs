/*
 * Backs a modal settings dialog. On construction it copies each value from the shared
 * Program.Settings object into the controls, and it writes them back only when OK is pressed;
 * Cancel leaves Settings as it was. A sample show with season 1, episode 2 is built once, and the
 * file-name and folder-path previews are redrawn from it whenever the format text or the
 * space-replacement choice changes. The alternate-name rules are edited in a list and saved only
 * if that list was changed. A single shared popup shows help text for whichever control the mouse
 * is over.
 */
namespace Series_Manager
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Shared helper that builds the sample show and expands format strings for both previews.
        /// </summary>
        ProcessInfo processinfo = new ProcessInfo();
        /// <summary>
        /// Sample show used only for previews; it is created in the constructor before
        /// LoadSettings, because the preview methods that LoadSettings calls read it.
        /// </summary>
        private ShowInfo FakeShow;

        /// <summary>
        /// Exposes the program-wide update object so that the update-check handler can reach it.
        /// </summary>
        public xmlOnlineUpdate XMLDATA
        {
            get { return Series_Manager.Program.xmlonlineupdate; }
        }

        /// <summary>
        /// Set by any add or delete in the alternate-name list; SaveSettings rebuilds
        /// Settings.AlternateNames only when this is true.
        /// </summary>
        private bool AltNameChanged = false;

        public SettingsWindow()
        {
            InitializeComponent();

            // setup to use
            FakeShow = processinfo.CreateFakeShow("Show Title", 1, 2, "Episode Title");
            // Runs after InitializeComponent because it writes to the named controls that
            // InitializeComponent creates.
            LoadSettings();
        }

        private void LoadSettings()
        {
            cbShowHorizontalGridLines.IsChecked = Program.Settings.ShowHorizontalGridLines;
            cbAutoSizeColumns.IsChecked = Program.Settings.AutoSizeColumns;
            cbAutoScroll.IsChecked = Program.Settings.AutoScroll;

            FileNameFormat.Text = Program.Settings.FileNameFormat;
            FilePathFormat.Text = Program.Settings.FilePathFormat;

            FileFilter.Text = Program.Settings.FileFilter;
            SearchSubFolders.IsChecked = Program.Settings.SearchSubFolders;
            UseFolderName.IsChecked = Program.Settings.UseFolderName;

            cbRemoveURLs.IsChecked = Program.Settings.RemoveURLs;
            cbRemoveInvalidCharacters.IsChecked = Program.Settings.RemoveInvalidCharacters;

            txtInvalidRulesPattern.Text = Program.Settings.InvalidRulespattern;
            
            cbAutoCheckForUpdates.IsChecked = Program.Settings.CheckForUpdatesOnStartup;

            cbReplaceFiles.IsChecked = Program.Settings.OverwriteFiles;
            cbDeleteEmptyDirectories.IsChecked = Program.Settings.DeleteEmptyDirectories;

            // which source to use
            switch (Program.Settings.source)
            {
                // Any stored source value other than these two strings falls to the default and
                // selects the first source.
                case "TVRage.com":
                    cbSourceTVRage.IsChecked = true;
                    break;
                case "theTVDB.com":
                    cbSourceTVDB.IsChecked = true;
                    break;
                default:
                    cbSourceTVRage.IsChecked = true;
                    break;
            }

            // alternative matches
            foreach (string commonmatch in Program.Settings.AlternateNames)
            {
                // Entries are stored as "Name;Match". Only the first two parts are read, so
                // "House;House M.D" gives Name "House" and Match "House M.D".
                string[] split = commonmatch.Split(';');
                CommonMatch cm = new CommonMatch();
                cm.Name = split[0];
                cm.Match = split[1];
                lvCommonMatches.Items.Add(cm);
            }

            // replace file name spaces with
            ReplaceSpaces.IsChecked = Program.Settings.ReplaceSpaces;
            ReplaceSpacesChar.Text = Program.Settings.ReplaceSpacesWith;
            // Both previews are redrawn only after the format boxes and the space options are
            // loaded, so the first preview already reflects the saved options.
            setPreviewFileNameFormat();
            setPreviewFilePathFormat();

            // episode matching pattern
            txtURLspattern.Text = Program.Settings.URLspattern;
            txtSeriesEpisodepattern.Text = Program.Settings.SeriesEpisodepattern;
            txtSeriesNameFromFolderpattern.Text = Program.Settings.SeriesNameFromFolderpattern;
        }

        /// <summary>
        /// Copies every control back into Program.Settings. A nullable checkbox value is read with
        /// .Value, so each checkbox must hold true or false.
        /// </summary>
        private bool SaveSettings()
        {
            bool issuccess = true;

            Program.Settings.AutoSizeColumns = cbAutoSizeColumns.IsChecked.Value;
            Program.Settings.AutoScroll = cbAutoScroll.IsChecked.Value;

            Program.Settings.FileNameFormat = FileNameFormat.Text;
            Program.Settings.FilePathFormat = FilePathFormat.Text;

            Program.Settings.FileFilter = FileFilter.Text;
            Program.Settings.SearchSubFolders = SearchSubFolders.IsChecked.Value;
            Program.Settings.UseFolderName = UseFolderName.IsChecked.Value;
            Program.Settings.RemoveURLs = cbRemoveURLs.IsChecked.Value;
            Program.Settings.RemoveInvalidCharacters = cbRemoveInvalidCharacters.IsChecked.Value;
            Program.Settings.InvalidRulespattern = txtInvalidRulesPattern.Text;
            Program.Settings.CheckForUpdatesOnStartup = cbAutoCheckForUpdates.IsChecked.Value;

            Program.Settings.OverwriteFiles = cbReplaceFiles.IsChecked.Value;
            Program.Settings.DeleteEmptyDirectories = cbDeleteEmptyDirectories.IsChecked.Value;

            Program.Settings.ShowHorizontalGridLines = cbShowHorizontalGridLines.IsChecked.Value;

            // Two independent checks. If both boxes are checked, the second wins; if neither is
            // checked, the stored source stays unchanged.
            if (cbSourceTVRage.IsChecked.Value)
                Program.Settings.source = "TVRage.com";
            if (cbSourceTVDB.IsChecked.Value)
                Program.Settings.source = "theTVDB.com";

            // When replacement is off, ReplaceSpacesWith keeps its old value; only the flag is
            // cleared.
            if (ReplaceSpaces.IsChecked.HasValue && ReplaceSpaces.IsChecked.Value)
            {
                Program.Settings.ReplaceSpaces = true;
                Program.Settings.ReplaceSpacesWith = ReplaceSpacesChar.Text;
            }
            else Program.Settings.ReplaceSpaces = false;

            if (AltNameChanged)
            {
                List<string> commonnames = new List<string>();
                foreach (CommonMatch cm in lvCommonMatches.Items)
                {
                    // Writes each rule back in the same "Name;Match" form that LoadSettings splits
                    // on ';'.
                    commonnames.Add(cm.Name + ";" + cm.Match);
                }
                Program.Settings.AlternateNames = commonnames;
            }

            Program.Settings.URLspattern = txtURLspattern.Text;
            Program.Settings.SeriesEpisodepattern = txtSeriesEpisodepattern.Text;
            Program.Settings.SeriesNameFromFolderpattern = txtSeriesNameFromFolderpattern.Text;

            return issuccess;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // In WPF, setting DialogResult closes a window opened with ShowDialog and returns the
            // value to its caller.
            this.DialogResult = false;
        }

        private void btnAddCommonName_Click(object sender, RoutedEventArgs e)
        {
            string line = txtAddCommonName.Text;
            // Expects "Name = Match". For input "House = House M.D", trimming gives Name "House"
            // and Match "House M.D". For "a=b=c", any part after the second is ignored.
            string[] split = line.Split('=');
            try
            {
                // Input with no '=' yields a single element, so split[1] throws. The catch below
                // then shows the same format message as an empty side does.
                if (split[0].Trim() != "" && split[1].Trim() != "")
                {
                    CommonMatch cm = new CommonMatch();
                    cm.Name = split[0].Trim();
                    cm.Match = split[1].Trim();
                    lvCommonMatches.Items.Add(cm);
                    AltNameChanged = true;
                }
                else ShowMessageWnd("Unable to add \" " + txtAddCommonName.Text + " \" incorrect format\n\n please use correct format ( example: \" House = House M.D \" )",true);
            }
            catch (Exception)
            {
                ShowMessageWnd("Unable to add \" " + txtAddCommonName.Text + " \" incorrect format\n\n please use correct format ( example: \" House = House M.D \" )",true);
            }
        }

        private void lvCommonMatches_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // get row that was double clicked
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            // Walks up the visual tree from the clicked element, such as a text block inside a
            // row, until it reaches the row container. A click on the header or on empty space
            // reaches null, and nothing is deleted.
            while ((dep != null) && !(dep is ListViewItem))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            if (dep == null)
                return;

            // Maps the row container back to the CommonMatch object it displays, so that the
            // object itself can be removed from Items.
            CommonMatch cm = (CommonMatch)lvCommonMatches.ItemContainerGenerator.
                ItemFromContainer(dep);

            // Prompt user
            MessageBoxResult response = MessageBox.Show("Are you sure you want to delete : \n\n\t " + cm.Name + " = " + cm.Match, "Confirm Delete", MessageBoxButton.YesNo);
            if (response == MessageBoxResult.Yes)
            {
                lvCommonMatches.Items.Remove(cm);
                AltNameChanged = true;
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is set only on a successful save, so the window stays open when saving
            // reports failure.
            if (SaveSettings())
            {
                this.DialogResult = true;
            }
            else ShowMessageWnd("Unable to save settings", true);
        }

        private void FileNameFormat_TextChanged(object sender, TextChangedEventArgs e)
        {
            setPreviewFileNameFormat();
        }

        /// <summary>
        /// newcharsep lets the caller pass a freshly selected separator directly. While
        /// SelectionChanged runs, the combo box Text can still hold the previous choice.
        /// </summary>
        private void setPreviewFileNameFormat(string newcharsep = null)
        {
            // get the fake episode, so we can get the info we need
            Episode FakeEpisode = FakeShow.FindEpisode(1, 2);

            // Expands the name format for season 1, episode 2 of the sample show and adds ".avi".
            // With the default sample, a format of "$N - $T" would read something like "Show Title
            // - Episode Title.avi".
            string newfilename = processinfo.Reformat(FakeShow, 1, 2, FakeEpisode, FileNameFormat.Text,false) + ".avi";

            // replace spaces with character selected
            if (ReplaceSpaces.IsChecked.HasValue && ReplaceSpaces.IsChecked.Value)
            {
                if (newcharsep != null) newfilename = newfilename.Replace(" ", newcharsep);
                else newfilename = newfilename.Replace(" ", ReplaceSpacesChar.Text);
            }

            PreviewFileNameFormat.Content = newfilename;

            // The path preview is refreshed as well, so every name-format change also redraws it.
            // The path preview never applies space replacement.
            setPreviewFilePathFormat();

        }

        private void setPreviewFilePathFormat(string newcharsep = null)
        {
            // get the fake episode, so we can get the info we need
            Episode FakeEpisode = FakeShow.FindEpisode(1, 2);

            // Differs from the name preview only in the last Reformat argument and in having no
            // extension or space replacement.
            string newfilepath = processinfo.Reformat(FakeShow, 1, 2, FakeEpisode, FilePathFormat.Text,true);

            PreviewFilePathFormat.Content = newfilepath;

        }

        private void ReplaceSpacesChar_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Assumes the combo box items are ComboBoxItem objects and that at least one item was
            // added in this selection change.
            ComboBoxItem cbi = (ComboBoxItem)e.AddedItems[0];

            setPreviewFileNameFormat(cbi.Content.ToString());
        }

        private void ReplaceSpaces_Click(object sender, RoutedEventArgs e)
        {
            setPreviewFileNameFormat();
        }

        private void FileNameFormat_MouseEnter(object sender, MouseEventArgs e)
        {
            // Every MouseEnter handler reuses one popup, changing only its text and the control it
            // is anchored to. ClosePopup or txtPath_MouseLeave hides it.
            popupText.Text = "$N = Show Title \n$S ($S2) = Season No. \n$E ($E2) = Episode No. \n$T = Episode Title";
            popupHelp.PlacementTarget = FileNameFormat;
            popupHelp.IsOpen = true;
        }

        private void FileFilter_MouseEnter(object sender, MouseEventArgs e)
        {
            popupText.Text = "example: \" *.avi|*.mkv|*.mp4 \" ";
            popupHelp.PlacementTarget = FileFilter;
            popupHelp.IsOpen = true;
        }

        private void txtAddCommonName_MouseEnter(object sender, MouseEventArgs e)
        {
            popupText.Text = "example: \" House = House M.D \" (Case Sensitive) ";
            popupHelp.PlacementTarget = txtAddCommonName;
            popupHelp.IsOpen = true;
        }

        private void lvCommonMatches_MouseEnter(object sender, MouseEventArgs e)
        {
            popupText.Text = "Use an alternative name when renaming files and folders \n(Double click to delete replacement name rule)";
            popupHelp.PlacementTarget = lvCommonMatches;
            popupHelp.IsOpen = true;
        }

        private void ClosePopup(object sender, MouseEventArgs e)
        {
            popupHelp.IsOpen = false;
        }

        private void txtPath_MouseEnter(object sender, MouseEventArgs e)
        {
            popupText.Text = "$N = Show Title \n$S ($S2) = Season No. \n$E ($E2) = Episode No. \n$T = Episode Title";
            popupHelp.PlacementTarget = FilePathFormat;
            popupHelp.IsOpen = true;
        }

        private void txtPath_MouseLeave(object sender, MouseEventArgs e)
        {
            popupHelp.IsOpen = false;
        }

        private void btnFindPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.ShowNewFolderButton = true;
            // Lets the user pick any folder on the machine as the root of the path format.
            dlg.RootFolder = System.Environment.SpecialFolder.MyComputer;

            System.Windows.Forms.DialogResult result = dlg.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                // An empty selection falls back to a space, so it is treated as not ending in a
                // separator.
                char lastchar = dlg.SelectedPath.Length > 0 ? dlg.SelectedPath[dlg.SelectedPath.Length-1] : ' ';
                // Adds a show folder and a season folder under the chosen root. "C:\Videos"
                // becomes "C:\Videos\$N\Season $S\". A drive root such as "C:\" already ends in
                // the separator, so it becomes "C:\$N\Season $S\" without a doubled separator.
                FilePathFormat.Text = lastchar == Path.DirectorySeparatorChar ? ( dlg.SelectedPath + "$N" + Path.DirectorySeparatorChar + "Season $S" + Path.DirectorySeparatorChar):( dlg.SelectedPath + Path.DirectorySeparatorChar + "$N" + Path.DirectorySeparatorChar + "Season $S" +  Path.DirectorySeparatorChar );
                setPreviewFilePathFormat();
            }
        }

        private void FilePathFormat_TextChanged(object sender, TextChangedEventArgs e)
        {
            setPreviewFilePathFormat();
        }

        private void txtInvalidRulesPattern_MouseEnter(object sender, MouseEventArgs e)
        {
            popupText.Text = "Will reject if file name contains. ( | seperator) \nexample: \" sample|nuked|invalid \" (Not Case Sensitive)";
            popupHelp.PlacementTarget = txtInvalidRulesPattern;
            popupHelp.IsOpen = true;
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Hyperlink link = sender as Hyperlink;
            // A hyperlink named "Donate" opens its own fixed address, and its Uri is ignored.
            // Every other hyperlink opens the Uri it carries.
            if (link.Name == "Donate")
            {
                System.Diagnostics.Process.Start("https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=YOUR_BUTTON_ID");
                return;
            }
            Process.Start(e.Uri.ToString());
        }

        private void sbUpdateCheck_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Starts an update check through the shared update object when the status item is
            // clicked.
            XMLDATA.GetNewUpdate();
        }

        /// <summary>
        /// Shows a modal message owned by this window; IsAlert picks the alert icon instead of the
        /// message icon from the application's resources.
        /// </summary>
        public void ShowMessageWnd(string message,bool IsAlert=false)
        {
            MessageWindow mw = new MessageWindow();
            mw.Owner = this;
            if(IsAlert)
            mw.imgMessage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Resources/Alert-48x48.png"));
            else mw.imgMessage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/Resources/Message-48x48.png"));
            
            mw.txtMessage.Text = message;
            mw.ShowDialog();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Get Version
            this.Title = Assembly.GetExecutingAssembly().GetName().Name + " ( v" + Assembly.GetExecutingAssembly().GetName().Version + " ) - Settings";
            // Shows where settings are stored; the tooltip repeats the path in case it is too long
            // for the box.
            txtSettingsPath.Text = Program.XMLFilePath;
            txtSettingsPath.ToolTip = Program.XMLFilePath;
        }
    }

    /// <summary>
    /// One alternate-name rule. The user enters it as "Name = Match" and Settings stores it as
    /// "Name;Match".
    /// </summary>
    public class CommonMatch
    {
        public string Name { get; set; }
        public string Match { get; set; }
    }
}
