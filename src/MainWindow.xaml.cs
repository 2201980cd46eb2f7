/*
 * Collects files dropped on the window into a list and runs jobs on them in the background.
 * Dropped folders are walked for files whose extension passes the FileFilter setting, and each
 * file becomes a FileData row in _FileDataSet. StartProcess hands all rows, or only the selected
 * ones, to one BackgroundWorker, which either looks up series info through processinfo or moves
 * files through processmove, and reports progress to the ISBUSY status text. A right-click on a
 * row stores the row and the mouse point in Activefiledata and ActivefiledataPoint, and the
 * locate, edit and info handlers read them afterwards, so those handlers rely on the menu having
 * opened first. Column order and widths are saved to Program.Settings on close and restored in the
 * constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Series_Manager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity"),System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public partial class MainWindow : System.Windows.Window
    {
        #region Variables

        /// <summary>
        /// Reads Program.Settings on every get and has no backing field, so it always reflects the
        /// current setting.
        /// </summary>
        public bool ShowHorizontalGridLines { get { return Program.Settings.ShowHorizontalGridLines; } }

        /// <summary>
        /// The same collection that AddFileToCollection fills and
        /// MainListViewItemContextMenuRemove_Click removes from.
        /// </summary>
        public ObservableCollection<FileData> FileCollection { get { return _FileDataSet; } }

        /// <summary>
        /// Read-only access to the shared update checker, also used by the update status click.
        /// </summary>
        public xmlOnlineUpdate XMLDATA { get { return Program.xmlonlineupdate; } }

        /// <summary>
        /// Busy flag and status text shared by the window: StartProcess sets it, the worker's
        /// completion clears it, and the context menu and Get Info button check it before acting.
        /// </summary>
        public IsBusy ISBUSY { get { return isbusy; } }
        private IsBusy isbusy = new IsBusy();

        /// <summary>
        /// One worker runs both jobs; the bool in its argument picks move or info lookup, and
        /// StartProcess will not start it while it is busy.
        /// </summary>
        private BackgroundWorker bwProcess = new BackgroundWorker();
        /// <summary>
        /// processinfo is used by the worker and also, on the UI thread, by the edit and info
        /// popups; processmove is used only by the worker.
        /// </summary>
        private ProcessInfo processinfo = new ProcessInfo();
        private ProcessMove processmove = new ProcessMove();

        private ObservableCollection<FileData> _FileDataSet = new ObservableCollection<FileData>();

        /// <summary>
        /// Set only in MainListView_ContextMenuOpening: the row under the mouse when exactly one
        /// row is selected, otherwise null.
        /// </summary>
        private FileData Activefiledata; // The file that was last selected 
        /// <summary>
        /// Window-relative mouse point captured when the row menu opens; the edit and info popups
        /// are placed there.
        /// </summary>
        public Point ActivefiledataPoint;
        /// <summary>
        /// Column whose header currently shows the sort arrow; GetSortDirection compares against it
        /// to toggle the direction.
        /// </summary>
        private GridViewColumn lastColumnSorted;
        #endregion

        #region MainWindow

        /// <summary>
        /// Wires the busy flag and the worker before restoring the column layout; LoadSettings
        /// needs MainListView, which exists only after InitializeComponent.
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();

            // Set before the handler is subscribed, so these two assignments do not run
            // isbusy_ValueChanged.
            ISBUSY.Status = false;
            ISBUSY.CurrentStatus = "Idle";
            ISBUSY.ValueChanged += new System.EventHandler(isbusy_ValueChanged);

            // Both switches are needed: CancelAsync and ReportProgress throw
            // InvalidOperationException when the matching property is false.
            bwProcess.WorkerSupportsCancellation = true;
            bwProcess.WorkerReportsProgress = true;
            bwProcess.DoWork += new DoWorkEventHandler(bwProcess_DoWork);
            bwProcess.ProgressChanged += new ProgressChangedEventHandler(bwProcess_ProgressChanged);
            bwProcess.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bwProcess_RunWorkerCompleted);

            LoadSettings();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // This will check for updates when program starts only if settings are set.
            if (Program.Settings.CheckForUpdatesOnStartup)
                Program.xmlonlineupdate.GetXMLData();
        }
        /// <summary>
        /// Keeps the status text in step with the busy flag. On return to idle it resizes the
        /// columns, so widths fit the data filled in by the run that just ended.
        /// </summary>
        private void isbusy_ValueChanged(object sender, System.EventArgs e)
        {
            if (ISBUSY.Status)
            {
                ISBUSY.CurrentStatus = "Loading...";
            }
            else
            {
                ISBUSY.CurrentStatus = "Idle";
                if (Program.Settings.AutoSizeColumns)
                    AutoSizeGridViewColumns(MainListView);
            }
        }
        #endregion

        #region Drag Drop Control
        /// <summary>
        /// A GridView column already auto-sized is only re-measured when its Width changes. So a
        /// NaN width is first pinned to ActualWidth and then set back to NaN, which forces a new
        /// fit to the content. Columns with zero ActualWidth are left alone, and the "#" column is
        /// then held at a fixed width.
        /// </summary>
        private void AutoSizeGridViewColumns(ListView listView)
        {
            // A list view without a GridView is left as it is.
            GridView gridView = listView.View as GridView;
            if (gridView != null)
            {
                foreach (var column in gridView.Columns)
                {
                    if (column.ActualWidth != 0)
                    {
                        if (double.IsNaN(column.Width))
                            column.Width = column.ActualWidth;
                        column.Width = Double.NaN;

                        if ("#".Equals(column.Header))
                            column.Width = 29;
                    }               
                }
            }
        }
        /// <summary>
        /// Ignores drops that carry no file paths and any drop while the worker runs, so no files
        /// are added during a job.
        /// </summary>
        private void FilesDropped(object sender, DragEventArgs e)
        {
            //if no data present or we are busy, dont run
            if (!e.Data.GetDataPresent(DataFormats.FileDrop) || bwProcess.IsBusy == true) return;

            // Move into List
            var AddedPaths = new List<string>(e.Data.GetData(DataFormats.FileDrop, true) as string[]);

            // The dropped array may mix files and folders; ProcessPaths tells them apart.
            ProcessPaths(AddedPaths);
        }
        /// <summary>
        /// Each folder is walked through WalkDirectoryTree, and every other path is offered to
        /// AddFileToCollection.
        /// </summary>
        private void ProcessPaths(List<string> argPaths)
        {
            foreach (var path in argPaths)
            {
                FileAttributes attr = File.GetAttributes(path);

                if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    var root = new DirectoryInfo(path);
                    WalkDirectoryTree(root);
                }

                else AddFileToCollection(path);
            }
        }
        /// <summary>
        /// Accepts a file only if its lowercase extension contains one of the filter entries.
        /// Example: FileFilter "*.avi|*.mkv" becomes ".avi|.mkv" and splits into ".avi" and ".mkv";
        /// "Show.S01E02.MKV" gives ".mkv", which contains ".mkv", so the file is added.
        /// </summary>
        private void AddFileToCollection(string strFilePath)
        {
            var fileInfo = new FileInfo(strFilePath);

            string strFileExtFilter = Program.Settings.FileFilter.Replace("*", "");
            var extFilters = strFileExtFilter.Split('|');
            var tempExt = fileInfo.Extension.ToLower();

            if (extFilters.Any(tempExt.Contains))
            {
                // New rows start with an empty NewFileName, which the lookup or the edit popup
                // fills in later.
                var data = new FileData(strFilePath)
                {
                    FileName = fileInfo.Name,
                    FilePath = fileInfo.DirectoryName,
                    FileCreatedDateTime = fileInfo.CreationTime,
                    NewFileName = ""
                };

                // Skips a file already listed, such as one dropped twice or matched by two
                // patterns, using whatever equality FileData defines.
                if (!_FileDataSet.Contains(data))
                    _FileDataSet.Add(data);
            }
        }
        /// <summary>
        /// Lists the folder's files for each filter pattern, adds them, then recurses into
        /// subfolders when SearchSubFolders is set. If listing the files throws, files stays null,
        /// and both the files and the subfolders of that folder are skipped.
        /// </summary>
        private void WalkDirectoryTree(DirectoryInfo root)
        {
            FileInfo[] files = null;
            DirectoryInfo[] subDirs = null;

            try
            {
                // Here the raw patterns with "*" are kept, because GetFiles takes wildcards such
                // as "*.avi".
                string strFileFilter = Program.Settings.FileFilter;
                var extFilter = strFileFilter.Split('|');

                var alfi = new List<FileInfo>();
                foreach (string ext in extFilter)
                {
                    alfi.AddRange(root.GetFiles(ext));
                }

                // A file matched by several patterns appears more than once here;
                // AddFileToCollection drops the repeats.
                files = alfi.ToArray();
            }

            // This is thrown if even one of the files requires permissions greater than the application provides.
            catch (UnauthorizedAccessException)
            {
            }

            catch (DirectoryNotFoundException e)
            {
                Console.WriteLine(e.Message);
            }

            if (files != null)
            {
                foreach (FileInfo fi in files)
                {
                    AddFileToCollection(fi.FullName);
                }

                // The recursion goes as deep as the folder tree.
                if (Program.Settings.SearchSubFolders)
                {
                    subDirs = root.GetDirectories();
                    foreach (DirectoryInfo dirInfo in subDirs)
                    {
                        WalkDirectoryTree(dirInfo);
                    }
                }
            }
        }
        #endregion
        #region Process File

        /// <summary>
        /// Entry point for both jobs. IsMove picks move instead of info lookup. OnlySelected limits
        /// the job to the selected rows, but only when some rows are selected; otherwise every row
        /// is processed.
        /// </summary>
        private void StartProcess(bool IsMove = false, bool OnlySelected = false)
        {
            // Start Process, as long as  background worker isnt busy and there is something to check
            if (!bwProcess.IsBusy && !ISBUSY.Status && MainListView.Items.Count > 0)
            {
                // Set on the UI thread before the worker starts, so a second click sees the flag
                // at once; bwProcess_RunWorkerCompleted clears it.
                ISBUSY.Status = true;

                // Build list
                System.Collections.IList filelist;
                if (MainListView.SelectedItems.Count > 0 && OnlySelected)
                {
                    filelist = MainListView.SelectedItems;
                }
                else
                {
                    MainListView.SelectedItem = null;
                    filelist = MainListView.Items;
                }

                // Start Process
                // The worker gets a copy of the Items or SelectedItems collection, so selecting
                // other rows while it runs does not change what it works on.
                object[] param = { new System.Collections.ArrayList(filelist), IsMove };
                // bwProcess_DoWork unpacks this array by position: index 0 is the list copy, index
                // 1 the move flag.
                bwProcess.RunWorkerAsync(param);
            }
            // Error
            else if (MainListView.Items.Count == 0)
                ShowMessageWnd("Nothing to work with!");
            else
                ShowMessageWnd("Currently too Busy!");
        }
        #endregion

        #region Column Sorting

        /// <summary>
        /// Sorts by the clicked column, with the icon column mapped to the status column. Clicks
        /// during a run are ignored, and any exception from the header or the template lookup is
        /// swallowed.
        /// </summary>
        private void OnColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            try
            {
                GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;
                if (header != null)
                {
                    GridViewColumn col = header.Column;

                    // The icon column sorts by status
                    if (col == gvcIcon) col = gvcStatus;

                    if (col != null && !bwProcess.IsBusy)
                    {
                        // Removes the arrow from the previous column before the new column gets
                        // its template.
                        if (lastColumnSorted != null)
                            lastColumnSorted.HeaderTemplate = null;

                        SortDescriptionCollection sorts = MainListView.Items.SortDescriptions;
                        RenderSort(sorts, col, GetSortDirection(sorts, col));
                    }
                }
            }

            catch (Exception) { }
        }
        /// <summary>
        /// Returns Descending only when the same column is clicked again while it is sorted
        /// ascending. Example: the first click on Name gives Ascending, the second Descending, the
        /// third Ascending again. sorts[0] exists here, because lastColumnSorted is set only after
        /// RenderSort has added a sort.
        /// </summary>
        private ListSortDirection GetSortDirection(SortDescriptionCollection sorts, GridViewColumn column)
        {
            // Toggle the direction when the same column is clicked again
            if (column == lastColumnSorted && sorts[0].Direction == ListSortDirection.Ascending)
                return ListSortDirection.Descending;

            return ListSortDirection.Ascending;
        }
        /// <summary>
        /// Looks up the header template by a name built from the direction,
        /// "HeaderTemplateAscending" or "HeaderTemplateDescending". The template is applied even to
        /// a column without a DisplayMemberBinding, but only a bound column replaces the sort and
        /// becomes lastColumnSorted.
        /// </summary>
        private void RenderSort(SortDescriptionCollection sorts, GridViewColumn column, ListSortDirection direction)
        {
            var binding = column.DisplayMemberBinding as Binding;
            column.HeaderTemplate = (DataTemplate)MainListView.FindResource("HeaderTemplate" + direction);

            if (binding != null)
            {
                // Clearing first leaves a single sort key, so sorts[0] always belongs to the
                // column sorted last.
                sorts.Clear();
                sorts.Add(new SortDescription(binding.Path.Path, direction));
                lastColumnSorted = column;
            }
        }
        #endregion

        #region Background Worker

        /// <summary>
        /// This runs after a normal finish, a cancel or an exception, so the flag is always cleared
        /// and StartProcess can run again. An exception is shown in an alert.
        /// </summary>
        private void bwProcess_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ISBUSY.Status = false;
            if (e.Error != null)
                ShowMessageWnd(e.Error.Message, true);
        }

        /// <summary>
        /// Runs on the worker thread. In a move, only rows with status Matched or Manual are moved.
        /// In a lookup, every row not yet Matched or Moved gets info, which includes Manual rows
        /// set by the edit popup. Cancellation is checked before each row, so a row already started
        /// always finishes.
        /// </summary>
        private void bwProcess_DoWork(object sender, DoWorkEventArgs e)
        {
            // Get Worker and data
            object[] myArgs = (object[])e.Argument;

            // The list is the ArrayList copy made in StartProcess, not the live view collection.
            System.Collections.IList filelist = (System.Collections.IList)myArgs[0];
            var sel = System.Linq.Enumerable.Cast<FileData>(filelist);
            bool IsMove = (bool)myArgs[1];

            // After each row, the share of rows left is turned into a percent done. With 4 rows,
            // the first gives (4 - 1) / 4 = 0.75 and reports 100 - 75 = 25; the last reports 100.
            // The row goes along as user state for scrolling.
            foreach (FileData data in sel)
            {
                // CancelAsync only sets this flag; setting e.Cancel marks the run as cancelled for
                // RunWorkerCompleted.
                if (bwProcess.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }

                if (IsMove)
                {
                    if (data.Status == "Matched" || data.Status == "Manual")
                        processmove.MoveFile(data);
                }
                else
                    if (data.Status != "Matched" && data.Status != "Moved")
                        processinfo.GetInfo(data);

                // Get Progress Percent
                double argPercent = (filelist.Count - (filelist.IndexOf(data) + 1))/ (double)filelist.Count;

                // Report Progress
                //get double % 0-1
                bwProcess.ReportProgress(100 - (int)(argPercent * 100), data);
            }
        }
        /// <summary>
        /// Raised on the UI thread, so it can touch the list view and the status text; e.UserState
        /// is the row just handled.
        /// </summary>
        private void bwProcess_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Scroll Down
            if (Program.Settings.AutoScroll)
                MainListView.ScrollIntoView(e.UserState);
            ISBUSY.CurrentStatus = "Loading... " + e.ProgressPercentage + "%";
        }
        #endregion
        #region Program Settings

        /// <summary>
        /// Saves each column's header text, current position and rendered width, then writes the
        /// settings. The list is cleared first, so the saved entries describe only the columns as
        /// they are now.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {

            Program.Settings.HeaderOrderAndSize.Clear();
            // Loop thought headers and save the index and Width
            var grid = MainListView.View as GridView;

            foreach (GridViewColumn gvc in grid.Columns)
            {
                var clmSettings = new XMLSettings.ColumnCollectionSettings
                {

                    Name = gvc.Header.ToString(),
                    index = grid.Columns.IndexOf(gvc),
                    size = gvc.ActualWidth
                };

                Program.Settings.HeaderOrderAndSize.Add(clmSettings);

            }

            Program.Settings.Save();

        }
        /// <summary>
        /// Restores the widths and order saved by Window_Closing, matching columns by header text;
        /// saved names with no matching header are ignored. Entries are saved in index order 0, 1,
        /// 2 and applied in that order, so each move fixes one position without disturbing the ones
        /// before it. Example: saved A:0 and B:1 with current order B, A: A moves from 1 to 0,
        /// giving A, B, and B is then already at 1.
        /// </summary>
        private void LoadSettings()
        {

            // if has gridview settings saved, load
            if (Program.Settings.HeaderOrderAndSize.Count > 0)
            {
                var grid = MainListView.View as GridView;

                foreach (var clmSettings in Program.Settings.HeaderOrderAndSize)
                {
                    for (int i = 0; i < grid.Columns.Count; i++)
                    {

                        // Matching uses the header text, so a column whose header text changes no
                        // longer finds its saved layout.
                        if (grid.Columns[i].Header.ToString() == clmSettings.Name)
                        {
                            grid.Columns[i].Width = clmSettings.size;

                            if (grid.Columns.IndexOf(grid.Columns[i]) != clmSettings.index)
                                grid.Columns.Move(grid.Columns.IndexOf(grid.Columns[i]), clmSettings.index);
                        }
                    }
                }
            }

        }

        #endregion

        #region Main Start Buttons

        /// <summary>
        /// One button both starts and cancels. While busy it asks the worker to stop. With rows
        /// selected it opens a menu to choose selected or all rows. With no selection it runs the
        /// lookup on every row.
        /// </summary>
        private void btnGetInfo_Click(object sender, RoutedEventArgs e)
        {
            if (ISBUSY.Status)
            {
                ISBUSY.CurrentStatus = "Cancelling...";
                // This only requests a stop; the busy flag stays set until the current row
                // finishes and RunWorkerCompleted runs.
                bwProcess.CancelAsync();
            }
            else if (MainListView.SelectedItems.Count > 0)
            {
                // PlacementTarget tells the shared menu handlers which button opened the menu.
                btnGetInfo.ContextMenu.PlacementTarget = btnGetInfo;
                btnGetInfo.ContextMenu.IsOpen = true;
            }
            else StartProcess(false);
        }
        /// <summary>
        /// Unlike the Get Info button, this one has no cancel branch; during a run StartProcess
        /// refuses and shows the busy message.
        /// </summary>
        private void btnMove_Click(object sender, RoutedEventArgs e)
        {
            if (MainListView.SelectedItems.Count > 0)
            {
                btnMove.ContextMenu.PlacementTarget = btnMove;
                btnMove.ContextMenu.IsOpen = true;
            }
            else StartProcess(true);
        }
        /// <summary>
        /// Modal, so the main window waits until the settings window closes.
        /// </summary>
        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            var wndSettings = new SettingsWindow { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            wndSettings.ShowDialog();
        }
        #endregion

        #region Main List Context Menu

        /// <summary>
        /// Prepares the row menu before it shows. The menu is suppressed during a run, and also
        /// when the right-click was not on a row. A row is found by walking up the visual tree from
        /// the clicked element to a ListViewItem.
        /// </summary>
        private void MainListView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (ISBUSY.Status)
            {
                e.Handled = true;
                return;
            }

            // Kept for the popups that this menu opens later.
            ActivefiledataPoint = Mouse.GetPosition(this);

            DependencyObject o = (DependencyObject)e.OriginalSource;
            while (o != null && !(o is ListViewItem))
                o = VisualTreeHelper.GetParent(o);

            if (o == null)
            {
                e.Handled = true;
                return;
            }

            // With one row selected, Activefiledata becomes the row under the mouse, taken from
            // its container, and Locate is enabled. The info item reads "Series Info" when a
            // series name is known and "Get Info" when it is not, and Moved rows can no longer be
            // edited.
            if (MainListView.SelectedItems.Count == 1)
            {
                var Selecteddata = (FileData)MainListView.ItemContainerGenerator.ItemFromContainer(o);
                Activefiledata = Selecteddata;

                MainListViewItemContextMenuLocate.IsEnabled = true;

                // A Moved row always offers series info and never editing, whatever its name.
                if (Activefiledata.Status == "Moved")
                {
                    MainListViewItemContextMenuMoreInfo.Header = "Series Info ( " + Selecteddata.SeriesName + " ) ";
                    MainListViewItemContextMenuMoreInfo.IsEnabled = true;
                    MainListViewItemContextMenuEdit.IsEnabled = false;
                }
                else
                    if (Selecteddata.SeriesName != null && Selecteddata.SeriesName != "" )
                    {
                        MainListViewItemContextMenuMoreInfo.Header = "Series Info ( " + Selecteddata.SeriesName + " ) ";
                        MainListViewItemContextMenuMoreInfo.IsEnabled = true;
                        MainListViewItemContextMenuEdit.IsEnabled = true;
                    }
                    else
                    {
                        MainListViewItemContextMenuMoreInfo.Header = "Get Info";
                        MainListViewItemContextMenuMoreInfo.IsEnabled = true;
                        MainListViewItemContextMenuEdit.IsEnabled = true;
                    }
            }
            else
            {
                // For more then one file selected 
                // permit more info when there is no info
                // permit edit on non moved files
                var CanGetInfo = false;
                // Info is offered if any selected row lacks a series name, and editing is refused
                // if any row is Moved. Activefiledata is cleared, so Locate and the single-row
                // paths do not act on an earlier row.
                var IsNotEditable = false;

                foreach (FileData fd in MainListView.SelectedItems)
                {
                    if (fd.SeriesName == null || fd.SeriesName == "") CanGetInfo = true;
                    if (fd.Status == "Moved") IsNotEditable = true; 
                }

                MainListViewItemContextMenuMoreInfo.Header = "Get Info";
                MainListViewItemContextMenuEdit.IsEnabled = !IsNotEditable;

                MainListViewItemContextMenuMoreInfo.IsEnabled = CanGetInfo;
                Activefiledata = null;
                MainListViewItemContextMenuLocate.IsEnabled = false;
            }
        }

        /// <summary>
        /// Opens Explorer with the file selected: at its new location for a Moved row, at its
        /// original location otherwise. Nothing happens if there is no active row or the folder no
        /// longer exists.
        /// </summary>
        private void MainListViewItemContextMenuLocate_Click(object sender, RoutedEventArgs e)
        {
            if (Activefiledata != null)
            {
                string strFolder, strFile;

                if (Activefiledata.Status == "Moved")
                {
                    strFolder = Activefiledata.NewFilePath;
                    strFile = Path.Combine(Activefiledata.NewFilePath, Activefiledata.NewFileName);
                }
                else
                {
                    strFolder = Activefiledata.FilePath;
                    strFile = Activefiledata.FileFullPath;
                }

                // Open explorer with the file selected
                if (Directory.Exists(strFolder))
                {
                    // Explorer's /select switch opens the folder with the named item highlighted;
                    // the quotes keep a path with spaces in one piece.
                    var startInfo = new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = "explorer.exe",
                        Arguments = "/select, \"" + strFile + "\""
                    };
                    System.Diagnostics.Process.Start(startInfo);
                }
            }
        }

        /// <summary>
        /// Fills the edit popup and opens it at the stored mouse point. For one row the four fields
        /// come from Activefiledata, or are blank if it is null. For several rows only the series
        /// name can be edited, seeded from the first selected row, because the set handler keeps
        /// each file's own season, episode and title.
        /// </summary>
        private void MainListViewItemContextMenuEdit_Click(object sender, RoutedEventArgs e)
        {
            //Edit File 
            if (popupEditItem.IsOpen) popupEditItem.IsOpen = false;

            if (MainListView.SelectedItems.Count == 1)
            {
                if (Activefiledata != null)
                {
                    txtEditSeriesName.Text = Activefiledata.SeriesName;
                    txtEditSeriesSeason.Text = Activefiledata.SeriesSeason.ToString();
                    txtEditSeriesEpisode.Text = Activefiledata.SeriesEpisode.ToString();
                    txtEditEpisodeTitle.Text = Activefiledata.SeriesEpisodeTitle;
                }
                else
                {
                    txtEditSeriesName.Text = "";
                    txtEditSeriesSeason.Text = "";
                    txtEditSeriesEpisode.Text = "";
                    txtEditEpisodeTitle.Text = "";
                }

                txtEditSeriesSeason.IsEnabled = true;
                txtEditSeriesEpisode.IsEnabled = true;
                txtEditEpisodeTitle.IsEnabled = true;

                popupEditItem.PlacementRectangle = new Rect(ActivefiledataPoint.X, ActivefiledataPoint.Y, popupEditItem.ActualWidth, popupEditItem.ActualHeight);
                popupEditItem.IsOpen = true;

            }
            else
            {
                txtEditSeriesName.Text = ((FileData)MainListView.SelectedItems[0]).SeriesName;
                txtEditSeriesSeason.Text = "";
                txtEditSeriesSeason.IsEnabled = false;
                txtEditSeriesEpisode.Text = "";
                txtEditSeriesEpisode.IsEnabled = false;
                txtEditEpisodeTitle.Text = "";
                txtEditEpisodeTitle.IsEnabled = false;
                popupEditItem.PlacementRectangle = new Rect(ActivefiledataPoint.X, ActivefiledataPoint.Y, popupEditItem.ActualWidth, popupEditItem.ActualHeight);
                popupEditItem.IsOpen = true;
            }

        }

        /// <summary>
        /// Applies the popup values without a lookup. For one row, the numbers are parsed first, so
        /// bad input throws before any field changes and shows an alert. The row then becomes
        /// Manual, and its new name and folder are built by Reformat from a show made only from the
        /// typed values. For several rows, each keeps its own season, episode and title and gets
        /// only the new series name.
        /// </summary>
        private void popupEditItemSet_Click(object sender, RoutedEventArgs e)
        {
            if (MainListView.SelectedItems.Count == 1)
            {
                try
                {
                    int iSeasonNumber = Convert.ToInt32(txtEditSeriesSeason.Text);
                    int iEpisodeNumber = Convert.ToInt32(txtEditSeriesEpisode.Text);

                    // Checked after parsing, so bad numbers are reported before an empty name.
                    if (txtEditSeriesName.Text == "")
                    {
                        ShowMessageWnd("Series name cannot be empty!", true);
                        return;
                    }

                    Activefiledata.SeriesName = txtEditSeriesName.Text;
                    Activefiledata.SeriesSeason = iSeasonNumber;
                    Activefiledata.SeriesEpisode = iEpisodeNumber;
                    Activefiledata.SeriesEpisodeTitle = txtEditEpisodeTitle.Text;
                    // Get File format to reapply
                    Activefiledata.Status = "Manual";
                    Activefiledata.Description = txtEditSeriesName.Text;

                    // The original extension is lowercased and appended to the formatted name; for
                    // example ".MKV" becomes ".mkv".
                    string strFileExtension = Path.GetExtension(Activefiledata.FileName).ToLowerInvariant();

                    ShowInfo show = processinfo.CreateFakeShow(txtEditSeriesName.Text, iSeasonNumber, iEpisodeNumber, txtEditEpisodeTitle.Text);

                    Episode episode = show.FindEpisode(iSeasonNumber, iEpisodeNumber);

                    Activefiledata.NewFileName = processinfo.Reformat(show, iSeasonNumber, iEpisodeNumber, episode, Program.Settings.FileNameFormat, false) + strFileExtension;
                    Activefiledata.NewFilePath = processinfo.Reformat(show, iSeasonNumber, iEpisodeNumber, episode, Program.Settings.FilePathFormat, true);
                }
                catch (Exception)
                {
                    ShowMessageWnd("Unable to set values, please check the values and try again.", true);
                }
            }
            else
            {
                foreach (FileData fd in MainListView.SelectedItems)
                {
                    var iSeasonNumber = fd.SeriesSeason;
                    var iEpisodeNumber = fd.SeriesEpisode;

                    fd.Status = "Manual";
                    fd.SeriesName = txtEditSeriesName.Text;
                    string strFileExtension = Path.GetExtension(fd.FileName).ToLowerInvariant();

                    ShowInfo show = processinfo.CreateFakeShow(txtEditSeriesName.Text, fd.SeriesSeason, fd.SeriesEpisode, fd.SeriesEpisodeTitle);

                    Episode episode = show.FindEpisode(iSeasonNumber, iEpisodeNumber);

                    fd.NewFileName = processinfo.Reformat(show, iSeasonNumber, iEpisodeNumber, episode, Program.Settings.FileNameFormat, false) + strFileExtension;
                    fd.NewFilePath = processinfo.Reformat(show, iSeasonNumber, iEpisodeNumber, episode, Program.Settings.FilePathFormat, true);
                }
            }

            popupEditItem.IsOpen = false;
        }

        /// <summary>
        /// Stores the typed values, then runs a lookup on the selected rows. The Manual status does
        /// not exclude these rows, because the worker looks up every row that is not Matched or
        /// Moved.
        /// </summary>
        private void popupEditItemMatch_Click(object sender, RoutedEventArgs e)
        {
            if (MainListView.SelectedItems.Count == 1)
            {
                try
                {
                    int iSeasonNumber = Convert.ToInt32(txtEditSeriesSeason.Text);
                    int iEpisodeNumber = Convert.ToInt32(txtEditSeriesEpisode.Text);

                    Activefiledata.SeriesName = txtEditSeriesName.Text;
                    Activefiledata.SeriesSeason = iSeasonNumber;
                    Activefiledata.SeriesEpisode = iEpisodeNumber;
                    Activefiledata.SeriesEpisodeTitle = txtEditEpisodeTitle.Text;
                    Activefiledata.Status = "Manual";
                    StartProcess(false, true);
                }
                catch (Exception)
                {
                    ShowMessageWnd("Unable to set values, please check the values and try again." , true);
                }
            }
            else
            {
                foreach (FileData fd in MainListView.SelectedItems)
                {
                    fd.Status = "Manual";
                    fd.SeriesName = txtEditSeriesName.Text;
                }

                // With OnlySelected true, StartProcess works on the current selection, which is
                // exactly these rows.
                StartProcess(false, true);
            }

            popupEditItem.IsOpen = false;
        }

        /// <summary>
        /// With a known series name, fetches the show from the configured source and builds a tree
        /// of show, seasons numbered above 0, and their episodes. The file's season is expanded and
        /// its episode is bold and selected. Without a name, or with several rows selected
        /// (Activefiledata is then null), it runs a lookup on the selected rows instead.
        /// </summary>
        private void MainListViewItemContextMenuMoreInfo_Click(object sender, RoutedEventArgs e)
        {
            if (Activefiledata != null && Activefiledata.SeriesName != null && Activefiledata.SeriesName != "")
            {
                if (popupInfo.IsOpen) popupInfo.IsOpen = false;

                TreeViewShowExpanded.Items.Clear();

                var tiShow = new TreeViewItem();
                tiShow.Header = Activefiledata.SeriesName;
                tiShow.Tag = "Show";
                tiShow.IsExpanded = true;

                tbTitle.Text = Activefiledata.SeriesName;
                tbPurchase.Tag = GetAmazonLink(Activefiledata.SeriesName);

                ShowInfo curshow = processinfo.GetInfoFromSource(Activefiledata.SeriesName, Program.Settings.source, true);
                txtGetInfoSource.Text = curshow != null ? curshow.source : "";
                
                // A null result shows a single "No Data" node under the show.
                if (curshow == null)
                {
                    var tinoData = new TreeViewItem();
                    tinoData.Header = "No Data";
                    tinoData.Tag = "No Data";
                    tinoData.IsExpanded = true;
                    tiShow.Items.Add(tinoData);
                }
                else
                {
                    foreach (Season curseason in curshow.Seasons)
                    {
                        if (curseason != null && curseason.SeasonNumber > 0)
                        {
                            var tiSeasons = new TreeViewItem();
                            tiSeasons.Header = "Season " + curseason.SeasonNumber;
                            tiSeasons.Tag = "Season";
                            tiSeasons.IsExpanded = curseason.SeasonNumber == Activefiledata.SeriesSeason;

                            tiShow.Items.Add(tiSeasons);

                            foreach (Episode curepisode in curseason.Episodes)
                            {
                                if (curepisode != null)
                                {
                                    var tiEpisode = new TreeViewItem();
                                    // "d2" pads to two digits, so episode 3 shows as "03 - title (
                                    // air date ) ".
                                    tiEpisode.Header = curepisode.EpisodeNumber.ToString("d2") + " - " + curepisode.Title + " ( " + curepisode.AirDate + " ) ";
                                    tiEpisode.Tag = "Episode";
                                    if (curseason.SeasonNumber == Activefiledata.SeriesSeason && curepisode.EpisodeNumber == Activefiledata.SeriesEpisode)
                                    {
                                        tiEpisode.FontWeight = FontWeights.Bold;
                                        tiEpisode.IsExpanded = true;
                                        tiEpisode.IsSelected = true;
                                    }

                                    tiSeasons.Items.Add(tiEpisode);

                                }
                            }
                        }
                    }
                }

                TreeViewShowExpanded.Items.Add(tiShow);

                popupInfo.PlacementRectangle = new Rect(ActivefiledataPoint.X, ActivefiledataPoint.Y, popupInfo.ActualWidth, popupInfo.ActualHeight);
                popupInfo.IsOpen = true;

            }
            else
            {
                StartProcess(false, true);
            }

        }

        /// <summary>
        /// Updates the title and search link for the chosen node, using the Tag set when the tree
        /// was built. For an episode it walks up the visual tree to the nearest enclosing
        /// TreeViewItem, its season, and uses that header. Any failure falls back to the show-level
        /// title and link.
        /// </summary>
        private void TreeViewShowExpanded_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                var selectedtreeview = (TreeViewItem)TreeViewShowExpanded.SelectedItem;

                if (selectedtreeview.Tag.ToString() == "Show")
                {
                    tbTitle.Text = Activefiledata.SeriesName;
                    tbPurchase.Tag = GetAmazonLink(Activefiledata.SeriesName);
                }
                else if (selectedtreeview.Tag.ToString() == "Season")
                {
                    tbTitle.Text = Activefiledata.SeriesName + " " + selectedtreeview.Header;
                    tbPurchase.Tag = GetAmazonLink(Activefiledata.SeriesName, selectedtreeview.Header.ToString());
                }
                else
                {
                    // Go get the season parent header
                    DependencyObject parent = VisualTreeHelper.GetParent(selectedtreeview);

                    // Starts from the item's parent, so the loop never stops at the selected item
                    // itself.
                    while (!(parent is TreeViewItem))
                        parent = VisualTreeHelper.GetParent(parent);

                    var parentTreeView = (TreeViewItem)parent;

                    if (parentTreeView.Tag.ToString() == "Season")
                    {
                        tbTitle.Text = Activefiledata.SeriesName + " " + parentTreeView.Header;
                        tbPurchase.Tag = GetAmazonLink(Activefiledata.SeriesName, parentTreeView.Header.ToString());
                    }
                    else
                    {
                        tbTitle.Text = Activefiledata.SeriesName;
                        tbPurchase.Tag = GetAmazonLink(Activefiledata.SeriesName);
                    }
                }
            }
            catch (Exception)
            {
                tbTitle.Text = Activefiledata.SeriesName;
                tbPurchase.Tag = GetAmazonLink(Activefiledata.SeriesName);
            }

        }

        /// <summary>
        /// Opens the stored URL with the system's default handler.
        /// </summary>
        private void tbPurchase_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (tbPurchase.Tag != null)
            {
                System.Diagnostics.Process.Start(tbPurchase.Tag.ToString());
            }
        }

        /// <summary>
        /// Builds a search URL by putting the escaped title and season into placeholders. Example:
        /// "The Show" and "Season 2" give keywords "The%20Show%20Season%202"; with no season the
        /// keywords end in "%20". Regex.Replace matches "{Title}" as plain text, because braces
        /// that do not form a quantifier are literal.
        /// </summary>
        private string GetAmazonLink(string title, string Season = "")
        {
            var strLink = "http://www.amazon.com/mn/search/?_encoding=UTF8&x=0&tag=YOUR-ASSOCIATE-TAG&linkCode=ur2&y=0&camp=1789&creative=390957&field-keywords={Title}%20{Season}&url=search-alias%3Daps";
            strLink = System.Text.RegularExpressions.Regex.Replace(strLink, "{Title}", Uri.EscapeDataString(title));
            strLink = System.Text.RegularExpressions.Regex.Replace(strLink, "{Season}", Uri.EscapeDataString(Season));
            return strLink;
        }

        /// <summary>
        /// Copies the selection first, because removing rows from the collection also changes
        /// SelectedItems. Only list rows are removed; files on disk are untouched.
        /// </summary>
        private void MainListViewItemContextMenuRemove_Click(object sender, RoutedEventArgs e)
        {
            var sel = MainListView.SelectedItems;
            var mit = System.Linq.Enumerable.Cast<FileData>(sel);
            // remove from view in listview
            var mlist = new List<FileData>(mit);
            foreach (FileData data in mlist)
            {
                _FileDataSet.Remove(data);
            }
        }
        #endregion


        #region Events


        /// <summary>
        /// Closes the popup that UIHelper.GetLogicalParent finds above the clicked button, so one
        /// handler serves any popup's close button.
        /// </summary>
        private void popupCloseButton_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;

            var popup = UIHelper.GetLogicalParent<Popup>(button);

            popup.IsOpen = false;
        }
        /// <summary>
        /// Leaves the update fetch to the shared update helper.
        /// </summary>
        private void sbUpdateCheck_MouseUp(object sender, MouseButtonEventArgs e)
        {
            XMLDATA.GetNewUpdate();
        }
        #endregion


        #region General Control Code

        /// <summary>
        /// Shows a modal message owned by this window. IsAlert picks the alert icon over the plain
        /// one; both are loaded as pack URIs from the application's Resources folder.
        /// </summary>
        public void ShowMessageWnd(string message, bool IsAlert = false)
        {
            var pWnd = new MessageWindow
            {
                Owner = this
            };


            if (IsAlert)
            {
                Uri resourceUri = new Uri("pack://application:,,,/Resources/Alert-48x48.png");
                pWnd.imgMessage.Source = new BitmapImage(resourceUri);

            }
            else
            {
                Uri resourceUri = new Uri("pack://application:,,,/Resources/Message-48x48.png");
                pWnd.imgMessage.Source = new BitmapImage(resourceUri);
            }

            pWnd.txtMessage.Text = message;
            pWnd.ShowDialog();
        }
        private void btnAddFile_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Handler for the menu opened by the Get Info and Move buttons. The menu's
        /// PlacementTarget, set in btnGetInfo_Click or btnMove_Click, tells which job to run, and
        /// this item runs it on the selection only.
        /// </summary>
        private void ButtonSharedContextMenuSelected_Click(object sender, RoutedEventArgs e)
        {
            var menuitem = (MenuItem)sender;
            var parent = (ContextMenu)menuitem.Parent;

            if (parent.PlacementTarget != null && parent.PlacementTarget.GetType() == typeof(Button))
            {
                // btnGetInfo Selected
                if (parent.PlacementTarget == btnGetInfo) StartProcess(false, true);
                // btnMove Selected
                if (parent.PlacementTarget == btnMove) StartProcess(true, true);
            }
        }

        /// <summary>
        /// Same dispatch as the handler above, but the job covers every row.
        /// </summary>
        private void ButtonSharedContextMenuMenuAll_Click(object sender, RoutedEventArgs e)
        {
            var menuitem = (MenuItem)sender;
            var parent = (ContextMenu)menuitem.Parent;

            if (parent.PlacementTarget != null && parent.PlacementTarget.GetType() == typeof(Button))
            {
                // btnGetInfo Selected
                if (parent.PlacementTarget == btnGetInfo) StartProcess(false, false);
                // btnMove Selected
                if (parent.PlacementTarget == btnMove) StartProcess(true, false);
            }
        }

        /// <summary>
        /// Closes the button menu without starting anything and gives keyboard focus back to the
        /// list.
        /// </summary>
        private void ButtonSharedContextMenuCancel_Click(object sender, RoutedEventArgs e)
        {
            var menuitem = (MenuItem)sender;
            var parent = (ContextMenu)menuitem.Parent;

            parent.IsOpen = false;
            MainListView.Focus();
        }




        #endregion

    }
}
