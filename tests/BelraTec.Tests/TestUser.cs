using System;
using System.IO;
using BelraTec.GalsaZo;
using Xunit;

// Registry, app data and the last-user file are shared by all parts, so the tests run one by one.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelraTec.Tests
{
    /// <summary>
    /// Makes the last logged-in user's info file, as the engine writes it on login.
    /// </summary>
    static class TestUser
    {
        public const string Email = "user@example.com";

        /// <summary>Returns the new user's sync folder, created empty.</summary>
        public static string Create(string email = Email)
        {
            UserInfo user = new UserInfo(email, "secret");
            user.RootSyncFolderLocation = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            user.UserInfoSuffix = "";
            Directory.CreateDirectory(Path.Combine(BoxUtilObj.GetAppDataFolderPath(), "BelraTec"));
            user.Save(Path.Combine(BoxUtilObj.GetAppDataFolderPath(), "BelraTec", "UserInfo.xml"));
            string syncFolder = BoxUtilObj.GetSyncFolderPathOfLastLoggedInUser();
            Directory.CreateDirectory(syncFolder);
            return syncFolder;
        }
    }
}
