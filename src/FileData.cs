/*
 * Holds one video file's state as it moves through lookup and renaming: the original path and
 * name, the parsed series, season and episode, the proposed new name and folder, and a status with
 * a description. The setters of the path, name, date, new name, new path, description and status
 * properties raise PropertyChanged, so bound views refresh. FileFullPath and the Series properties
 * do not raise it. Two instances are equal when their FileFullPath strings match exactly.
 */
using System;
using System.ComponentModel;


namespace Series_Manager
{
    public class FileData : INotifyPropertyChanged
    {

        private string filepath;

        public string FilePath
        {
            get { return filepath; }
            set { filepath = value; NotifyPropertyChanged("FilePath"); }
        }

        private string filename;

        public string FileName
        {
            get { return filename; }
            set { filename = value; NotifyPropertyChanged("FileName"); }
        }

        private DateTime filecreateddatetime;

        public DateTime FileCreatedDateTime
        {
            get { return filecreateddatetime; }
            set { filecreateddatetime = value; NotifyPropertyChanged("FileCreatedDateTime"); }
        }

        private string newfilename;

        public string NewFileName
        {
            get { return newfilename; }
            set { newfilename = value; NotifyPropertyChanged("NewFileName"); }
        }

        public string FileFullPath { get; set; }

        private string newfilepath;

        public string NewFilePath
        {
            get { return newfilepath; }
            set { newfilepath = value; NotifyPropertyChanged("NewFilePath"); }
        }

        public string SeriesName { get; set; }
        public int SeriesSeason { get; set; }
        public int SeriesEpisode { get; set; }
        public string SeriesEpisodeTitle { get; set; }

        private string description;

        public string Description
        {
            get { return description; }
            set { description = value; NotifyPropertyChanged("Description"); }
        }

        private string status;

        public string Status
        {
            get { return status; }
            set { status = value; NotifyPropertyChanged("Status"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string item)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot leave it null.
            PropertyChangedEventHandler eh = PropertyChanged;
            if (eh != null)
            {
                eh(this, new PropertyChangedEventArgs(item));
            }
        }

        public FileData(string FileFullPath)
        {
            this.FileFullPath = FileFullPath;
        }

        public override bool Equals(object obj)
        {
            // Only an object whose type is exactly FileData can be equal; a subclass instance has
            // another type name and never matches.
            return obj.GetType().Name == "FileData" && obj is FileData && ((FileData)obj).FileFullPath == this.FileFullPath;
        }

        public override int GetHashCode()
        {
            // Hashes the same key that Equals compares, so changing FileFullPath while the object
            // sits in a hashed collection makes it unfindable.
            return this.FileFullPath.GetHashCode();
        }

    }
}
