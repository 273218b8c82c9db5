using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalroZa;
using RalroZa.Exceptions;
using RalroZa.Helpers;
using RalroZa.Models;
using Windows.Phone.System.Analytics;
using Xunit;

namespace Ixmezo.Tests.Radio
{
    /// <summary>Runs the client's calls against the replacement service and waits for their callbacks.</summary>
    internal static class RadioClient
    {
        internal static readonly RealIxmezoModel Model = new RealIxmezoModel();

        static RadioClient()
        {
            RadioService.Server.EnsureRunning();
        }

        internal static (Exception Error, T Result) Wait<T>(Action<Action<Exception, T>> call)
        {
            var done = new TaskCompletionSource<(Exception, T)>(TaskCreationOptions.RunContinuationsAsynchronously);
            call((e, r) => done.TrySetResult((e, r)));
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(30)), "the call never answered");
            return done.Task.Result;
        }

        internal static T Ok<T>(Action<Action<Exception, T>> call)
        {
            var (error, result) = Wait(call);
            Assert.Null(error);
            return result;
        }

        internal static void Ok(Action<Action<Exception>> call)
        {
            Ok<object>(cb => call(e => cb(e, null)));
        }

        /// <summary>The service's error code for a call that must fail.</summary>
        internal static int Refused<T>(Action<Action<Exception, T>> call)
        {
            return Assert.IsType<ServerResponseException>(Wait(call).Error).Response.Code;
        }

        /// <summary>Signs a fresh account in and gives it a station made from the first genre station.</summary>
        internal static Station NewStation()
        {
            SignIn();
            string genre = Ok<IEnumerable<Category>>(cb => Model.StationGetGenreStations(cb)).SelectMany(c => c.Stations).First().StationToken;
            return Ok<Station>(cb => Model.StationCreateStationUsingMusicToken(genre, cb));
        }

        internal static List<BaseTrackOrAd> Playlist(Station station)
        {
            return Ok<IEnumerable<BaseTrackOrAd>>(cb => Model.StationGetPlaylist(station.StationToken, null, cb)).ToList();
        }

        /// <summary>Signs out the account another test may have left on this device, as the app's sign-out does.</summary>
        internal static void FreeDevice()
        {
            var (error, login) = Wait<UserLoginResponse>(cb => Model.AuthDeviceLogin(HostInformation.PublisherHostId, cb));
            if (error == null)
            {
                SessionManager.Instance.UserAuthToken = login.Result.UserAuthToken;
                SessionManager.Instance.UserId = login.Result.UserId;
                Ok<BaseResponse>(cb => Model.DisassociateDevice(HostInformation.PublisherHostId, cb));
            }
        }

        internal static string NewEmail()
        {
            return "u" + Guid.NewGuid().ToString("N").Substring(0, 12) + "@example.com";
        }

        /// <summary>Creates a fresh account, then signs it in and keeps the session as the sign-in page does.</summary>
        internal static string SignIn(string password = "secret1")
        {
            FreeDevice();
            // the app and its agent share one process here: the last listener's stored sign-in goes, or the agent reads it back
            SessionHelper.ClearAuthenticationInfo();
            string email = NewEmail();
            Ok<UserCreateUserResponse>(cb => Model.UserCreateUser(email, password, "10001", 1990, "female", false, cb));
            UserLoginResult login = Ok<UserLoginResponse>(cb => Model.AuthUserLogin(email, password, cb)).Result;
            SessionManager.Instance.UserAuthToken = login.UserAuthToken;
            SessionManager.Instance.UserId = login.UserId;
            SessionManager.Instance.UserName = email;
            return email;
        }
    }
}
