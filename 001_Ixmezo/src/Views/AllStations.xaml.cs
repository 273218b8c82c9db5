/*
 * Page that shows the list of all stations for a signed-in user and sends other users to the main
 * page. Its view model is created once, stored on App, and reused on later visits.
 */
using System;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using System.Windows;
using RalroZa.Helpers;
using Ixmezo.ViewModels;

namespace Ixmezo.Views
{
  public partial class AllStations : IxmezoApplicationPage
  {
    public AllStations() : base(true)
    {
      InitializeComponent();
    }

    public static Uri Path
    {
      get
      {
        return new Uri("/Views/AllStations.xaml", UriKind.Relative);
      }
    }

    /// <summary>
    /// The view model is built and loaded with the saved now-playing station id only the first
    /// time. Later visits reattach the cached instance.
    /// </summary>
    async protected override void OnNavigatedTo(NavigationEventArgs e)
    {
      base.OnNavigatedTo(e);

      bool isUserLoggedIn = await SessionHelper.EnsureUserLoggedIn(App.Model);

      if(isUserLoggedIn)
      {
        if (ViewModel == null)
        {
          if (App.AllStationsVm == null)
          {
            App.AllStationsVm = new AllStationsViewModel(this, SessionManager.Instance, App.Model, new BackgroundAudioPlayer());
            App.AllStationsVm.Load(SessionManager.Instance.ReadNowPlayingStationId());
          }

          ViewModel = App.AllStationsVm;
        }          
      }
      else
      {
        // Users who are not signed in are redirected and no view model is attached.
        NavigateTo(MainPage.Path());
      }
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
      base.OnNavigatedFrom(e);

      searchControl.ClearSearchText();

      // Only detaches the page; App.AllStationsVm still holds the instance for the next visit.
      ViewModel = null;
    }
  }
}
