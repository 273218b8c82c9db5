/*
 * Groups ShuffleStations under one genre name and exposes a single check box for the whole group.
 * ShuffleChecked reads true only when every station is checked, and setting it pushes the value to
 * each station. Each station calls Update when its check changes, so the group's check box is
 * notified again.
 */
namespace Ixmezo.ViewModels
{
    using System.Collections.ObjectModel;
    using System.Windows.Input;
    using CommandBinding;
    using RalroZa.Models;

    public class ShuffleCategory
        : CanNotifyPropertyChanged
    {
        private ObservableCollection<ShuffleStation> stations;

        private string categoryName;
        
        private ICommand shuffleSelectCommand;

        public ShuffleCategory(string name)
        {
            this.categoryName = name;
        }

        public string CategoryName
        {
            get
            {
                return this.categoryName;
            }
        }

        public ObservableCollection<ShuffleStation> Stations
        {
            get
            {
                if (this.stations == null)
                {
                    this.stations = new ObservableCollection<ShuffleStation>();
                }

                return this.stations;
            }
        }

        public bool ShuffleChecked
        {
            get
            {
                // An empty category reads as checked; the loop does not stop at the first
                // unchecked station.
                bool result = true;
                foreach (ShuffleStation station in this.Stations)
                {
                    if (!station.IsChecked)
                    {
                        result = false;
                    }
                }

                return result;
            }

            set
            {
                // Each station setter calls Update, so a category of n stations raises n
                // ShuffleChecked notifications.
                foreach (ShuffleStation station in this.Stations)
                {
                    station.IsChecked = value;
                }
            }
        }

        public ICommand ShuffleSelectCommand
        {
            get 
            { 
                if (this.shuffleSelectCommand == null)
                {
                    // The command does nothing when run.
                    this.shuffleSelectCommand = new DelegateCommand((param) => { });
                }

                return this.shuffleSelectCommand; 
            }
        }

        public void Update()
        {
            this.OnPropertyChanged("ShuffleChecked");
        }
    }
}
