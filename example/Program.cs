// Example of the library: logs in, adds a player, saves one measurement with its .mjt file, lists
// it, downloads it as a zip into <folder> and logs out.
// Usage: dotnet run --project example -- <url> <apiKey> <accountId> <password> <folder>
using MJT2FIleDownload;
using static MJT2FIleDownload.AwsWeb;

// With fewer than the five positional arguments the program prints the usage line and exits with
// code 2, which keeps it apart from the code 1 that Fail returns when a call fails.
if (args.Length < 5)
{
    Console.WriteLine("usage: <url> <apiKey> <accountId> <password> <folder>");
    return 2;
}
// AwsAccess.URL and AwsAccess.APIKEY are static settings, so they are set here, before the first
// call on web.
AwsAccess.URL = args[0];
AwsAccess.APIKEY = args[1];
string accountId = args[2];
string folder = args[4];
string playerId = "example01";
// The measurement time is a 14-digit stamp such as "20261201103000". Together with playerId it
// names the .mjt file and identifies the record in the later SaveData, GetDataList and
// FileDownload calls, for example example01_20261201103000.mjt.
string measureTime = DateTime.Now.ToString("yyyyMMddHHmmss");
var web = new AwsWeb();

//ログイン
var login = web.AccountCertification(new SendBodyAccountCertification(FuncID_AccountCertification.Login) { accountId = accountId, password = args[3], deviceId = Environment.MachineName });
// Each AwsWeb call returns null on failure, and Fail then prints the reason left in
// web.exception_str.
if (login == null)
{
    return Fail();
}
Console.WriteLine($"Login: {login.resultCode} {login.accountName} (adminId {login.adminId})");
foreach (var player in login.PlayerList)
{
    Console.WriteLine($"  player {player.playerId} {player.playerName}");
}

//プレイヤー追加
var addPlayer = web.PlayerManagement(new SendBodyPlayerManagement(FuncID_PlayerManagement.Add) { accountId = accountId, adminId = login.adminId, playerId = playerId, playerName = "Example Player", sex = "1", sports = "Basketball", position = "Guard", level = "1" });
if (addPlayer == null)
{
    return Fail();
}
Console.WriteLine($"PlayerManagement Add: {addPlayer.resultCode}");

//測定データの保存と測定ファイルのアップロード
Directory.CreateDirectory(folder);
string mjtFile = Path.Combine(folder, playerId + "_" + measureTime + ".mjt");
File.WriteAllText(mjtFile, "example measurement " + measureTime);
var saveData = new SendBodSaveData_NoStep { accountId = accountId, adminId = login.adminId };
// dataSize is the byte length of the .mjt file written just above, so the file has to exist before
// this line runs.
saveData.DataList.Add(new SendBodySaveData_DataList_NoStep { playerId = playerId, measureTime = measureTime, age = "20", height = "180", weight = "75", jumpType = "CMJ", jumpHeight = "40.5", dataSize = (int)new FileInfo(mjtFile).Length });
var saved = web.SaveData_NoStep(saveData);
if (saved == null)
{
    return Fail();
}
Console.WriteLine($"SaveData: {saved.resultCode}");
// The upload has to follow SaveData because the target URL comes from the saved.url answer.
// archiveZip packs the listed file into zip bytes, and UrlFileUpload returns false when the upload
// fails.
var zip = web.archiveZip(new List<MjtFileInfo> { new MjtFileInfo { playerId = playerId, measureTime = measureTime, fileName = mjtFile } });
if (!web.UrlFileUpload(saved.url, zip))
{
    return Fail();
}

//データ一覧
var getList = new SendBodyGetDataList();
getList.PlayerList.Add(new SendBodyGetDataList_PlayerList { playerId = playerId });
var dataList = web.GetDataList(getList);
if (dataList == null)
{
    return Fail();
}
Console.WriteLine($"GetDataList: {dataList.resultCode}");
foreach (var data in dataList.DataList)
{
    Console.WriteLine($"  {data.playerName} {data.measureTime} {data.jumpType}");
}

//ファイルダウンロード
var download = new SendBodyFileDownload { accountId = accountId };
download.DataList.Add(new SendBodyFileDownload_DataList { playerId = playerId, measureTime = measureTime });
var file = web.FileDownload(download);
if (file == null)
{
    return Fail();
}
Console.WriteLine($"FileDownload: {file.resultCode}");
// An empty file name makes UrlFileDownload name the file after the last segment of the URL, inside
// folder.
if (!web.UrlFileDownload(file.url, folder, ""))
{
    return Fail();
}
Console.WriteLine($"  saved into {folder}");

//ログアウト
var logout = web.AccountCertification(new SendBodyAccountCertification(FuncID_AccountCertification.Logout) { accountId = accountId });
if (logout == null)
{
    return Fail();
}
Console.WriteLine($"Logout: {logout.resultCode}");
return 0;

// This local function captures web, so it reports the error of whichever call failed last.
int Fail()
{
    Console.WriteLine(web.exception_str);
    return 1;
}
