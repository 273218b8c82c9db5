/*
 * Holds the app's session state in static members and keeps it in isolated storage through
 * IsolatedStorageService, so every caller shares one copy. The station session is a single
 * pipe-joined record of 11 fields, and the auth token sits in its own "token|expiry" file; reading
 * or writing the session also reads or writes that auth file. Sign-in runs only for an associated
 * device and fills the token, user id, listening timeout and tracking flag from the server reply.
 * Per-station files keep recent tracks (newest first, at most 17), the playlist and skip times.
 * Further files hold idle time, audio player errors and flags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AppStudio.Phone;
using Microsoft.AppStudio.Phone.Extensions;
using Microsoft.Phone;
using Microsoft.Phone.BackgroundAudio;
using Microsoft.Phone.Info;
using RalroZa.Exceptions;
using RalroZa.Models;
using Windows.Phone.System.Analytics;

namespace RalroZa.Helpers
{
  public class SessionHelper
  {
    #region Constants

    private const string AuthenticationTokenFile = "authenticationToken.txt";
    private const int PlaylistExpiryMinutes = 50;
    private const int SkipLimit = 6;
    #endregion

    /// <summary>
    /// Window in which skips are counted by CanUserSkip. It starts at one hour and is replaced
    /// through SkipLimitHours.
    /// </summary>
    private static TimeSpan skipLimitTime = new TimeSpan(1, 0, 0);
    /// <summary>
    /// Fallback for GetListeningTimeoutMinutes when storage yields 0. It starts at 60 and follows
    /// each positive value given to SetListeningTimeoutMinutes.
    /// </summary>
    private static int listeningTimeoutMinutes = 60;
    private static bool playOnError;
    private static bool shouldPause;

    private static Settings settings;

    public static Settings Settings
    {
      // Made on first read and then reused, so every caller sees the same Settings instance.
      get { return settings ?? (settings = new Settings()); }
    }

    /// <summary>
    /// True if the music should play even though there was an error
    /// </summary>
    public static bool PlayOnError
    {
      get { return playOnError; }
      set { playOnError = value; }
    }

    /// <summary>
    /// True if music should not try to play
    /// </summary>
    public static bool ShouldPause
    {
      get { return shouldPause; }
      set { shouldPause = value; }
    }

    /// <summary>
    /// This is how long a user is authenticated with Ixmezo.
    /// Once that expires we need to pop them out
    /// </summary>
    public static DateTime AuthTokenExpiry { get; private set; }

    public static double SkipLimitHours
    {
      get { return skipLimitTime.TotalHours; }
      // For example, 0.5 turns the skip window into 30 minutes.
      set { skipLimitTime = TimeSpan.FromHours(value); }
    }
    public static string DeviceID
    {
      get
      {
        // Builds "wp-" + manufacturer + "-" + device name, then turns spaces into '*'. For
        // example, maker "Maker" and name "Model X" give "wp-Maker-Model*X".
        var deviceID = new StringBuilder();
        deviceID.Append("wp-");
        deviceID.Append(DeviceStatus.DeviceManufacturer);
        deviceID.Append("-");
        deviceID.Append(DeviceStatus.DeviceName);
        var strDeviceID = deviceID.ToString().Replace(' ', '*');

        // if this unhandled, the quantcast SDK will create "wp--" ids which it
        // then persists forever
        if ("wp--" == strDeviceID)
        {
          // Only an empty manufacturer and an empty name together produce "wp--", so only that
          // case falls back to this fixed id.
          strDeviceID = "wp-generic"; 
        }

        return strDeviceID;
      }
    }

    public static string DeviceDescription
    {
      get { return SwitchingConfig.DeviceDescription; }
    }

    public static string PartnerId { get; set; }

    public static UpdatePromptVersions VersionNumber { get; set; }

    public static string PartnerAuthToken { get; set; }

    public static Urls PartnerUrls{ get; set; }

    public static string UserAuthToken { get; private set; }

    public static string UserId { get; set; }

    public static string CurrentStationName { get; set; }

    public static string CurrentStationArtUrl { get; set; }

    public static bool? RunningInKidsCorner { get; set; }

    protected static int SyncTime { get; set; }

    protected static DateTime SyncTimeStamp{ get; set; }

    public static int GetListeningTimeoutMinutes()
    {
      // This local hides the static field of the same name, so the fallback below has to name the
      // field through the class.
      var listeningTimeoutMinutes = IsolatedStorageService.Instance.Read<int>("ListeningTimeoutMinutes.txt");
      if (listeningTimeoutMinutes == 0)
      {
        listeningTimeoutMinutes = SessionHelper.listeningTimeoutMinutes;
      }
      return listeningTimeoutMinutes;
    }

    public static void SetListeningTimeoutMinutes(int value)
    {
      // Zero and negative values are ignored, so both the stored file and the in-memory fallback
      // stay positive.
      if (value > 0)
      {
        IsolatedStorageService.Instance.Write<int>(value, "ListeningTimeoutMinutes.txt");
        listeningTimeoutMinutes = value;
      }
    }

    public static bool HasValidAuthentication()
    {
      // All three must hold. A token whose expiry has passed counts as missing, so sign-in runs
      // again.
      return !string.IsNullOrWhiteSpace(UserAuthToken) && AuthTokenExpiry > DateTime.Now && !string.IsNullOrWhiteSpace(UserId);
    }

    public static void ClearAuthenticationInfo()
    {
      // UserId is left as it is. The MinValue expiry alone makes HasValidAuthentication false.
      IsolatedStorageService.Instance.DeleteFile(AuthenticationTokenFile);

      UserAuthToken = null;
      AuthTokenExpiry = DateTime.MinValue;
    }

    public static void SetAuthenticationToken(string token)
    {
      UserAuthToken = token;
      // The expiry is local time one hour from now, and HasValidAuthentication compares it with
      // DateTime.Now.
      AuthTokenExpiry = DateTime.Now.AddMinutes(60);
    }

    public static void InvalidateAuthenticationToken()
    {
      // make sure that the next authentication attempt will end up be a re-authentication, this way
      // we can retrieve stations on a bum auth. this is mainly useful for building test harnesses
      // as we don't expect this to happen in normal operation
      var stationId = ReadStationSessionFromIsolatedStorage();
      // Reading the session first restores the stored ids and the auth file. Then a non-empty
      // token with MinValue expiry is written back, so HasValidAuthentication fails and
      // EnsureUserLoggedIn signs in again.
      UserAuthToken = "ABC-FakeToken";
      AuthTokenExpiry = DateTime.MinValue;
      // A null RunningInKidsCorner is written as false. This call also rewrites the auth file with
      // the token and expiry set just above.
      WriteStationSessionToIsolatedStorage(stationId, CurrentStationName, CurrentStationArtUrl, RunningInKidsCorner.HasValue ? RunningInKidsCorner.Value : false);
    }

    public static async Task<bool> EnsureUserLoggedIn(IIxmezoModel model)
    {
      // this saves us having to log in everytime
      if (HasValidAuthentication())
      {
        return true;
      }

      var success = false;
      try
      {
        // An exception set on the sign-in task is swallowed by the empty catch below, so callers
        // only get false and never the exception.
        success = await SignInUserAsync(model);
        if (success)
        {
          // Only a successful sign-in persists the new token and its expiry to the auth file.
          WriteAuthenticationInfo();
        }
      }
      catch
      {
      }

      return success;
    }

    public static void SetSyncTime(int syncTime)
    {
      // Stores the server's sync value together with the UTC moment it arrived, so
      // AddSyncTimeToRequest can move it forward by the time since then.
      SyncTime = syncTime;
      SyncTimeStamp = DateTime.UtcNow;
    }

    public static Task<bool> SignInUserAsync(IIxmezoModel model)
    {
      // don't use the GreenA authentication route if the device has a ixmezo user associated with it
      var taskCompletionSource = new TaskCompletionSource<bool>();
      string guid;
      // A device that is not associated completes with false right away and makes no server call.
      if (IsDeviceAssociated())
      {
        try
        {
          // If reading the host id throws, the task ends with false instead of faulting.
          guid = HostInformation.PublisherHostId;
        }
        catch
        {
          taskCompletionSource.SetResult(false);
          return taskCompletionSource.Task;
        }

        // The task completes only inside this callback, so awaiting it waits for the server reply.
        model.AuthDeviceLogin(guid, (exception, response) =>
        {
          if (exception == null)
          {
            if (response != null && !response.IsNullEquivalent()
              && response.Status != null && response.Status == "ok")
            {
              SetAuthenticationToken(response.Result.UserAuthToken);
              UserId = response.Result.UserId;
              // Without audio ads the timeout becomes int.MaxValue minutes. ShouldContinuePlay
              // then keeps returning true, so the idle prompt no longer shows.
              int listeningTimeoutMinutes = response.Result.HasAudioAds ? response.Result.ListeningTimeoutMinutes : int.MaxValue;
              SetListeningTimeoutMinutes(listeningTimeoutMinutes);
              SetIsTrackingEnabled(response.Result.TrackingEnabled);
              taskCompletionSource.SetResult(true);
            }
            else
            {
              taskCompletionSource.SetResult(false);
            }
          }
          else
          {
            // A transport or parse error faults the task. A reply that is not "ok" only yields
            // false.
            taskCompletionSource.SetException(exception);
          }
        });
      }
      else
      {
        taskCompletionSource.SetResult(false);
      }

      return taskCompletionSource.Task;
    }

    public static void AddSyncTimeToRequest(BaseRequest request)
    {
      // Example: a sync time of 1000 stamped 90 seconds ago gives 1090. The cast to int drops the
      // fractional seconds.
      request.SyncTime = SyncTime + (int)(DateTime.UtcNow - SyncTimeStamp).TotalSeconds;
    }

    public static void SetShowIdleMessage()
    {
      // Marks that the idle message is due. It stays set until ClearShowIdleMessage writes false.
      IsolatedStorageService.Instance.Write<bool>(true, "ShowIdleMessage.txt");
    }

    public static bool ShouldShowIdleMessage()
    {
      return IsolatedStorageService.Instance.Read<bool>("ShowIdleMessage.txt");
    }

    public static void ClearShowIdleMessage()
    {
      IsolatedStorageService.Instance.Write<bool>(false, "ShowIdleMessage.txt");
    }


    public static void ClearIdleTime()
    {
      // Deleting the idle file makes ShouldContinuePlay return true until the next
      // RecordUserInteraction.
      IsolatedStorageService.Instance.DeleteFile("IdleTime.txt");
    }

    public static bool ShouldContinuePlay()
    {
      if (IsolatedStorageService.Instance.FileExists("IdleTime.txt"))
      {
        var lastInteractionTime = IsolatedStorageService.Instance.Read<DateTime>("IdleTime.txt");
        TimeSpan elapsedTime = DateTime.Now - lastInteractionTime;
        // Both sides are converted to hours, so this is the same as comparing minutes. With a
        // 60-minute timeout, 59 minutes idle gives true and 61 gives false.
        if (elapsedTime.TotalHours <= TimeSpan.FromMinutes(GetListeningTimeoutMinutes()).TotalHours)
        {
          // don't show prompt
          return true;
        }
        else
        {
          // show prompt
          return false;
        }
      }

      // don't show prompt there is no idle time set
      return true;
    }

    public static void RecordUserInteraction()
    {
      IsolatedStorageService.Instance.Write<DateTime>(DateTime.Now, "IdleTime.txt");
    }

    public static string ReadNowPlayingStationId()
    {
      var nowPlayingStationId = string.Empty;

      var ixmezoState = IsolatedStorageService.Instance.Read<string>("StationSessionState");
      if (ixmezoState != null)
      {
        // Takes the first pipe field no matter how many fields there are, so it still works when
        // the full 11-field parse would fail.
        string[] items = ixmezoState.Split("|".ToCharArray());

        if (items.Length > 0)
        {
          nowPlayingStationId = items[0];
        }
      }

      return nowPlayingStationId;
    }

    public static string ReadStationSessionFromIsolatedStorage()
    {
      var nowPlayingStationId = string.Empty;

      var ixmezoState = IsolatedStorageService.Instance.Read<string>("StationSessionState");
      if (ixmezoState != null)
      {
        string[] items = ixmezoState.Split("|".ToCharArray());
        
        // A record without exactly 11 fields leaves every in-memory field as it was, for example
        // when a name or URL holds '|'. The auth info is still read below.
        if (items.Length == 11)
        {
          nowPlayingStationId = items[0];
          PartnerId = items[1];
          PartnerAuthToken = items[2];
          UserId = items[3];
          // Field 4, the user auth token, is skipped here. The token and its expiry come from the
          // auth file through ReadAuthenticationInfo.
          var syncTime = -1;
          if (int.TryParse(items[5], out syncTime))
          {
            SyncTime = syncTime;
          }
          
          var syncTimeTicks = -1L;
          if(long.TryParse(items[6], out syncTimeTicks))
          {
            // The stored ticks were taken from a UTC value. The rebuilt DateTime has no kind, but
            // AddSyncTimeToRequest only subtracts ticks, so the elapsed time is still right.
            SyncTimeStamp = new DateTime(syncTimeTicks);
          }

          CurrentStationName = items[7];
          CurrentStationArtUrl = items[8];
          bool isRunningInKidsCorner;

          if (bool.TryParse(items[9], out isRunningInKidsCorner))
          {
              RunningInKidsCorner = isRunningInKidsCorner;
          }

          int listeningTimeoutMinutes = 480;
          // TryParse overwrites the local, so the value passed on is always the parsed one. A
          // failed parse leaves the current timeout as it was.
          if (int.TryParse(items[10], out listeningTimeoutMinutes))
          {
            SetListeningTimeoutMinutes(listeningTimeoutMinutes);
          }
          
        }
      }

      // This runs even when no session record exists, so a stored token is restored by itself.
      ReadAuthenticationInfo();

      return nowPlayingStationId;
    }

    public static void WriteStationSessionToIsolatedStorage(string stationId, string stationName, string stationArtUrl, bool isRunningInKidsCorner)
    {
      // Construct string
      string ixmezoState = string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}|{10}",
        stationId, PartnerId, PartnerAuthToken, UserId, UserAuthToken, SyncTime, SyncTimeStamp.Ticks,
        stationName, stationArtUrl, isRunningInKidsCorner, GetListeningTimeoutMinutes());
      
      IsolatedStorageService.Instance.Write<string>(ixmezoState, "StationSessionState");

      // Keeps the separate auth file in step with the token that was just written into the session
      // record.
      WriteAuthenticationInfo(); 
    }

    public static void DeleteLockscreenSession()
    {
      IsolatedStorageService.Instance.DeleteFolderContents("LockscreenImages");
    }

    public static void DeleteStationSession()
    {
      IsolatedStorageService.Instance.DeleteFile("StationSessionState");
      // Removing the session also clears every stored playlist in the AudioPlayer folder, not only
      // this station's.
      DeletePreviousPlaylists();
    }

    public static void ResetAudioPlayerError()
    {
      IsolatedStorageService.Instance.DeleteFile("AudioPlayerErrors");
    }

    public static ServerErrorResponse ReadAudioPlayerError()
    {
      return IsolatedStorageService.Instance.Read<ServerErrorResponse>("AudioPlayerErrors");
    }

    public static void RecordAudioPlayerError(int errorCode, string message)
    {
      var errorResponse = new ServerErrorResponse();
      errorResponse.Code = errorCode;
      errorResponse.Message = message;
      // Status is empty because this record comes from the local player, not from a server reply.
      errorResponse.Status = string.Empty;
      IsolatedStorageService.Instance.Write<ServerErrorResponse>(errorResponse, "AudioPlayerErrors");
    }

    public static List<AudioTrack> ReadPreviousTracksFromIsolatedStorage(string stationId)
    {
      var previousTracks = new List<AudioTrack>();
      var storedTracks = IsolatedStorageService.Instance.Read<List<SerializableAudioTrack>>(string.Format("PreviousTracks_{0}", stationId));

      if (storedTracks != null)
      {
        foreach (var track in storedTracks)
        {
          var albumArtUri = track.AlbumArtUri != null ? new Uri(track.AlbumArtUri) : null;
          // Rebuilt tracks enable only the Pause control, whatever controls they had before they
          // were stored.
          var audioTrack = new AudioTrack(new Uri(track.TrackUri), track.Title, track.Artist, track.Album, albumArtUri, track.Tag, EnabledPlayerControls.Pause);
          previousTracks.Add(audioTrack);
        }
      }

      return previousTracks;
    }

    public static Playlist ReadPlaylistFromIsolatedStorage(string stationId)
    {
      Playlist playlist = null;
      var playlistFileName = GetPlaylistFileName(stationId);
      var storedPlaylist = IsolatedStorageService.Instance.Read<SerializablePlaylist>(playlistFileName);
      // A missing or expired record both give a new empty Playlist, so callers never get null.
      if (storedPlaylist == null || Playlist.IsExpiredDate(storedPlaylist.ReceivedDate))
      {
        playlist = new Playlist();
      }
      else
      {
        playlist = storedPlaylist.GetAsPlaylist();
      }

      return playlist;
    }

    public static void RemovePreviousTrackFromIsolatedStorage(string stationId)
    {
      var storedTracks = IsolatedStorageService.Instance.Read<List<SerializableAudioTrack>>(string.Format("PreviousTracks_{0}", stationId));

      if (storedTracks != null && storedTracks.Count > 0)
      {
        // Index 0 holds the newest track, because AddPreviousTrackToIsolatedStorage inserts at the
        // front.
        storedTracks.RemoveAt(0);
      }

      // The list is written back even when it was null or empty, so the stored file is replaced in
      // every case.
      IsolatedStorageService.Instance.Write<List<SerializableAudioTrack>>(storedTracks, string.Format("PreviousTracks_{0}", stationId));
    }

    public static void WriteAudioTracksToIsolatedStorage(string stationId, List<AudioTrack> audioTracks)
    {
      var serializableAudioTracks = new List<SerializableAudioTrack>();
      foreach (var audioTrack in audioTracks)
      {
        // Keeps only the first 17 tracks that convert. Newest-first order means the oldest ones
        // are dropped.
        if (serializableAudioTracks.Count < 17)
        {
          if (audioTrack != null)
          {
            try
            {
              var serializableAudioTrack = new SerializableAudioTrack()
              {
                Album = audioTrack.Album,
                Artist = audioTrack.Artist,
                Title = audioTrack.Title,
                Tag = audioTrack.Tag,
                AlbumArtUri = audioTrack.AlbumArt != null ? audioTrack.AlbumArt.ToString() : null,
                TrackUri = audioTrack.Source.ToString()
              };

              // A track whose conversion throws is left out, and the rest are still saved.
              serializableAudioTracks.Add(serializableAudioTrack);
            }
            catch (Exception)
            {
            }
          }
        }
      }

      IsolatedStorageService.Instance.Write<List<SerializableAudioTrack>>(serializableAudioTracks, string.Format("PreviousTracks_{0}", stationId));
    }

    public static void WritePlaylistToIsolatedStorage(string stationId, Playlist playlist)
    {
      // if playlist is empty then delete the last recorded ixmezo playlist
      if (playlist.AudioTracks.Count == 0)
      {
        // An empty playlist wipes the stored playlists of every station. The empty record for this
        // station is still written below.
        DeletePreviousPlaylists();
      }

      var serializablePlaylist = SerializablePlaylist.GetPlaylist(playlist);

      var playlistFile = GetPlaylistFileName(stationId);
      // The playlist file lives under "AudioPlayer/", so the folder must exist before the write.
      IsolatedStorageService.Instance.CreateDirectory("AudioPlayer");
      IsolatedStorageService.Instance.Write<SerializablePlaylist>(serializablePlaylist, playlistFile);
    }

    public static void AddPreviousTrackToIsolatedStorage(string stationId, AudioTrack track)
    {
      // first update the new track
      var audioTracks = ReadPreviousTracksFromIsolatedStorage(stationId);
      // Putting the track at index 0 keeps the history newest first. Saving it then trims the list
      // to 17 entries.
      audioTracks.Insert(0, track);

      WriteAudioTracksToIsolatedStorage(stationId, audioTracks);
    }

    public static void UpdatePreviousTrackInIsolatedStorage(string stationId, AudioTrack track)
    {
      // first update the new track
      var audioTracks = ReadPreviousTracksFromIsolatedStorage(stationId);
      
      if (audioTracks != null)
      {
        int index = -1;
        for (int i = 0; i < audioTracks.Count; i++)
        {
          // Tracks are matched by the first pipe field of Tag, so two tags with the same leading
          // id count as the same track.
          var storedTrackId = audioTracks[i].Tag.Split("|".ToCharArray()).FirstOrDefault();
          var trackId = track.Tag.Split("|".ToCharArray()).FirstOrDefault();
          if (storedTrackId == trackId)
          {
            index = i;
            // force loop stop
            i = audioTracks.Count;
          }
        }

        if (index != -1)
        {
          audioTracks[index] = track;
          // Only a matched track is replaced and saved. If nothing matches, storage stays as it
          // was.
          WriteAudioTracksToIsolatedStorage(stationId, audioTracks);
        }
      }
    }

    public static void DeletePreviousTracks(string stationId)
    {
      IsolatedStorageService.Instance.DeleteFile(string.Format("PreviousTracks_{0}", stationId));
    }

    public static void DeletePreviousPlaylists()
    {
      IsolatedStorageService.Instance.DeleteFolderContents("AudioPlayer");
    }

    public static bool CanUserSkip(string stationToken)
    {
      var canSkip = true;

      // An empty or null station token always allows a skip and never reads storage.
      if (!string.IsNullOrEmpty(stationToken))
      {
        var timeSkipped = IsolatedStorageService.Instance.Read<List<DateTime>>(stationToken);
        if (timeSkipped == null)
        {
          timeSkipped = new List<DateTime>();
        }

        for (int i = 0; i < timeSkipped.Count; i++)
        {
          // clean out any dates that are older than SkipLimitTime
          if (DateTime.Now - timeSkipped[i] > skipLimitTime)
          {
            // Old entries are removed only in this local list and are not written back.
            // RecordUserSkipped later saves the full list again, old entries included.
            timeSkipped.RemoveAt(i);
            i--;
          }
        }

        // Example: six stored skips with one of them 70 minutes old and a one-hour window leave
        // five, so the skip is allowed.
        canSkip = timeSkipped.Count < SkipLimit;
      }

      return canSkip;
    }

    public static void RecordUserSkipped(string stationToken)
    {
      if (!string.IsNullOrEmpty(stationToken))
      {
        var timeSkipped = IsolatedStorageService.Instance.Read<List<DateTime>>(stationToken);
        
        if(timeSkipped == null)
        {
          timeSkipped = new List<DateTime>();
        }

        // Each skip adds the current local time to the station's list without removing old
        // entries. CanUserSkip drops old ones only when it counts.
        timeSkipped.Add(DateTime.Now);
        IsolatedStorageService.Instance.Write<List<DateTime>>(timeSkipped, stationToken);
      }
    }

    public static void SetDeviceAssociated(string userName)
    {
      IsolatedStorageService.Instance.Write<string>(userName, "DeviceAssociated.txt");
    }

    public static string GetUserNameForAssociatedDevice()
    {
      return IsolatedStorageService.Instance.Read<string>("DeviceAssociated.txt");
    }

    public static bool IsDeviceAssociated()
    {
      // Whether the file exists is all that counts, whatever user name it holds. SignInUserAsync
      // depends on this check.
      return IsolatedStorageService.Instance.FileExists("DeviceAssociated.txt");
    }

    public static void SetDeviceNotAssociated()
    {
      IsolatedStorageService.Instance.DeleteFile("DeviceAssociated.txt");
    }

    public static void SetShouldClearPlaylist()
    {
      IsolatedStorageService.Instance.Write<bool>(true, "ClearPlaylist.txt");
    }
    
    public static bool ShouldClearPlaylist()
    {
      return IsolatedStorageService.Instance.Read<bool>("ClearPlaylist.txt");
    }

    public static void ClearShouldClearPlaylist()
    {
      IsolatedStorageService.Instance.Write<bool>(false, "ClearPlaylist.txt");
    }

    public static void SetIsTrackingEnabled(bool trackingEnabled)
    {
      IsolatedStorageService.Instance.Write<bool>(trackingEnabled, "TrackingEnabled.txt");
    }

    public static bool GetIsTrackingEnabled()
    {
      return IsolatedStorageService.Instance.Read<bool>("TrackingEnabled.txt");
    }

    public static void ReadAuthenticationInfo()
    {
      // The auth file holds "token|expiry", with the expiry in the sortable "s" format that
      // WriteAuthenticationInfo uses.
      var authenticationInfo = IsolatedStorageService.Instance.Read<string>(AuthenticationTokenFile);
      if (!string.IsNullOrWhiteSpace(authenticationInfo))
      {
        var components = authenticationInfo.Split(new[] {'|'});
        // Any other number of parts leaves the in-memory token and expiry unchanged.
        if (components.Length == 2)
        {
          var token = components[0];
          var expiry = DateTime.MinValue;
          if (!string.IsNullOrWhiteSpace(components[1]))
          {
            // If parsing fails, TryParseExact sets expiry to DateTime.MinValue, so the restored
            // token counts as expired.
            DateTime.TryParseExact(components[1], "s", CultureInfo.InvariantCulture, DateTimeStyles.None, out expiry);
          }

          UserAuthToken = token;
          AuthTokenExpiry = expiry;
        }
      }
    }

    private static string GetPlaylistFileName(string stationId)
    {
      return string.Format("AudioPlayer/PlaylistRecord_{0}", stationId);
    }

    private static void WriteAuthenticationInfo()
    {
      // The invariant "s" pattern (yyyy-MM-ddTHH:mm:ss) does not depend on the device's culture,
      // so ReadAuthenticationInfo can parse it back exactly.
      var authenticationInfo = "{0}|{1}".Template(UserAuthToken, AuthTokenExpiry.ToString("s", CultureInfo.InvariantCulture));
      IsolatedStorageService.Instance.Write<string>(authenticationInfo, AuthenticationTokenFile);
    }
  }
}
