/*
 * Every request this WebClient creates passes through BoxUtilObj.SetupWebRequestSettings before
 * being returned for use.
 */
using System;
using System.Net;

namespace BelraTec.GalsaZo
{
    public class BoxWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var ret = base.GetWebRequest(address);
            BoxUtilObj.SetupWebRequestSettings(ret);
            return ret;
        }
    }
}
