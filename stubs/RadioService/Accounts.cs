// Stands in for the radio web service's partner, device and account methods.
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RadioService
{
    public static partial class Server
    {
        /// <summary>The store version the service tells the app about (the store publishes a newer one by setting it).</summary>
        public static string WindowsAppStoreVersion = "1.0.0.0";

        private static void CheckPartnerCredentials(Call call)
        {
            call.RequireHttps();
            if (call.Text("username") != PartnerUserName || call.Text("password") != PartnerPassword)
            {
                throw new ApiException(InvalidLogin, "Invalid partner login");
            }
        }

        private static JToken PartnerLogin(Call call)
        {
            CheckPartnerCredentials(call);
            var deviceModel = call.Required("deviceModel");
            if (!DeviceModels.Contains(deviceModel))
            {
                throw new ApiException(DeviceModelInvalid, "Device model invalid: " + deviceModel);
            }

            var token = NextId("PT") + Guid.NewGuid().ToString("N");
            PartnerSessions[token] = new PartnerSession { DeviceModel = deviceModel };
            var result = new JObject
            {
                ["partnerId"] = PartnerId,
                ["partnerAuthToken"] = token,
                ["syncTime"] = EncryptedSyncTime(),
                ["stationSkipLimit"] = 6,
                ["stationSkipUnit"] = "hour",
            };
            if (call.Flag("includeUrls"))
            {
                result["urls"] = new JObject { ["autoComplete"] = "http://" + call.Request.Host.Host + "/autocomplete" };
            }

            if (call.Flag("returnUpdatePromptVersions"))
            {
                // the client reads this field as a string holding JSON
                result["updatePromptVersions"] = new JObject { ["windowsAppStore"] = WindowsAppStoreVersion }.ToString(Formatting.None);
            }

            return result;
        }

        private static JToken PartnerAdminLogin(Call call)
        {
            CheckPartnerCredentials(call);
            var token = NextId("PA") + Guid.NewGuid().ToString("N");
            PartnerSessions[token] = new PartnerSession { Admin = true };
            return new JObject { ["partnerId"] = PartnerId, ["partnerAdminAuthToken"] = token, ["syncTime"] = EncryptedSyncTime() };
        }

        private static JToken CreateDevice(Call call)
        {
            call.RequireHttps();
            call.Partner("partnerAdminAuthToken", true);
            var deviceModel = call.Required("deviceModel");
            if (!DeviceModels.Add(deviceModel))
            {
                throw new ApiException(ErrorDeviceModelAlreadyExists, "Device model already exists");
            }

            return new JObject();
        }

        private static JToken UserLogin(Call call)
        {
            call.RequireHttps();
            call.Partner("partnerAuthToken", false);
            User user;
            switch (call.Required("loginType"))
            {
                case "user":
                    if (!Users.TryGetValue(call.Required("username"), out user) || user.Password != call.Text("password"))
                    {
                        throw new ApiException(InvalidLogin, "Invalid login");
                    }

                    break;
                case "deviceId":
                    if (!Devices.TryGetValue(call.Required("deviceId"), out user))
                    {
                        throw new ApiException(DeviceNotFound, "Device not found");
                    }

                    break;
                default:
                    throw new ApiException(ParameterValueInvalid, "Invalid loginType");
            }

            return SignIn(user);
        }

        private static JToken SignIn(User user)
        {
            var token = NextId("UT") + Guid.NewGuid().ToString("N");
            UserTokens[token] = user;
            return new JObject
            {
                ["userId"] = user.UserId,
                ["userAuthToken"] = token,
                ["hasAudioAds"] = true,
                ["listeningTimeoutMinutes"] = 480,
                ["trackingEnabled"] = true,
            };
        }

        private static JToken CreateUser(Call call)
        {
            call.RequireHttps();
            call.Partner("partnerAuthToken", false);
            var username = call.Text("username") ?? string.Empty;
            var password = call.Text("password") ?? string.Empty;
            var birthYear = (int?)call.Body["birthYear"] ?? 0;
            var gender = call.Text("gender");
            var at = username.IndexOf('@');
            if (at < 1 || username.IndexOf('.', at) < 0 || username.Contains(' '))
            {
                throw new ApiException(InvalidUsername, "Invalid username");
            }

            if (password.Length < 5 || password.Any(char.IsWhiteSpace))
            {
                throw new ApiException(InvalidPassword, "Invalid password");
            }

            if (Users.ContainsKey(username))
            {
                throw new ApiException(UsernameAlreadyExists, "Username already exists");
            }

            if ((call.Text("zipCode") ?? string.Empty).Length != 5 || !call.Text("zipCode").All(char.IsDigit))
            {
                throw new ApiException(InvalidZipCode, "Invalid zip code");
            }

            if (birthYear < 1900 || birthYear > DateTime.UtcNow.Year)
            {
                throw new ApiException(InvalidBirthYear, "Invalid birth year");
            }

            if (DateTime.UtcNow.Year - birthYear < 13)
            {
                throw new ApiException(UserTooYoung, "User not old enough");
            }

            if (gender != null && gender != "male" && gender != "female")
            {
                throw new ApiException(InvalidGender, "Invalid gender");
            }

            var user = new User
            {
                UserId = NextId(string.Empty),
                Username = username,
                Password = password,
                ZipCode = call.Text("zipCode"),
                BirthYear = birthYear,
                Gender = gender,
                EmailOptIn = call.Flag("emailOptIn"),
            };
            Users[username] = user;
            var shuffle = new Station { Token = NextId(string.Empty), Name = "QuickMix", Owner = user, IsQuickMix = true, Created = DateTime.UtcNow };
            Stations[shuffle.Token] = shuffle;
            return SignIn(user);
        }

        private static JToken EmailPassword(Call call)
        {
            call.RequireHttps();
            call.Partner("partnerAuthToken", false);
            if (!Users.TryGetValue(call.Required("username"), out var user))
            {
                throw new ApiException(UserNotFound, "User not found");
            }

            PasswordEmails.Add(user.Username);
            return null;
        }

        private static JToken AssociateDevice(Call call)
        {
            call.RequireHttps();
            var user = call.User();
            var deviceId = call.Required("deviceId");
            if (Devices.TryGetValue(deviceId, out var owner) && owner != user)
            {
                throw new ApiException(DeviceAlreadyAssociatedToAccount, "Device already associated to another account");
            }

            Devices[deviceId] = user;
            return null;
        }

        private static JToken DisassociateDevice(Call call)
        {
            call.RequireHttps();
            var user = call.User();
            var deviceId = call.Required("deviceId");
            if (!Devices.TryGetValue(deviceId, out var owner) || owner != user)
            {
                throw new ApiException(DeviceNotFound, "Device not found");
            }

            Devices.Remove(deviceId);
            return null;
        }

        private static JToken CheckLicensing(Call call)
        {
            // a licence check: this stand-in never allows
            return new JObject { ["isAllowed"] = false };
        }

        private static JToken GetExplicitContentFilter(Call call)
        {
            return new JObject { ["isExplicitContentFilterEnabled"] = call.User().ExplicitContentFilter };
        }

        private static JToken SetExplicitContentFilter(Call call)
        {
            var user = call.User();
            user.ExplicitContentFilter = call.Flag("isExplicitContentFilterEnabled", user.ExplicitContentFilter);
            return new JObject { ["isExplicitContentFilterEnabled"] = user.ExplicitContentFilter };
        }
    }
}
