/*
 * Wraps a category model for display, exposing its name, a list of station view models built from
 * the model's stations, and a command that navigates to this category's genre detail page through
 * the parent's UI operations.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

using Ixmezo.CommandBinding;
using Ixmezo.Views;

using RalroZa.Models;

namespace Ixmezo.ViewModels {
  public class DisplayedCategory : CanNotifyPropertyChanged {
    /// <summary>
    /// Sets only the parent; Model and the station list stay unset with this constructor.
    /// </summary>
    public DisplayedCategory(ViewModelBase parent) {
      this.parent = parent;
    }
    public DisplayedCategory(ViewModelBase parent, Category category) : this(parent) {
      Model = category;
      // The station list is copied once here, so later changes to Model.Stations do not appear in
      // it.
      stations = new ObservableCollection<DisplayedCategoryStation>();
      foreach (var categoryStation in Model.Stations) {
        stations.Add(new DisplayedCategoryStation(parent, parent.Model, categoryStation));   
      }
    }

    public string CategoryName {
      get { return Model.CategoryName; }
    }

    public ICommand ViewGenreCommand {
      get 
      { 
        // Built on first read and reused afterward; the command parameter is ignored.
        return viewGenreCommandField ?? (viewGenreCommandField = new DelegateCommand((param) => {
          parent.UiOperations.NavigateTo(GenreDetail.Path(CategoryName));
        }));
      }
    }

    public ObservableCollection<DisplayedCategoryStation> Stations {
      get { return stations; }
    }

    private Category Model { get; set; }
    public override string ToString()
    {
      return CategoryName;
    }
		

    private readonly ViewModelBase parent;
    private ICommand viewGenreCommandField;
    private ObservableCollection<DisplayedCategoryStation> stations;
  }
}
