namespace RalroZa.Exceptions
{
    /// <summary>
    /// A Class containing error codes available when an RPC Exception is returned from the server.
    /// </summary>
    public class ErrorCode
    {
        /// <summary>
        ///  Internal Error : Indicates that the API server encountered an unexpected error during processing.
        /// </summary>
        public const int InternalError = 0;

        /// <summary>
        /// Maintenance Mode : Indicates that the service has been put into read only mode, generally this is done in preparation for planned downtime.
        /// User automatic login may still work.
        /// </summary>
        public const int MaintenanceMode = 1;

        /// <summary>
        /// Missing Method Param : Indicates that the url was missing a 'method' parameter
        /// </summary>
        public const int UrlParamMissingMethod = 2;

        /// <summary>
        /// Missing Auth Token Param : Indicates that the url was missing an auth token parameter (when required by the method).
        /// </summary>
        public const int UrlParamMissingAuthToken = 3;

        /// <summary>
        /// Missing Partner ID : Indicates that the url was missing an API partner ID parameter.
        /// </summary>
        public const int UrlParamMissingPartnerId = 4;
        /// <summary>
        /// Missing User ID : Indicates that the Url was missing a user id.
        /// </summary>
        public const int UrlParamMissingUserId = 5;
        /// <summary>
        /// Secure Protocol Required : Indicates that the requested method must be accessed over https, instead of plain http.
        /// </summary>
        public const int SecureProtocolRequired = 6;

        /// <summary>
        /// Certificate Required : Indicates that the method required a client certificate or the client supplied an invalid/expired cert.
        /// </summary>
        public const int CertificateRequired = 7;

        /// <summary>
        /// Parameter Type Mismatch : Indicates that a parameter that was supplied was an incorrect type. (int vs string for example)
        /// </summary>
        public const int ParameterTypeMismatch = 8;
        /// <summary>
        /// Parameter Missing : Indicates that the request was missing a required parameter.
        /// </summary>
        public const int ParameterMissing = 9;
        /// <summary>
        /// Parameter Value Invalid : Indicates that one of the supplied parameter values was invalid.
        /// </summary>
        public const int ParameterValueInvalid = 10;
        
        /// <summary>
        /// API Version Not Supported : Indicates that the API endpoint is not valid for the requested API version.
        /// </summary>
        public const int ApiVersionNotSupported = 11;

        /// <summary>
        /// Licensing Restrictions : Indicates that the request could not be completed due to licensing restrictions or the account.
        /// </summary>
        public const int LicensingRestrictions = 12;

        /// <summary>
        /// Time Out Of Sync
        /// </summary>
        public const int TimeOutOfSync = 13;

        /// <summary>
        /// Method Not Found
        /// </summary>
        public const int MethodNotFound = 14;

        /// <summary>
        /// Non Secure Protocol Required
        /// </summary>
        public const int NonSecureProtocolRequired = 15;

        /// <summary>
        /// Read Only Mode
        /// </summary>
        public const int ReadOnlyMode = 1000;

        /// <summary>
        /// Invalid Auth Token
        /// </summary>
        public const int InvalidAuthToken = 1001;

        /// <summary>
        /// Invalid Login
        /// </summary>
        public const int InvalidLogin = 1002;

        /// <summary>
        /// User Not Active
        /// </summary>
        public const int UserNotActive = 1003;

        /// <summary>
        /// User Not Authorized : Indicates that the user is not authorized to perform this operation. (For example non-admin users cannot deactivate other users.)
        /// </summary>
        public const int UserNotAuthorized = 1004;

        /// <summary>
        /// Max Stations Reached : Indicates that the user has reached the maximum number of stations they can create manually.
        /// </summary>
        public const int MaxStationsReached = 1005;

        /// <summary>
        /// Station Does Not Exist : Indicates that the requested station could not be found, or is not owned by the current user.
        /// </summary>
        public const int StationDoesNotExist = 1006;

        /// <summary>
        /// Complimentary Period Already In Use
        /// </summary>
        public const int ComplimentaryPeriodAlreadyInUse = 1007;

        /// <summary>
        /// Call Not Allowed : Indicates that the requested method had additional restrictions related to the originating ip address, and the request did not meet these restrictions.
        /// </summary>
        public const int CallNotAllowed = 1008;

        /// <summary>
        /// Device Not Found : Indicates that the device ID was not found.
        /// </summary>
        public const int DeviceNotFound = 1009;

        /// <summary>
        /// Partner Not Authorized : Indicates that the requested operation or request could not be completed because the partner is not authorized.
        /// </summary>
        public const int PartnerNotAuthorized = 1010;

        /// <summary>
        /// Invalid Username : Indicates that the username was malformed in a create user operation.
        /// </summary>
        public const int InvalidUsername = 1011;

        /// <summary>
        /// Invalid Password : Indicates that the password was malformed in a create user operation.
        /// </summary>
        public const int InvalidPassword = 1012;

        /// <summary>
        /// Username Already Exists : Indicates that there is already a user associated with the specified username.
        /// </summary>
        public const int UsernameAlreadyExists = 1013;

        /// <summary>
        /// Device Already In Use : Indicates that a device is already associated with an account and multiple accounts are not allowed.
        /// </summary>
        public const int DeviceAlreadyAssociatedToAccount = 1014;

        /// <summary>
        /// Device Metadata Too Long
        /// </summary>
        public const int DeviceMetadataTooLong = 1015;

        /// <summary>
        /// Invalid Email Address
        /// </summary>
        public const int InvalidEmailAddress = 1016;

        /// <summary>
        /// Station Name Too Long
        /// </summary>
        public const int StationNameTooLong = 1017;

        /// <summary>
        /// Explicit PIN Incorrect : Indicates that the user-supplied PIN was not correct.
        /// </summary>
        public const int ExplicitPinIncorrect = 1018;

        /// <summary>
        /// Explicit Content Filter Not Enabled
        /// </summary>
        public const int ExplicitContentFilterNotEnabled = 1019;

        /// <summary>
        /// Explicit PIN Bad Format : Indicates that the user-supplied PIN did not match it's constraints.
        /// </summary>
        public const int ExplicitPinMalformed = 1020;

        /// <summary>
        /// Explicit PIN Not Set : Indicates that the requested operation required an explicit PIN, and none was set.
        /// </summary>
        public const int ExplicitPinNotSet = 1021;

        /// <summary>
        /// Explicit PIN Already Set : Indicates that the user attempted to update their PIN without providing the old one, but one exists in the database.
        /// </summary>
        public const int ExplicitPinAlreadySet = 1022;

        /// <summary>
        /// Device Model Invalid : Indicates that an attempt to create a user used a device model that did not exist or was not active.
        /// </summary>
        public const int DeviceModelInvalid = 1023;

        /// <summary>
        /// Invalid Zip Code : Indicates that the zip code supplied in an update or create profile method was not valid.
        /// </summary>
        public const int InvalidZipCode = 1024;

        /// <summary>
        /// Invalid Birthdate : Indicates that the birth year supplied in an update or create profile method was not valid.
        /// </summary>
        public const int InvalidBirthYear = 1025;

        /// <summary>
        /// User Not Old Enough : Indicates that the users age was invalid, make sure to supply a complete birthday, if missing the API can generate an age between 12-13.
        /// </summary>
        public const int UserTooYoung = 1026;

        /// <summary>
        /// Invalid Gender : Indicates the the gender supplied in an update or create method was not valid.
        /// </summary>
        public const int InvalidGender = 1027;

        /// <summary>
        /// Invalid Country Code
        /// </summary>
        public const int InvalidCountryCode = 1028;

        /// <summary>
        /// User Not Found : Indicates that the user ID referenced in an anonymous operation was not found.
        /// </summary>
        public const int UserNotFound = 1029;

        /// <summary>
        /// Invalid Ad Token : Indicates that the ad token provided was not valid.
        /// </summary>
        public const int InvalidAdToken = 1030;

        /// <summary>
        /// Quickmix Requires More Stations
        /// </summary>
        public const int ErrorQuickmixRequiresMoreStations = 1031;

        /// <summary>
        /// Removing Too Many Seeds
        /// </summary>
        public const int ErrorRemovingTooManySeeds = 1032;

        /// <summary>
        /// Device Model Already Exists
        /// </summary>
        public const int ErrorDeviceModelAlreadyExists = 1033;

        /// <summary>
        /// Device Disabled
        /// </summary>
        public const int ErrorDeviceDisabled = 1034;
    }
}
