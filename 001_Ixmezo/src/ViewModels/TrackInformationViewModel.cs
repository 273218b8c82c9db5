/*
 * Shows fixed details of one track and fills in, asynchronously, a sentence saying why the track
 * was chosen. The constructor stores the track, artist, album, station and artwork values once and
 * then asks the model for the track's traits. The answer is joined into localized text on the
 * dispatcher thread. RunningOperationCount is raised around each pending request or sign-in and
 * lowered when it ends. An invalid auth token or time-out-of-sync error triggers a sign-in and a
 * fresh request, with at most `retries` extra attempts.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Controls;
using RalroZa;
using RalroZa.Exceptions;
using RalroZa.Helpers;
using Ixmezo.Resources;

namespace Ixmezo.ViewModels
{
  public class TrackInformationViewModel : ViewModelBase
  {
    #region [Data bound properties] 

    private string trackName;
    private string artist;
    private string stationName;
    private string album;
    private Uri albumArt;
    private string whyThisTrackField;

    Uri backgroundArtwork;

    public string TrackName
    {
      get { return trackName; }
    }

    public string Artist
    {
      get { return artist; }
    }

    public string Album
    {
      get { return album; }
    }

    public string StationName
    {
      get { return stationName; }
    }

    public Uri AlbumArt
    {
      get { return albumArt; }
    }

    public Uri BackgroundArtwork {
      get {
          return backgroundArtwork;
      }
    }

    /// <summary>
    /// This is the only property that raises PropertyChanged, because it is set after the
    /// asynchronous explanation request returns, not in the constructor.
    /// </summary>
    public string WhyThisTrack
    {
      get { return whyThisTrackField; }
      set
      {
        whyThisTrackField = value;
        OnPropertyChanged("WhyThisTrack");
      }
    }

    #endregion

    /// <summary>
    /// Both artwork strings must be absolute URIs when non-empty, or the Uri constructor throws; a
    /// null or empty string leaves that property null.
    /// </summary>
    public TrackInformationViewModel(IUiOperations uiOperations, ISessionManager session, IIxmezoModel model, string trackToken, string trackName, string artist, string albumName, string albumArt, string stationName, string backgroundArtwork)
      : base(uiOperations, session, model)
    {
      this.trackName = trackName;
      this.artist = artist;
      this.album = albumName;
      if (!string.IsNullOrEmpty(albumArt))
        this.albumArt = new Uri(albumArt, UriKind.Absolute);
      this.stationName = stationName;
      if (!string.IsNullOrEmpty(backgroundArtwork)) {
          this.backgroundArtwork = new Uri(backgroundArtwork, UriKind.Absolute);
      }

      // An empty or null token sends no request, so WhyThisTrack stays null.
      LoadExplanations(trackToken);
    }

    /// <summary>
    /// `retries` limits how many sign-in-and-retry cycles an auth failure may trigger; with the
    /// default of 3, up to four requests are made in total.
    /// </summary>
    void LoadExplanations(string trackToken, int retries = 3)
    {
      if (!string.IsNullOrEmpty(trackToken))
      {
        // Matched by the decrement at the end of the callback, which runs for success and failure
        // alike.
        RunningOperationCount++;
        Model.TrackExplainTrack(
          trackToken, 
          (ex, resp) =>
          {
            if (resp != null)
            {
              // The setter raises PropertyChanged for bound controls, so the text is built and
              // assigned on the UI thread.
              Deployment.Current.Dispatcher.BeginInvoke(() =>
              {
                // An empty trait list leaves the previous text in place.
                if (resp.Any())
                {
                  var traits = "";

                  //Join the traits together
                  if (resp.Count() > 1)
                  {
                    // The loop covers every trait except the last; with three traits A, B, C
                    // it gives "A, B, ", and trimming leaves "A, B".
                    for(int i=0; i < resp.Count()-1; i++)
                      traits += string.Format("{0}, ", resp.ElementAt(i).Name);

                    // With at least two traits they are joined; a single trait is shown alone
                    // below.
                    if(traits.Length > 2)
                    {
                      // Drops the trailing ", " left by the loop. With two traits A and B, the
                      // loop gives "A, ", which becomes "A", and the next line makes it "A <and>
                      // B".
                      traits = traits.Remove(traits.Length-2,2);

                      //Add the final couple of traits
                      traits += resp.Count() > 1 ? string.Format(" {0} {1}", AppResources.TrackInformation_WhyThisTrackAnd, resp.LastOrDefault().Name) : string.Empty;

                      //Final string
                      WhyThisTrack = string.Format(AppResources.TrackInformation_WhyThisTrackText, traits, resp.LastOrDefault().Name);
                    }
                  }
                  else
                    WhyThisTrack = string.Format(AppResources.TrackInformation_WhyThisTrackText, resp.First().Name);
                }                
              });
            }
            else if (ex != null)
            {
              // While retries remain, these two response codes lead to a new sign-in and a retry
              // instead of the common error handling.
              if(retries > 0 && ex is ServerResponseException && ((ex as ServerResponseException).Response.Code == ErrorCode.InvalidAuthToken ||
                (ex as ServerResponseException).Response.Code == ErrorCode.TimeOutOfSync))
              {
                RunningOperationCount++;
                SignInUser(
                  success =>
                  {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                      RunningOperationCount--;
                      // Once retries run out, a refusal goes to the common error handling.
                      LoadExplanations(trackToken, retries - 1);
                    });
                  });
              }
              else
              {
                // Also reached once retries hit zero, or for any other error.
                PerformCommonErrorHandling(ex);
              }
            }
            RunningOperationCount--;
          });
      }
    }
  }
}
