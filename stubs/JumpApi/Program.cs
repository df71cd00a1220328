// Stand-in for the measurement service's web API and file store, so that AwsWeb can be run and
// tested on this machine. It is not the real service: accounts, players, saved data and files are
// kept in memory, seeded at start from accounts.json and the definition file it names.
using System.IO.Compression;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static MJT2FIleDownload.AwsWeb.ResultCode;

JumpServer.Build(args).Run();

/// <summary>
/// スタブサーバーの組み立て
/// </summary>
public static class JumpServer
{
    /// <summary>
    /// Builds the app from its command line: --urls for the address, --ApiKey for the key that each
    /// API call must send in x-api-key.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        string apiKey = app.Configuration["ApiKey"];
        var service = new JumpService(AppContext.BaseDirectory);

        //API (API Gatewayと同じく、キー違いは403)
        app.MapPost("/MJT/{name}", async (string name, HttpRequest request) =>
        {
            if (!string.Equals(request.Headers["x-api-key"].ToString(), apiKey))
            {
                return Results.Json(new { message = "Forbidden" }, statusCode: 403);
            }
            var body = JObject.Parse(await new StreamReader(request.Body).ReadToEndAsync());
            JObject answer = service.Call(name, body, $"{request.Scheme}://{request.Host}");
            return answer == null ? Results.NotFound() : Results.Text(answer.ToString(Formatting.None), "application/json");
        });

        //ファイルのダウンロード
        app.MapGet("/files/{name}", (string name) =>
        {
            byte[] bs = service.GetFile(name);
            return bs == null ? Results.NotFound() : Results.Bytes(bs, "application/octet-stream");
        });

        //測定ファイルzipのアップロード
        app.MapPut("/upload/{token}", async (string token, HttpRequest request) =>
        {
            var memoryStream = new MemoryStream();
            await request.Body.CopyToAsync(memoryStream);
            return service.Upload(token, memoryStream) ? Results.Ok() : Results.NotFound();
        });
        return app;
    }
}

/// <summary>
/// スタブサーバーの状態と各APIの処理
/// </summary>
public class JumpService
{
    private static readonly string[] AccountFields = { "accountId", "accountName", "password" };
    private static readonly string[] PlayerFields = { "playerId", "playerName", "sex", "sports", "position", "level" };

    private readonly object gate = new object();
    // accountId -> account (a guest carries its adminId)
    private readonly Dictionary<string, JObject> accounts = new Dictionary<string, JObject>();
    // accountId -> deviceId it is logged in on
    private readonly Dictionary<string, string> devices = new Dictionary<string, string>();
    // playerId -> player with its adminId
    private readonly Dictionary<string, JObject> players = new Dictionary<string, JObject>();
    // playerId_measureTime -> saved record as sent, with the admin it was saved under
    private readonly Dictionary<string, (string adminId, JObject data)> records = new Dictionary<string, (string adminId, JObject data)>();
    // file name -> content
    private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
    // upload tokens handed out by savedata
    private readonly HashSet<string> uploads = new HashSet<string>();

    public JumpService(string dataDir)
    {
        foreach (JObject account in JArray.Parse(File.ReadAllText(Path.Combine(dataDir, "accounts.json"))))
        {
            string definitionFile = (string)account["definitionFile"];
            accounts[(string)account["accountId"]] = account;
            files[definitionFile] = File.ReadAllBytes(Path.Combine(dataDir, definitionFile));
        }
    }

    /// <summary>
    /// Answers the API call of that name, or null for an unknown name.
    /// </summary>
    public JObject Call(string name, JObject body, string baseUrl)
    {
        string functionId = (string)body["functionId"];
        var answer = new JObject { ["functionId"] = functionId };
        string resultCode;
        lock (gate)
        {
            switch (name)
            {
                case "accountcertification": resultCode = AccountCertification(functionId, body, answer, baseUrl); break;
                case "accountmanagement": resultCode = Manage(accounts, AccountFields, functionId, body); break;
                case "playermanagement": resultCode = Manage(players, PlayerFields, functionId, body); break;
                case "savedata": resultCode = SaveData(functionId, body, answer, baseUrl); break;
                case "getdatalist": resultCode = GetDataList(functionId, body, answer); break;
                case "datamanagement": resultCode = DataManagement(functionId, body, answer); break;
                case "filedownload": resultCode = FileDownload(functionId, body, answer, baseUrl); break;
                default: return null;
            }
        }
        answer["resultCode"] = resultCode;
        return answer;
    }

    public byte[] GetFile(string name)
    {
        lock (gate)
        {
            return files.TryGetValue(name, out byte[] bs) ? bs : null;
        }
    }

    /// <summary>
    /// Puts each entry of the zip into the file store under its name. False for an unknown token.
    /// </summary>
    public bool Upload(string token, Stream zip)
    {
        lock (gate)
        {
            if (!uploads.Contains(token))
            {
                return false;
            }
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    using (var stream = entry.Open())
                    using (var memoryStream = new MemoryStream())
                    {
                        stream.CopyTo(memoryStream);
                        files[entry.FullName] = memoryStream.ToArray();
                    }
                }
            }
            return true;
        }
    }

    //アカウント認証
    private string AccountCertification(string functionId, JObject body, JObject answer, string baseUrl)
    {
        string accountId = (string)body["accountId"];
        JObject account = Find(accounts, accountId);
        if (functionId == "Logout")
        {
            if (account == null)
            {
                return E_NGACCOUNTID;
            }
            devices.Remove(accountId);
            return N_SUCCESS;
        }
        if (functionId != "Login")
        {
            return E_NGFUNCTIONID;
        }
        string password = (string)body["password"];
        string deviceId = (string)body["deviceId"];
        if (accountId == null || password == null || deviceId == null)
        {
            return E_E0004;
        }
        if (account == null)
        {
            return E_NGACCOUNTID;
        }
        if ((string)account["password"] != password)
        {
            return E_NGPASSWORD;
        }
        if (devices.TryGetValue(accountId, out string loggedIn) && loggedIn != deviceId)
        {
            return E_ALREADYLOGIN;
        }
        devices[accountId] = deviceId;

        // A guest is answered with its admin's contract, lists and definition file.
        string adminId = (string)account["adminId"] ?? accountId;
        JObject admin = accounts[adminId];
        answer["accountName"] = account["accountName"];
        foreach (string key in new[] { "applicationControl", "expirationDate", "maximumGuestCnt", "maximumFile" })
        {
            answer[key] = admin[key];
        }
        answer["savedFile"] = records.Values.Count(r => r.adminId == adminId).ToString();
        answer["adminId"] = adminId;
        answer["GuestList"] = new JArray(accounts.Values.Where(a => (string)a["adminId"] == adminId).Select(a => Pick(a, "accountId", "accountName")));
        answer["PlayerList"] = new JArray(players.Values.Where(p => (string)p["adminId"] == adminId).Select(p => Pick(p, PlayerFields)));
        answer["definitionFileUrl"] = baseUrl + "/files/" + (string)admin["definitionFile"];
        return N_SUCCESS;
    }

    //アカウント管理とプレイヤー管理 (fields[0]がID)
    private string Manage(Dictionary<string, JObject> table, string[] fields, string functionId, JObject body)
    {
        string adminId = (string)body["adminId"];
        if (!IsAdmin(adminId))
        {
            return E_NGACCOUNTID;
        }
        string id = (string)body[fields[0]];
        JObject item = Find(table, id);
        bool own = item != null && (string)item["adminId"] == adminId;
        switch (functionId)
        {
            case "Add":
                if (id == null || item != null)
                {
                    return W_W0002;
                }
                break;
            case "Update":
                if (!own)
                {
                    return W_W0002;
                }
                break;
            case "Delete":
                if (!own)
                {
                    return W_W0001;
                }
                table.Remove(id);
                return N_SUCCESS;
            default:
                return E_NGFUNCTIONID;
        }
        table[id] = Pick(body, fields);
        table[id]["adminId"] = adminId;
        return N_SUCCESS;
    }

    //分析データ保存
    private string SaveData(string functionId, JObject body, JObject answer, string baseUrl)
    {
        if (functionId != "Save")
        {
            return E_NGFUNCTIONID;
        }
        string adminId = (string)body["adminId"];
        if (!IsAdmin(adminId))
        {
            return E_NGACCOUNTID;
        }
        foreach (JObject data in body["DataList"] ?? new JArray())
        {
            records[Key(data)] = (adminId, data);
        }
        string token = Guid.NewGuid().ToString("N");
        uploads.Add(token);
        answer["url"] = baseUrl + "/upload/" + token;
        return N_SUCCESS;
    }

    //データ一覧取得
    private string GetDataList(string functionId, JObject body, JObject answer)
    {
        if (functionId != "GetList")
        {
            return E_NGFUNCTIONID;
        }
        var list = new JArray();
        foreach (JToken player in body["PlayerList"] ?? new JArray())
        {
            string playerId = (string)player["playerId"];
            foreach (var record in records.Values.Where(r => (string)r.data["playerId"] == playerId))
            {
                JObject item = Pick(record.data, "playerId", "measureTime", "jumpType", "age");
                item["playerName"] = Find(players, playerId)?["playerName"];
                list.Add(item);
            }
        }
        answer["DataList"] = list;
        return list.Count == 0 ? W_W0001 : N_SUCCESS;
    }

    //データ管理
    private string DataManagement(string functionId, JObject body, JObject answer)
    {
        string adminId = (string)body["adminId"];
        if (!IsAdmin(adminId))
        {
            return E_NGACCOUNTID;
        }
        if (functionId != "Get" && functionId != "Delete")
        {
            return E_NGFUNCTIONID;
        }
        var keys = Keys(body).Where(k => records.TryGetValue(k, out var r) && r.adminId == adminId).ToList();
        if (keys.Count == 0)
        {
            return W_W0001;
        }
        if (functionId == "Delete")
        {
            foreach (string key in keys)
            {
                records.Remove(key);
                files.Remove(key + ".mjt");
            }
            return N_SUCCESS;
        }
        var list = new JArray();
        foreach (string key in keys)
        {
            // Step records are saved as irregularityRight/Left and read back with a capital I.
            var data = (JObject)records[key].data.DeepClone();
            foreach (string side in new[] { "Right", "Left" })
            {
                JProperty property = data.Property("irregularity" + side);
                property?.Replace(new JProperty("Irregularity" + side, property.Value));
            }
            list.Add(data);
        }
        answer["DataList"] = list;
        return N_SUCCESS;
    }

    //ファイルダウンロード (対象の.mjtをまとめたzipのURLを返す)
    private string FileDownload(string functionId, JObject body, JObject answer, string baseUrl)
    {
        if (functionId != "FileDownload")
        {
            return E_NGFUNCTIONID;
        }
        var names = Keys(body).Select(k => k + ".mjt").Where(files.ContainsKey).ToList();
        if (names.Count == 0)
        {
            return W_W0001;
        }
        using (var memoryStream = new MemoryStream())
        {
            using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
            {
                foreach (string name in names)
                {
                    using (var entryStream = archive.CreateEntry(name).Open())
                    {
                        entryStream.Write(files[name], 0, files[name].Length);
                    }
                }
            }
            string zipName = "download_" + Guid.NewGuid().ToString("N") + ".zip";
            files[zipName] = memoryStream.ToArray();
            answer["url"] = baseUrl + "/files/" + zipName;
        }
        return N_SUCCESS;
    }

    private bool IsAdmin(string accountId)
    {
        JObject account = Find(accounts, accountId);
        return account != null && (string)account["adminId"] == null;
    }

    private static JObject Find(Dictionary<string, JObject> table, string id)
    {
        return id != null && table.TryGetValue(id, out JObject item) ? item : null;
    }

    private static JObject Pick(JObject source, params string[] names)
    {
        var item = new JObject();
        foreach (string name in names)
        {
            item[name] = source[name];
        }
        return item;
    }

    private static string Key(JToken data)
    {
        return (string)data["playerId"] + "_" + (string)data["measureTime"];
    }

    private static IEnumerable<string> Keys(JObject body)
    {
        return (body["DataList"] ?? new JArray()).Select(Key);
    }
}
