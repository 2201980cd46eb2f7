using System;
using System.ComponentModel;

namespace Series_Manager
{
    /// <summary>
    /// Busy state of the main window's worker, bound by the status bar. ValueChanged is raised
    /// each time Status is set.
    /// </summary>
    public class IsBusy : INotifyPropertyChanged
    {
        private bool status;

        public bool Status
        {
            get { return status; }
            set
            {
                status = value;
                NotifyPropertyChanged("Status");
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private string currentstatus;

        public string CurrentStatus
        {
            get { return currentstatus; }
            set { currentstatus = value; NotifyPropertyChanged("CurrentStatus"); }
        }

        public event EventHandler ValueChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string item)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(item));
        }
    }
}
