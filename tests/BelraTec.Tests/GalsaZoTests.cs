/*
 * Tests of the BoxUtilObj helpers and the classes beside them: user registry values, last-user
 * paths and path encoding, syncable checks, file counting, config saving, encrypted user info, log
 * levels, zipping and the exception report queue. Most tests set up their own user through
 * TestUser.Create or write temporary files first, then read the result back through the same
 * helpers or straight from disk.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using BelraTec.GalsaZo;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace BelraTec.Tests
{
    public class GalsaZoTests
    {
        [Fact]
        public void RegistryDefaultAndRoundTrip()
        {
            // Nothing has been written under this key yet, so the read must hand back the supplied
            // default of 7.
            Assert.Equal(7, BoxUtilObj.GetBoxUserRegistryDWORD("RalleLin", "T", "x", 7));
            BoxUtilObj.SetBoxUserRegistryDWORD("RalleLin", "T", "x", 3);
            Assert.Equal(3, BoxUtilObj.GetBoxUserRegistryDWORD("RalleLin", "T", "x", 7));
            BoxUtilObj.DeleteBoxUserRegistryKeySubTree("RalleLin", "T");
            // The second delete runs on a subtree that is already gone; the test passes only if
            // that does not throw.
            BoxUtilObj.DeleteBoxUserRegistryKeySubTree("RalleLin", "T");
            // After the delete, the string read falls back to its default "d".
            Assert.Equal("d", BoxUtilObj.GetBoxUserRegistryString("RalleLin", "T", "x", "d"));
        }

        [Fact]
        public void LastUserLookupsAndKeysMeet()
        {
            string syncFolder = TestUser.Create("a@b.c");
            Assert.Equal("a@b.c", BoxUtilObj.GetUserEmailOfLastLoggedInUser());
            // The sync folder sits beside the user data and is always named "My Box Files".
            Assert.Equal(Path.Combine(Path.GetDirectoryName(syncFolder), "My Box Files"), syncFolder);
            Assert.Equal(@"UserData(a@b.c)\LastSyncTree", BoxUtilObj.GetLastSyncTreeRegistryPathOfLastLoggedInUser());
            // A null argument makes the lookup use the last logged-in user, whose transactions
            // file lives under AppData/BelraTec/<email>.
            Assert.Equal(Path.Combine(BoxUtilObj.GetAppDataFolderPath(), "BelraTec", "a@b.c", "SyncFolderTransactions.txt"),
                BoxUtilObj.GetSyncFolderTransactionsFilePathOfLastLoggedInUser(null));

            string file = Path.Combine(syncFolder, "d", "f.txt");
            // The relative path keeps its leading separator: syncFolder/d/f.txt becomes
            // "/d/f.txt", not "d/f.txt".
            string relative = Path.DirectorySeparatorChar + "d" + Path.DirectorySeparatorChar + "f.txt";
            Assert.Equal(relative, BoxUtilObj.GetRelativePath(file));
            // Encoding a full path is the same as encoding its relative path, so either call gives
            // the same registry key name.
            Assert.Equal(BoxUtilObj.Base64EncodeRelativePath(relative), BoxUtilObj.Base64EncodeFullPath(file));
            // The encoded name is used as one registry key segment (see SyncState in HelperTests),
            // so it must hold no '/'.
            Assert.DoesNotContain("/", BoxUtilObj.Base64EncodeFullPath(Path.Combine(syncFolder, "??>")));
            // The sync folder itself has an empty relative part, and it encodes to an empty
            // string.
            Assert.Equal("", BoxUtilObj.Base64EncodeFullPath(syncFolder));
        }

        [Fact]
        public void ItemSyncableOnlyInsideSyncFolder()
        {
            string syncFolder = TestUser.Create();
            Assert.True(BoxUtilObj.IsItemSyncable_Minimal(Path.Combine(syncFolder, "a.txt"), false));
            // Names starting with "~$" are not syncable, even inside the folder.
            Assert.False(BoxUtilObj.IsItemSyncable_Minimal(Path.Combine(syncFolder, "~$a.docx"), false));
            // A sibling folder whose name starts with the sync folder's path is outside it; a
            // plain string-prefix match would let it through.
            Assert.False(BoxUtilObj.IsItemSyncable_Minimal(syncFolder + "2" + Path.DirectorySeparatorChar + "a.txt", false));
            // The sync folder itself does not count as a syncable item.
            Assert.False(BoxUtilObj.IsItemSyncable_Minimal(syncFolder, false));
        }

        [Fact]
        public void FilesCountStopsPastTheLimit()
        {
            string folder = TestUser.Create();
            for (int i = 0; i < 5; i++)
                File.WriteAllText(Path.Combine(folder, i + ".txt"), "");
            long counted;
            // Exactly five files against a maximum of 5 is not more, and all five get counted.
            Assert.False(BoxUtilObj.IsFilesCountMoreThanMaxCount(new DirectoryInfo(folder), 5, out counted));
            Assert.Equal(5, counted);
            // With a maximum of 3, counting stops at the fourth file, the first one past the
            // limit, so counted is 4 rather than 5.
            Assert.True(BoxUtilObj.IsFilesCountMoreThanMaxCount(new DirectoryInfo(folder), 3, out counted));
            Assert.Equal(4, counted);
        }

        [Fact]
        public void ConfigManagerSavesChangedSection()
        {
            string path = BoxUtilObj.GetTempFileName("cfg");
            File.WriteAllText(path, "<configuration><appSettings><add key=\"a\" value=\"1\"/></appSettings></configuration>");
            BoxConfigManager config = BoxConfigManager.CreateBoxConfigManager(path);
            // One existing key is changed and one new key is added before a single Save.
            config.AppSettings["a"] = "2";
            config.AppSettings["b"] = "3";
            config.Save();
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            // Two entries mean the changed key was updated in place and not written a second time.
            Assert.Equal(2, doc.SelectNodes("/configuration/appSettings/add").Count);
            Assert.Equal("2", doc.SelectSingleNode("//add[@key='a']/@value").Value);
        }

        [Fact]
        public void UserInfoKeepsPasswordEncrypted()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            UserInfo user = new UserInfo("x@y.z", "p4ss");
            user.UserInfoSuffix = " (2)";
            user.Save(path);
            // The saved file must not hold the password as plain text.
            Assert.DoesNotContain("p4ss", File.ReadAllText(path));
            // The path constructor reads the saved file back, and the password comes out
            // decrypted.
            UserInfo loaded = new UserInfo(path, false);
            Assert.Equal("p4ss", loaded.Password);
            Assert.Equal(" (2)", loaded.UserInfoSuffix);
        }

        [Fact]
        public void LoggerWritesFromItsLevelAndLeavesTheCallersCulture()
        {
            // A program whose logSettings name a folder and a level, and no rollover days
            string module = "LogTest" + Guid.NewGuid().ToString("N");
            string logs = Path.Combine(Path.GetTempPath(), module);
            string config = BoxUtilObj.GetBoxAppConfigPath(module);
            // LoggingLevel "warning" is the threshold, and the missing rollover setting is part of
            // what the test covers.
            File.WriteAllText(config, "<configuration><appSettings/><logSettings><add key=\"LogsFolderPath\" value=\"" + logs +
                "\"/><add key=\"LoggingLevel\" value=\"warning\"/></logSettings></configuration>");
            // The caller's culture is kept so the finally block can put it back for the tests that
            // follow.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // A non-invariant culture lets the test see whether Initialize or the log calls
                // change it.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                BoxLogger logger = BoxLogger.Initialize(module);
                logger.LogInfoEntry("below the level");
                logger.LogWarningEntry("at the level");
                Assert.Equal("de-DE", Thread.CurrentThread.CurrentCulture.Name);
                // The log file names are not known, so every .log file in the folder is read and
                // joined.
                string written = string.Concat(Directory.GetFiles(logs, "*.log").Select(File.ReadAllText));
                Assert.Contains("at the level", written);
                Assert.DoesNotContain("below the level", written);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                File.Delete(config);
            }
        }

        [Fact]
        public void ZipHoldsFolderFiles()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            Directory.CreateDirectory(Path.Combine(folder, "s"));
            File.WriteAllText(Path.Combine(folder, "s", "a.log"), "x");
            string zip = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
            BoxZip.ZipFilesInFolderUsingTemp(zip, folder);
            // Entry names are relative to the zipped folder and use '/' as the separator.
            using (ZipFile zipFile = new ZipFile(zip))
                Assert.NotNull(zipFile.GetEntry("s/a.log"));
        }

        [Fact]
        public void ExceptionReportQueueSurvivesSaveAndLoad()
        {
            string reportsFile = Path.Combine(BoxUtilObj.GetAppDataFolderPath(), "BelraTec", "ExceptionReports.xml");
            Exception queued;
            // Throwing the exception and catching it gives it a stack trace, the same way a real
            // failure would have one.
            try
            {
                throw new InvalidOperationException("queued " + Guid.NewGuid());
            }
            catch (Exception e)
            {
                queued = e;
            }
            // With the last argument false, the exception is queued for reporting.
            BoxUtilObj.LogAndReportException(null, queued, "T: ", "", typeof(GalsaZoTests).Assembly, "", false);
            BoxUtilObj.LogAndReportException(null, new Exception("only logged"), "T: ", "", typeof(GalsaZoTests).Assembly, "", true);
            BoxUtilObj.SaveExceptionReports();
            // The saved record counts it five times; the same exception after loading counts on that record.
            File.WriteAllText(reportsFile, File.ReadAllText(reportsFile).Replace("<m_longErrorCount>1</m_longErrorCount>", "<m_longErrorCount>5</m_longErrorCount>"));
            BoxUtilObj.LoadExceptionReports();
            // The same exception is reported again after loading and adds to the edited record: 5
            // + 1 = 6.
            BoxUtilObj.LogAndReportException(null, queued, "T: ", "", typeof(GalsaZoTests).Assembly, "", false);
            BoxUtilObj.SaveExceptionReports();
            BoxErrorReportData[] saved;
            using (FileStream file = File.OpenRead(reportsFile))
                saved = (BoxErrorReportData[])new XmlSerializer(typeof(BoxErrorReportData[])).Deserialize(file);
            Assert.Equal(6, Array.FindAll(saved, r => r.m_strErrorMessage.Contains(queued.Message)).Single().m_longErrorCount);
            Assert.DoesNotContain(saved, r => r.m_strErrorMessage.Contains("only logged"));
        }
    }
}
