/*
 * Reads the current user's proxy settings through the native WinHttp API and resolves which proxy
 * applies to a given URL. The private structs mirror WinHttp's native layouts so they can be
 * passed to the P/Invoke declarations. GetProxyConfig returns the stored settings. Its autoDetect
 * and autoConfigUrl outputs fit GetDynamicProxy's inputs, which asks WinHttp to resolve the proxy
 * for one URL. Both methods return a success flag and put the Win32 error code in errorCode when
 * the native call fails.
 */
using System;
using System.Runtime.InteropServices;

namespace BelraTec.GalsaZo
{
    public class WinINETProxyInfo
    {
        //
        // WinHttp API and definitions
        //
        private static readonly IntPtr WINHTTP_NO_PROXY_NAME = IntPtr.Zero;
        private static readonly IntPtr WINHTTP_NO_PROXY_BYPASS = IntPtr.Zero;
        private const int WINHTTP_AUTOPROXY_AUTO_DETECT = 0x00000001;
        private const int WINHTTP_AUTO_DETECT_TYPE_DHCP = 0x00000001;
        private const int WINHTTP_AUTO_DETECT_TYPE_DNS_A = 0x00000002;
        private const int WINHTTP_AUTOPROXY_CONFIG_URL = 0x00000002;
        private const int WINHTTP_ACCESS_TYPE_DEFAULT_PROXY = 0;
        private const int WINHTTP_ACCESS_TYPE_NO_PROXY = 1;
        private const int WINHTTP_ACCESS_TYPE_NAMED_PROXY = 3;

        /// <summary>
        /// Field order and sizes must match the native struct, because WinHttp reads it by offset;
        /// the private reserved fields are never set but keep the later fields at the right
        /// offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINHTTP_AUTOPROXY_OPTIONS
        {
            [MarshalAs(UnmanagedType.U4)]
            public Int32 dwFlags;
            [MarshalAs(UnmanagedType.U4)]
            public Int32 dwAutoDetectFlags;
            [MarshalAs(UnmanagedType.LPWStr)]
            public String lpszAutoConfigUrl;
            private IntPtr lpvReserved;
            [MarshalAs(UnmanagedType.U4)]
            private Int32 dwReserved;
            public Boolean fAutoLoginIfChallenged;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINHTTP_CURRENT_USER_IE_PROXY_CONFIG
        {
            /// <summary>
            /// The native flag is a 4-byte BOOL, so UnmanagedType.Bool is needed rather than a
            /// 1-byte bool; the three strings arrive as wide-character pointers.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public Boolean AutoDetect;
            [MarshalAs(UnmanagedType.LPWStr)]
            public String AutoConfigUrl;
            [MarshalAs(UnmanagedType.LPWStr)]
            public String Proxy;
            [MarshalAs(UnmanagedType.LPWStr)]
            public String ProxyBypass;
        }

        /// <summary>
        /// WinHttpGetProxyForUrl fills this struct; only lpszProxy is read back, and its strings
        /// marshal as Unicode because of CharSet.Unicode.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINHTTP_PROXY_INFO
        {
            [MarshalAs(UnmanagedType.U4)]
            private Int32 dwAccessType;
            public String lpszProxy;
            private String lpszProxyBypass;
        }

        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool WinHttpGetIEProxyConfigForCurrentUser(
            ref WINHTTP_CURRENT_USER_IE_PROXY_CONFIG pProxyConfig);

        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool WinHttpGetProxyForUrl(
            IntPtr http,
            string url,
            ref WINHTTP_AUTOPROXY_OPTIONS options,
            ref WINHTTP_PROXY_INFO info);

        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr WinHttpOpen(
            string lpszAgent,
            [MarshalAs(UnmanagedType.U4)] int dwAccessType,
            IntPtr lpszProxy,
            IntPtr lpszProxyBypass,
            [MarshalAs(UnmanagedType.U4)] int dwFlags);

        [DllImport("winhttp.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool WinHttpCloseHandle(
            IntPtr hInternet);

        /// <summary>
        /// The outputs start as false, empty strings and zero, so a failed call never leaves them
        /// unset; after success the strings come straight from the native fields and can be null
        /// when a setting is absent.
        /// </summary>
        public static bool GetProxyConfig(out bool autoDetect, out string autoConfigUrl, out string proxy,
            out string proxyBypass, out int errorCode)
        {
            Boolean result = false;
            autoDetect = false;
            autoConfigUrl = String.Empty;
            proxy = String.Empty;
            proxyBypass = String.Empty;
            errorCode = 0;

            try
            {
                WINHTTP_CURRENT_USER_IE_PROXY_CONFIG ieProxyConfig = new WINHTTP_CURRENT_USER_IE_PROXY_CONFIG();

                if (WinHttpGetIEProxyConfigForCurrentUser(ref ieProxyConfig))
                {
                    autoDetect = ieProxyConfig.AutoDetect;
                    autoConfigUrl = ieProxyConfig.AutoConfigUrl;
                    proxy = ieProxyConfig.Proxy;
                    proxyBypass = ieProxyConfig.ProxyBypass;
                    result = true;
                }
                else
                {
                    // This reads the native error only because the import sets SetLastError =
                    // true; it must come right after the failing call.
                    errorCode = Marshal.GetLastWin32Error();
                }
            }
            catch (Exception)
            {
            }

            // A managed exception leaves result false and errorCode 0, so false with a zero code
            // points to an exception rather than a WinHttp failure.
            return result;
        }

        public static bool GetDynamicProxy(
            bool autoDetect,
            string autoConfigUrl,
            string url,
            out string proxy,
            out int errorCode)
        {
            Boolean result = false;
            proxy = String.Empty;
            errorCode = 0;

            // The session uses the default access type and flags 0, and its handle is released in
            // the finally block below.
            IntPtr sessionHandle = WinHttpOpen(
                    BoxUtilObj.s_strBelraTecAppName,
                    WINHTTP_ACCESS_TYPE_DEFAULT_PROXY,
                    WINHTTP_NO_PROXY_NAME,
                    WINHTTP_NO_PROXY_BYPASS,
                    0);

            try
            {
                WINHTTP_AUTOPROXY_OPTIONS options = new WINHTTP_AUTOPROXY_OPTIONS();
                options.dwFlags = 0;
                options.dwAutoDetectFlags = 0;
                options.fAutoLoginIfChallenged = true;

                // The two sources combine through dwFlags: autoDetect alone gives dwFlags 1 with
                // dwAutoDetectFlags 3 (DHCP | DNS A), a config URL alone gives dwFlags 2, and both
                // give 3.
                if(autoDetect)
                {
                    options.dwFlags |= WINHTTP_AUTOPROXY_AUTO_DETECT;
                    options.dwAutoDetectFlags = (WINHTTP_AUTO_DETECT_TYPE_DHCP | WINHTTP_AUTO_DETECT_TYPE_DNS_A);
                }

                // A null or empty URL leaves the config-URL flag clear, so only auto-detection, if
                // requested, is tried.
                if (!String.IsNullOrEmpty(autoConfigUrl))
                {
                    options.lpszAutoConfigUrl = autoConfigUrl;
                    options.dwFlags |= WINHTTP_AUTOPROXY_CONFIG_URL;
                }

                WINHTTP_PROXY_INFO proxyInfo = new WINHTTP_PROXY_INFO();
                result = WinHttpGetProxyForUrl(sessionHandle, url, ref options, ref proxyInfo);

                if (result == true)
                {
                    proxy = proxyInfo.lpszProxy;
                }
                else
                {
                    // As in GetProxyConfig, the error is only meaningful because SetLastError is
                    // enabled on WinHttpGetProxyForUrl.
                    errorCode = Marshal.GetLastWin32Error();
                }
            }
            catch (Exception)
            {
                result = false;
            }
            finally
            {
                // Runs on success, failure and exception, so the session handle opened above is
                // closed exactly once.
                WinHttpCloseHandle(sessionHandle);
            }

            return result;
        }
    }
}
