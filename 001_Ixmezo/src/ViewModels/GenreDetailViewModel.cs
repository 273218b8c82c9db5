/*
 * Shows the stations of one genre category, and the constructor starts loading right away. The
 * full category list comes from App.Cache under the GenreStations key when present, otherwise from
 * the model, and the first reply is stored there for later pages. A shared callback then adds, on
 * the UI dispatcher, each station of every category whose name equals CategoryName.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Ixmezo.CommandBinding;
using RalroZa.Models;
using RalroZa;
using RalroZa.Helpers;
using System.Windows;

namespace Ixmezo.ViewModels
{
    public class GenreDetailViewModel : AutoCompleteViewModel
    {
        string categoryName;
        public string CategoryName
        {
            get { return categoryName; }
            set
            {
                categoryName = value;
                OnPropertyChanged("CategoryName");
            }
        }

        ObservableCollection<DisplayedCategoryStation> stationsField;
        public ObservableCollection<DisplayedCategoryStation> Stations
        {
            get { return stationsField; }
            set
            {
                stationsField = value;
                OnPropertyChanged("Stations");
            }
        }

        public GenreDetailViewModel(IUiOperations uiOperations, ISessionManager session, IIxmezoModel model, string categoryName)
            : base(uiOperations, session, model, false)
        {
            // CategoryName must be set before LoadStations, since the callback filters categories
            // by it.
            this.CategoryName = categoryName;
            this.LoadStations();
        }

        private void LoadStations()
        {
            this.RunningOperationCount++;
            // Starts empty on each load; stations are then added one at a time, and the bound view
            // sees each addition.
            this.Stations = new ObservableCollection<DisplayedCategoryStation>();
            if (App.Cache.ContainsKey("GenreStations"))
            {
                // On a cache hit the callback runs synchronously on the calling thread.
                this.LoadStationsCallback(null, App.Cache["GenreStations"] as IEnumerable<Category>);
            }
            else
            {
                this.Model.StationGetGenreStations(this.LoadStationsCallback);
            }
        }

        private void LoadStationsCallback(Exception exception, IEnumerable<Category> resp)
        {
            if (resp != null)
            {
                // Only the first reply is cached; later replies are used but not stored.
                if (!App.Cache.ContainsKey("GenreStations"))
                {
                    App.Cache.Add("GenreStations", resp);
                }
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    foreach (var category in resp)
                    {
                        // Exact string match; a name that matches no category leaves Stations
                        // empty.
                        if (category.CategoryName == this.CategoryName)
                        {
                            foreach (var station in category.Stations)
                            {
                                this.Stations.Add(new DisplayedCategoryStation(this, this.Model, station));
                            }
                        }
                    }
                });
            }
            else
            {
                this.PerformCommonErrorHandling(exception);
            }
            // Decremented as soon as the additions are queued, which can be before the dispatcher
            // has added them, and also after an error.
            this.RunningOperationCount--;
        }
    }
}
