using System.Windows.Forms;

namespace BelraTec.CSharpPyUtils
{
    /// <summary>
    /// The web browser control the sign-on and report windows host.
    /// </summary>
    public class ExtendedWebBrowser : WebBrowser
    {
    }
}
