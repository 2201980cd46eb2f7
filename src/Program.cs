/*
 * Entry point that picks the settings folder, loads settings into the static Settings field, then
 * starts the WPF application. The order matters, because XMLSettings.Read finds its file through
 * XMLSettingsFile, which depends on SettingsDir.
 */
using System;
using System.IO;
using System.Reflection;


namespace Series_Manager
{
    public class Program
    {
        public static xmlOnlineUpdate xmlonlineupdate = new xmlOnlineUpdate();

        private const string XMLFileName = "Settings.xml";

        public static string SettingsDir;
        public static string XMLFilePath;
        public static XMLSettings Settings;
        

        /// <summary>
        /// Creates SettingsDir if needed before handing out the file path.
        /// </summary>
        public static string XMLSettingsFile
        {
            get
            {
                if (!Directory.Exists(SettingsDir))
                {
                    Directory.CreateDirectory(SettingsDir);
                }

                return XMLFilePath;
            }
        }



        [STAThread]
        static void Main()
        {
            InitializeDefaultFolderPaths();

            Settings = XMLSettings.Read();

            App app = new App();
            
            app.InitializeComponent();
            app.Run();
        }

        private static string RootAppFolder = Directory.GetParent(Assembly.GetExecutingAssembly().Location).ToString();
        private static string UserAppFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Assembly.GetExecutingAssembly().GetName().Name);

        public static void InitializeDefaultFolderPaths()
        {
            // A Settings.xml beside the executable wins, so the program can keep its settings in
            // its own folder. Otherwise the per-user application data folder named after the
            // assembly is used.
            if (File.Exists(Path.Combine(RootAppFolder, XMLFileName)))
            {
                SettingsDir = RootAppFolder;
            }
            else
            {
                SettingsDir = UserAppFolder;
            }
            XMLFilePath = Path.Combine(SettingsDir, XMLFileName);
        }
    }
}
