/*
 * Page that lists the stations of one genre category, named in the navigation query string. A
 * signed-in user gets a new view model whenever none is attached. Other users go to the main page.
 * On leaving, the search text is cleared, and after a back navigation the station images are
 * released.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using RalroZa.Helpers;
using Ixmezo.Helpers;
using Ixmezo.ViewModels;

namespace Ixmezo.Views
{
  public partial class GenreDetail : IxmezoApplicationPage
  {
    public GenreDetail() : base(true)
    {
      InitializeComponent();
    }

    /// <summary>
    /// The category is URL-encoded into `categoryName`, which OnNavigatedTo reads back. Without an
    /// argument, or without the key, "Top Stations" is used.
    /// </summary>
    public static Uri Path(string category = "Top Stations")
    {
      return new Uri(string.Format("/Views/GenreDetail.xaml?categoryName={0}", System.Net.HttpUtility.UrlEncode(category)), UriKind.Relative);
    }

    async protected override void OnNavigatedTo(NavigationEventArgs e)
    {
      base.OnNavigatedTo(e);

      bool isUserLoggedIn = await SessionHelper.EnsureUserLoggedIn(App.Model);

      if(isUserLoggedIn)
      {
        // The view model is created on the dispatcher, after the sign-in check has completed.
        Deployment.Current.Dispatcher.BeginInvoke(() =>
        {
          if (ViewModel == null)
          {
            string category = "Top Stations";
            if (NavigationContext.QueryString.ContainsKey("categoryName"))
            {
              category = NavigationContext.QueryString["categoryName"];
            }
            ViewModel = new GenreDetailViewModel(this, SessionManager.Instance, App.Model, category);
          }
        });
      }
      else
      {
        NavigateTo(MainPage.Path());
      }
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
      // Clearing is queued on the dispatcher, so it runs after this method returns.
      Deployment.Current.Dispatcher.BeginInvoke(() =>
      {
        searchControl.ClearSearchText();
      });

      base.OnNavigatedFrom(e);
            
      // Only when leaving with Back, the page's images drop their sources. This includes the
      // BitmapImage UriSource, so their bitmaps are no longer referenced from this page.
      if(e.NavigationMode == NavigationMode.Back)
      {
        foreach (var item in StationsList.GetVisualDescendants().Where(c => c is System.Windows.Controls.Image))
        {
          var image = item as System.Windows.Controls.Image;
          if (image != null)
          {
            var cachedImage = image.Source as System.Windows.Media.Imaging.BitmapImage;
            if (cachedImage != null)
            {
              cachedImage.UriSource = null;
            }
            image.Source = null;
          }
        }
      }
    }
  }
}
