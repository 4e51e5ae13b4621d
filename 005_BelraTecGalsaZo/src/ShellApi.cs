using System;
using System.Runtime.InteropServices;
using System.Text;

public class ShellApi
{
	// set up the path constants
	public const int CSIDL_APPDATA = 0x001a;	// the users profile
    /// <summary>
    /// CSIDL folder IDs for SHGetSpecialFolderPath: roaming app data and local app data.
    /// </summary>
    public const int CSIDL_LOCAL_APPDATA = 0x001c; // the special local app data folder
    
	/// <summary>
	/// function to return the various special folders
	/// </summary>
	/// <param name="hwndOwner"></param>
	/// <param name="lpszPath"></param>
	/// <param name="nFolder"></param>
	/// <param name="fCreate"></param>
	/// <returns></returns>
	[DllImport("shell32.dll")]
	public static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner,
		[Out] StringBuilder lpszPath, int nFolder, bool fCreate);
}
