/*
 * Builds a plain-text report from WMI. Each class name is queried with SELECT *, and every
 * non-array property with a non-empty value becomes a name=value line under a heading with the
 * class name. The parameterless overload joins the reports for a fixed class list, and
 * SaveSystemInfo writes that text to a file. Errors yield empty or partial text instead of
 * exceptions.
 */
using System;

using System.Management;
using System.IO;
using System.Text.RegularExpressions;

namespace BelraTec.GalsaZo
{
	/// <summary>
	/// System information class
	/// </summary>
	public class BoxSystemInfo
	{

#region static methods

		// Capture system information
		public static string GetSystemInfo(string strTable)
		{

			string strResult = "";

			if (strTable == "")
				return strResult;

			// Only letters, digits and underscores pass, because the name is pasted into the WQL
			// query text.
			if (strTable == null || !Regex.IsMatch(strTable, "^[A-Za-z0-9_]+$"))
				return strResult;

			try
			{
				using (ManagementObjectSearcher os = new ManagementObjectSearcher("SELECT * FROM " + strTable))
				{
					strResult += "\r\n\r\n" + strTable + ":\r\n";
					using (ManagementObjectCollection results = os.Get())
					foreach (ManagementObject fos in results)
					{
						PropertyDataCollection pdc = fos.Properties;
						foreach (PropertyData pd in pdc)
						{
							if ((!pd.IsArray) && pd.Name!=null && pd.Value!=null && pd.Value.ToString()!="")
							{
								// Display the property name and value.
								strResult += pd.Name.ToString() + "=" + pd.Value.ToString() + "\r\n";
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}

			return strResult;
		}

		private static string[] s_arrSystemInfoTables = { "Win32_OperatingSystem" };

		public static string GetSystemInfo()
		{
			string strResult = "";
			foreach (string table in s_arrSystemInfoTables)
				strResult += GetSystemInfo(table);
			return strResult;
		}

		public static void SaveSystemInfo(string filePath)
		{
			try
			{
				// File.CreateText overwrites any existing file at filePath.
				using (StreamWriter w = File.CreateText(filePath))
				if (w != null)
				{
					w.Write(GetSystemInfo());
					w.Flush();
					w.Close();
				}
			}
			catch{}
		}

#endregion

	}
}
