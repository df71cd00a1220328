using System.IO.Compression;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Xunit;
using static MJT2FIleDownload.AwsWeb;
using static MJT2FIleDownload.AwsWeb.ResultCode;

namespace MJT2FIleDownload.Tests
{
    /// <summary>
    /// Starts the server stand-in in-process on a free loopback port and points AwsWeb at it.
    /// </summary>
    public class JumpApiFixture : IAsyncLifetime
    {
        /// <summary>
        /// The fixture passes this key to the server as --ApiKey, and
        /// FailedCallsReturnNullOrFalseAndSayWhy puts it back after trying a wrong one.
        /// </summary>
        public const string ApiKey = "test-key";
        private WebApplication app;

        public async Task InitializeAsync()
        {
            app = JumpServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--ApiKey", ApiKey });
            await app.StartAsync();
            // These settings are static, so every AwsWeb in the process now talks to this server
            // with this key.
            AwsAccess.URL = app.Urls.First() + "/MJT";
            AwsAccess.APIKEY = ApiKey;
        }

        public Task DisposeAsync()
        {
            return app.StopAsync();
        }
    }

    public class AwsWebTests : IClassFixture<JumpApiFixture>, IDisposable
    {
        /// <summary>
        /// AdminId and AdminPassword must match an admin account, one without an adminId, that the
        /// server seeds from its accounts.json.
        /// </summary>
        private const string AdminId = "admin01";
        private const string AdminPassword = "jump-admin";
        /// <summary>
        /// Every SaveMeasurements call uses these two times, and records are keyed by
        /// playerId_measureTime, so tests keep their records apart only through different player
        /// IDs.
        /// </summary>
        private const string NoStepTime = "20261201103000";
        private const string StepTime = "20261201104500";

        private readonly AwsWeb web = new AwsWeb();
        /// <summary>
        /// Each test gets a fresh temp folder, and Dispose deletes it recursively.
        /// </summary>
        private readonly string tempDir = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(tempDir, true);
        }

        [Fact]
        public void LoginAnswersTheAdminsListsAndLogoutFreesTheAccount()
        {
            // An Add with an ID that already exists gets W_W0002, so this test uses IDs of its
            // own, "guest-L" and "L1".
            AddGuest("guest-L", "Lobby");
            AddPlayer("L1", "Lena");

            RecvBodyAccountCertification rcv = Login(AdminId, AdminPassword, "device-A");
            Assert.Equal(N_SUCCESS, rcv.resultCode);
            Assert.Equal(AdminId, rcv.adminId);
            Assert.Contains(rcv.GuestList, g => g.accountId == "guest-L" && g.accountName == "Lobby");
            Assert.Contains(rcv.PlayerList, p => p.playerId == "L1" && p.playerName == "Lena" && p.sports == "Volleyball");
            // While admin01 is logged in on device-A, a login from device-B is refused. The logout
            // that follows clears the device, so the next login from device-B succeeds.
            Assert.Equal(E_ALREADYLOGIN, Login(AdminId, AdminPassword, "device-B").resultCode);

            Assert.Equal(N_SUCCESS, Logout(AdminId).resultCode);
            Assert.Equal(N_SUCCESS, Login(AdminId, AdminPassword, "device-B").resultCode);
            // This logs out again so that later tests can log in from their default device.
            Logout(AdminId);
        }

        [Fact]
        public void GuestAccountsAreAddedUpdatedAndDeleted()
        {
            AddGuest("guest-G", "Coach");
            // A repeated login from the same default device is accepted, so the test never logs
            // out between these logins.
            Assert.Contains(Login(AdminId, AdminPassword).GuestList, g => g.accountId == "guest-G" && g.accountName == "Coach");

            // Update stores exactly the fields sent, so the new password "guest-pw2" is the one
            // the guest logs in with next.
            var update = new SendBodyAccountManagement(FuncID_AccountManagement.Update) { accountId = "guest-G", adminId = AdminId, accountName = "Head Coach", password = "guest-pw2" };
            Assert.Equal(N_SUCCESS, web.AccountManagement(update).resultCode);
            RecvBodyAccountCertification guest = Login("guest-G", "guest-pw2");
            // A guest login reports its admin's id and the admin's guest list, which now shows the
            // guest under its new name.
            Assert.Equal(AdminId, guest.adminId);
            Assert.Contains(guest.GuestList, g => g.accountName == "Head Coach");

            var delete = new SendBodyAccountManagement(FuncID_AccountManagement.Delete) { accountId = "guest-G", adminId = AdminId };
            Assert.Equal(N_SUCCESS, web.AccountManagement(delete).resultCode);
            Assert.DoesNotContain(Login(AdminId, AdminPassword).GuestList, g => g.accountId == "guest-G");
            Logout(AdminId);
        }

        [Fact]
        public void PlayersAreAddedUpdatedAndDeleted()
        {
            AddPlayer("P1", "Paul");
            AddPlayer("P2", "Pia");
            // Superset is used because other tests also add players under admin01.
            Assert.Superset(new HashSet<string> { "P1", "P2" }, Login(AdminId, AdminPassword).PlayerList.Select(p => p.playerId).ToHashSet());

            // Every player field is sent because Update keeps only the fields in the request. The
            // assertion below checks that sports changed from Volleyball to Basketball.
            var update = new SendBodyPlayerManagement(FuncID_PlayerManagement.Update) { adminId = AdminId, playerId = "P1", playerName = "Paul", sex = "1", sports = "Basketball", position = "Center", level = "3" };
            Assert.Equal(N_SUCCESS, web.PlayerManagement(update).resultCode);
            Assert.Equal("Basketball", Login(AdminId, AdminPassword).PlayerList.Single(p => p.playerId == "P1").sports);

            var delete = new SendBodyPlayerManagement(FuncID_PlayerManagement.Delete) { adminId = AdminId, playerId = "P2" };
            Assert.Equal(N_SUCCESS, web.PlayerManagement(delete).resultCode);
            Assert.DoesNotContain(Login(AdminId, AdminPassword).PlayerList, p => p.playerId == "P2");
            Logout(AdminId);
        }

        [Fact]
        public void MeasurementsAreSavedAndTheirFilesUploadedAsOneZip()
        {
            byte[] zip = SaveMeasurements("S1", "Sara");

            // The source files are named playerId+measureTime+".dat", but the assertion expects
            // entries named playerId_measureTime.mjt. So archiveZip is expected to name each entry
            // from playerId and measureTime, not from the file name.
            Assert.Equal(new[] { "S1_" + NoStepTime + ".mjt=MJT S1 " + NoStepTime, "S1_" + StepTime + ".mjt=MJT S1 " + StepTime }, Entries(zip));
        }

        [Fact]
        public void GetDataListListsTheSavedRecordsWithThePlayersName()
        {
            SaveMeasurements("D1", "Dan");
            var send = new SendBodyGetDataList();
            send.PlayerList.Add(new SendBodyGetDataList_PlayerList { playerId = "D1" });

            RecvBodyGetDataList rcv = web.GetDataList(send);
            Assert.Equal(N_SUCCESS, rcv.resultCode);
            // The times are sorted before comparison so the order of records doesn't matter. Both
            // stamps are equal-length digit strings, so string order is time order.
            Assert.Equal(new[] { NoStepTime, StepTime }, rcv.DataList.Select(d => d.measureTime).OrderBy(t => t));
            Assert.All(rcv.DataList, d => Assert.Equal("Dan", d.playerName));
            // The values CMJ and 17 come from the no-step record that SaveMeasurements saved.
            Assert.Contains(rcv.DataList, d => d.jumpType == "CMJ" && d.age == "17");
        }

        [Fact]
        public void DataManagementGetsTheSavedValuesAndDeletesThem()
        {
            SaveMeasurements("M1", "Mia");
            var get = new SendBodyDataManagement(FuncID_DataManagement.Get) { accountId = AdminId, adminId = AdminId, DataList = Records("M1") };

            RecvBodyDataManagement rcv = web.DataManagement(get);
            Assert.Equal(N_SUCCESS, rcv.resultCode);
            RecvBodyDataManagement_DataList noStep = rcv.DataList.Single(d => d.measureTime == NoStepTime);
            Assert.Equal(("3120", "48.0", "41.2"), (noStep.power_W, noStep.power_WKG, noStep.jumpHeight));
            RecvBodyDataManagement_DataList step = rcv.DataList.Single(d => d.measureTime == StepTime);
            // The step record was saved with irregularityRight/Left and is read back through the
            // capitalised IrregularityRight/Left properties.
            Assert.Equal(("0.12", "0.15", "4.1"), (step.IrregularityRight, step.IrregularityLeft, step.stepsPerSecBoth));

            var delete = new SendBodyDataManagement(FuncID_DataManagement.Delete) { accountId = AdminId, adminId = AdminId, DataList = Records("M1") };
            Assert.Equal(N_SUCCESS, web.DataManagement(delete).resultCode);
            // Once the records are deleted, the same Get request finds none for this admin and
            // gets the warning W_W0001 rather than an error code.
            Assert.Equal(W_W0001, web.DataManagement(get).resultCode);
        }

        [Fact]
        public void FileDownloadHandsOutAZipOfTheUploadedFiles()
        {
            byte[] uploaded = SaveMeasurements("F1", "Finn");
            var send = new SendBodyFileDownload { accountId = AdminId };
            send.DataList.Add(new SendBodyFileDownload_DataList { playerId = "F1", measureTime = NoStepTime });
            send.DataList.Add(new SendBodyFileDownload_DataList { playerId = "F1", measureTime = StepTime });

            RecvBodyFileDownload rcv = web.FileDownload(send);
            Assert.Equal(N_SUCCESS, rcv.resultCode);
            Assert.True(web.UrlFileDownload(rcv.url, tempDir, "download.zip"));
            // The zips are compared by their name=content entries, not by their bytes, because the
            // server builds a new archive for the download.
            Assert.Equal(Entries(uploaded), Entries(File.ReadAllBytes(Path.Combine(tempDir, "download.zip"))));

            // Without a file name the last segment of the URL names the file.
            string definitionFileUrl = Login(AdminId, AdminPassword).definitionFileUrl;
            // The admin logs out at once so that no later test finds it logged in.
            Logout(AdminId);
            Assert.True(web.UrlFileDownload(definitionFileUrl, tempDir, ""));
            // "definition.txt" is the last segment of definitionFileUrl, which comes from the
            // definition file the seeded admin account names.
            Assert.True(File.Exists(Path.Combine(tempDir, "definition.txt")));
        }

        [Fact]
        public void FailedCallsReturnNullOrFalseAndSayWhy()
        {
            // The wrong key makes the server answer 403, so the call returns null and
            // exception_str mentions 403. The finally block restores the shared static key so the
            // other tests still reach the server.
            AwsAccess.APIKEY = "wrong-key";
            try
            {
                Assert.Null(Login(AdminId, AdminPassword));
                Assert.Contains("403", web.exception_str);
            }
            finally
            {
                AwsAccess.APIKEY = JumpApiFixture.ApiKey;
            }

            // Empty arguments return before any request and clear the previous call's error.
            Assert.False(web.UrlFileDownload("", tempDir, "x.zip"));
            Assert.Equal("", web.exception_str);
            Assert.False(web.UrlFileUpload("", new byte[1]));
            Assert.Equal("", web.exception_str);
        }

        /// <summary>
        /// The default device ID lets tests log in again and again from one device without getting
        /// E_ALREADYLOGIN.
        /// </summary>
        private RecvBodyAccountCertification Login(string accountId, string password, string deviceId = "test-device")
        {
            return web.AccountCertification(new SendBodyAccountCertification(FuncID_AccountCertification.Login) { accountId = accountId, password = password, deviceId = deviceId });
        }

        private RecvBodyAccountCertification Logout(string accountId)
        {
            return web.AccountCertification(new SendBodyAccountCertification(FuncID_AccountCertification.Logout) { accountId = accountId });
        }

        private void AddGuest(string accountId, string accountName)
        {
            var add = new SendBodyAccountManagement(FuncID_AccountManagement.Add) { accountId = accountId, adminId = AdminId, accountName = accountName, password = "guest-pw" };
            Assert.Equal(N_SUCCESS, web.AccountManagement(add).resultCode);
        }

        private void AddPlayer(string playerId, string playerName)
        {
            var add = new SendBodyPlayerManagement(FuncID_PlayerManagement.Add) { adminId = AdminId, playerId = playerId, playerName = playerName, sex = "2", sports = "Volleyball", position = "Setter", level = "2" };
            Assert.Equal(N_SUCCESS, web.PlayerManagement(add).resultCode);
        }

        /// <summary>
        /// Adds the player, saves one no-step and one step record for it and uploads their .mjt
        /// files; returns the uploaded zip.
        /// </summary>
        private byte[] SaveMeasurements(string playerId, string playerName)
        {
            AddPlayer(playerId, playerName);
            var noStep = new SendBodSaveData_NoStep { accountId = AdminId, adminId = AdminId };
            noStep.DataList.Add(new SendBodySaveData_DataList_NoStep { playerId = playerId, measureTime = NoStepTime, age = "17", jumpType = "CMJ", jumpHeight = "41.2", power_W = "3120", power_WKG = "48.0", dataSize = 16 });
            var step = new SendBodSaveData_Step { accountId = AdminId, adminId = AdminId };
            step.DataList.Add(new SendBodySaveData_DataList_Step { playerId = playerId, measureTime = StepTime, age = "17", jumpType = "STEP", stepsPerSecBoth = "4.1", irregularityRight = "0.12", irregularityLeft = "0.15", dataSize = 16 });

            // Only the no-step save's URL is used, and the one zip uploaded there holds the files
            // of both records. The step save's URL is never used.
            RecvBodySaveData saved = web.SaveData_NoStep(noStep);
            Assert.Equal(N_SUCCESS, saved.resultCode);
            Assert.Equal(N_SUCCESS, web.SaveData_Step(step).resultCode);

            var fileList = new List<MjtFileInfo>();
            foreach (string measureTime in new[] { NoStepTime, StepTime })
            {
                // The file names deliberately differ from the entry names in the zip, which the
                // assertion in MeasurementsAreSavedAndTheirFilesUploadedAsOneZip relies on.
                string fileName = Path.Combine(tempDir, playerId + measureTime + ".dat");
                File.WriteAllText(fileName, "MJT " + playerId + " " + measureTime);
                fileList.Add(new MjtFileInfo { playerId = playerId, measureTime = measureTime, fileName = fileName });
            }
            byte[] zip = web.archiveZip(fileList);
            Assert.True(web.UrlFileUpload(saved.url, zip));
            return zip;
        }

        /// <summary>
        /// These two keys match the two records that SaveMeasurements saves for the player.
        /// </summary>
        private static List<SendBodyDataManagement_DataList> Records(string playerId)
        {
            return new List<SendBodyDataManagement_DataList>
            {
                new SendBodyDataManagement_DataList { playerId = playerId, measureTime = NoStepTime },
                new SendBodyDataManagement_DataList { playerId = playerId, measureTime = StepTime },
            };
        }

        // Each entry of a zip as "name=content", in name order.
        private static IEnumerable<string> Entries(byte[] zip)
        {
            using (var archive = new ZipArchive(new MemoryStream(zip)))
            {
                // ToList runs the query while the archive is still open. A deferred query would
                // read the entries only after the using block had disposed it. Sorting by text
                // makes the result independent of entry order in the zip.
                return archive.Entries.Select(e => e.FullName + "=" + new StreamReader(e.Open(), Encoding.UTF8).ReadToEnd()).OrderBy(s => s).ToList();
            }
        }
    }
}
