namespace BelraTec.GalsaZo
{
    /// <summary>
    /// This is a list of errors that various apis return in GetLastError
    /// </summary>
    public class Win32ErrorCodes
    {
        /// <summary>
        /// WinHTTP error codes as returned by GetLastError.
        /// </summary>
        public const int ERROR_WINHTTP_UNRECOGNIZED_SCHEME = 12006;
        public const int ERROR_WINHTTP_AUTODETECTION_FAILED = 12180;
    }
}
