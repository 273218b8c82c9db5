/*
 * Page shown when there is no connection; it controls where Back and resuming can lead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace Ixmezo.Views
{
  public partial class NoConnection : IxmezoApplicationPage
  {
    public NoConnection() : base(true)
    {
      InitializeComponent();
    }

    public static Uri Path
    {
      get
      {
        return new Uri("/Views/NoConnection.xaml", UriKind.Relative);
      }
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
      base.OnNavigatedTo(e);

      Deployment.Current.Dispatcher.BeginInvoke(() =>
      {
        // A fresh arrival empties the whole back stack, one entry at a time until RemoveBackEntry
        // returns null, so Back cannot return to earlier pages.
        if (e.NavigationMode == NavigationMode.New)
        {
          JournalEntry entry = NavigationService.RemoveBackEntry();
          while (entry != null)
          {
            entry = NavigationService.RemoveBackEntry();
          }
        }
        else if(!e.IsNavigationInitiator)
        {
          NavigateTo(StartUp.Path);
        }
      });
    }
  }
}
