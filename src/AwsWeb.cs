/*
 * Calls a remote JSON API over HTTP POST for login, account, player and measurement-data
 * management, data listing, download links and data saving. It also moves raw bytes to and from
 * arbitrary URLs and packs local files into an in-memory zip. Each endpoint method builds its URL
 * from AwsAccess.URL plus a fixed function name, adds the x-api-key header, serializes a Send*
 * object with JsonConvert and copies fields out of the reply by hand into a Recv* object. Every
 * network method first resets the shared http_statuscode and exception_str fields, so they
 * describe only the latest call on the instance, and concurrent calls on one AwsWeb overwrite each
 * other's status. Failures are caught rather than thrown: endpoint methods return null, the
 * byte-transfer methods return false, and the exception text is left in exception_str.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MJT2FIleDownload
{
    /// <summary>
    /// AwsオブジェクトWEB委譲クラス
    /// </summary>
    public class AwsWeb
    {
        /// <summary>
        /// Status of the last response that was actually received. Each call resets it to OK and
        /// overwrites it only after GetResponse returns. HttpWebRequest raises a WebException for
        /// error statuses, so after such a failure this field still reads OK. Check the null or
        /// false result and exception_str rather than this field alone.
        /// </summary>
        public HttpStatusCode http_statuscode;
        /// <summary>
        /// Full ToString text of the exception caught by the most recent call, or "" when that call
        /// raised none. UrlFileDownload and UrlFileUpload reset it and then return false on bad
        /// arguments, so an empty value with a false result means argument validation rejected the
        /// call.
        /// </summary>
        public string exception_str = "";

        /// <summary>
        /// Needs no setup: all configuration comes from the static AwsAccess fields, which are read
        /// afresh on every request, so changing them affects every later call.
        /// </summary>
        public AwsWeb()
        {
        }

        //アカウント認証API
        public RecvBodyAccountCertification AccountCertification(SendBodyAccountCertification send)
        {
            // Appended to AwsAccess.URL after a slash, so the request path ends in
            // /accountcertification.
            string functionName = "accountcertification";
            RecvBodyAccountCertification rcv = null;
            // Clearing both status fields first means the caller sees values from this call only,
            // even if an earlier call on the same instance failed.
            exception_str = "";
            http_statuscode = HttpStatusCode.OK;
            try
            {
                //HttpWebRequestを使用して、Post送信を行う
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(AwsAccess.URL + "/" + functionName);
                // The body is declared and accepted as JSON; the reply is parsed as JSON below
                // whatever content type the server actually returns.
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Accept = "application/json";
                // WebHeaderCollection.Add with one string splits it at the colon into header name
                // and value.
                httpWebRequest.Headers.Add(@"x-api-key:" + AwsAccess.APIKEY);
                httpWebRequest.Method = "POST";

                // 送信するPostBodyデータ
                String sendbody = JsonConvert.SerializeObject(send);
                // The body is encoded as UTF-8 so that the byte count matches what is written.
                var bs = Encoding.UTF8.GetBytes(sendbody);

                // ContentLength has to be set before GetRequestStream opens the body, since
                // HttpWebRequest rejects the change afterwards. It takes the byte count, not the
                // string length, because UTF-8 uses up to three bytes for a Japanese character.
                // For example, a three-character Japanese name adds 9 bytes.
                httpWebRequest.ContentLength = bs.Length;
                // Disposing the request stream completes the body before GetResponse is called.
                using (var sr = httpWebRequest.GetRequestStream())
                {
                    sr.Write(bs, 0, bs.Length);
                }

                // Responseを取得
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                // Wrapping the response in using releases the connection even when parsing below
                // throws.
                using (httpResponse)
                {
                    http_statuscode = httpResponse.StatusCode;
                    using (var stream = httpResponse.GetResponseStream())
                    {
                        using (var streamReader = new StreamReader(stream, Encoding.UTF8))
                        {
                            // A body that is not a JSON object makes JObject.Parse throw, which
                            // lands in the catch and leaves rcv null. Each (string) cast below
                            // yields null for an absent key and turns a number or boolean into its
                            // text, but it throws for a nested object or array.
                            JObject obj = JObject.Parse(streamReader.ReadToEnd());
                            // rcv is created only after a successful parse, so a null return means
                            // the request, the read or the parse failed.
                            rcv = new RecvBodyAccountCertification();
                            rcv.functionId = (string)obj["functionId"];
                            rcv.resultCode = (string)obj["resultCode"];
                            rcv.accountName = (string)obj["accountName"];
                            rcv.applicationControl = (string)obj["applicationControl"];
                            rcv.expirationDate = (string)obj["expirationDate"];
                            rcv.maximumGuestCnt = (string)obj["maximumGuestCnt"];
                            rcv.maximumFile = (string)obj["maximumFile"];
                            rcv.savedFile = (string)obj["savedFile"];
                            rcv.adminId = (string)obj["adminId"];

                            RecvBodyAccountCertification_GuestList guest;
                            JToken guestList = obj["GuestList"];
                            // A missing GuestList key gives a null token and leaves GuestList as
                            // the empty list from its field initializer. Each array element adds
                            // one entry, and a key missing inside an element becomes a null field.
                            if (guestList != null)
                            {
                                foreach (JToken guest_obj in guestList)
                                {
                                    guest = new RecvBodyAccountCertification_GuestList();
                                    guest.accountId = (string)guest_obj["accountId"];
                                    guest.accountName = (string)guest_obj["accountName"];
                                    rcv.GuestList.Add(guest);
                                }
                            }

                            RecvBodyAccountCertification_PlayerList player;
                            JToken playerList = obj["PlayerList"];
                            // Handled the same way as GuestList: no PlayerList key means an empty
                            // list, and each element's six fields are copied as strings or null.
                            if (playerList != null)
                            {
                                foreach (JToken player_obj in playerList)
                                {
                                    player = new RecvBodyAccountCertification_PlayerList();
                                    player.playerId = (string)player_obj["playerId"];
                                    player.playerName = (string)player_obj["playerName"];
                                    player.sex = (string)player_obj["sex"];
                                    player.sports = (string)player_obj["sports"];
                                    player.position = (string)player_obj["position"];
                                    player.level = (string)player_obj["level"];
                                    rcv.PlayerList.Add(player);
                                }
                            }
                            // Read from the same parsed object as the other fields, so its place
                            // after the lists has no effect on the result.
                            rcv.definitionFileUrl = (string)obj["definitionFileUrl"];
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The exception is logged to the console and kept as text. A WebException carries
                // the server's error response, which is disposed here to release its connection.
                // For other exceptions the ?. chain does nothing.
                System.Console.WriteLine(ex);
                exception_str = ex.ToString();
                (ex as WebException)?.Response?.Dispose();
            }
            // Null when anything in the try failed. Otherwise it is the filled reply, whose
            // resultCode can be compared with the ResultCode constants.
            return rcv;
        }

        //アカウント管理API
        public RecvBodyAccountManagement AccountManagement(SendBodyAccountManagement send)
        {
            // Follows the same request pipeline as AccountCertification and differs only in the
            // path suffix and in reading back just functionId and resultCode.
            string functionName = "accountmanagement";
            RecvBodyAccountManagement rcv = null;
            exception_str = "";
            http_statuscode = HttpStatusCode.OK;
            try
            {
                //HttpWebRequestを使用して、Post送信を行う
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(AwsAccess.URL + "/" + functionName);
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Accept = "application/json";
                httpWebRequest.Headers.Add(@"x-api-key:" + AwsAccess.APIKEY);
                httpWebRequest.Method = "POST";

                // 送信するPostBodyデータ
                String sendbody = JsonConvert.SerializeObject(send);
                var bs = Encoding.UTF8.GetBytes(sendbody);

                httpWebRequest.ContentLength = bs.Length;
                using (var sr = httpWebRequest.GetRequestStream())
                {
                    sr.Write(bs, 0, bs.Length);
                }

                // Responseを取得
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (httpResponse)
                {
                    http_statuscode = httpResponse.StatusCode;
                    using (var stream = httpResponse.GetResponseStream())
                    {
                        using (var streamReader = new StreamReader(stream, Encoding.UTF8))
                        {
                            // Only functionId and resultCode are taken from the reply; any other
                            // keys are ignored.
                            JObject obj = JObject.Parse(streamReader.ReadToEnd());
                            rcv = new RecvBodyAccountManagement();
                            rcv.functionId = (string)obj["functionId"];
                            rcv.resultCode = (string)obj["resultCode"];
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
                exception_str = ex.ToString();
                (ex as WebException)?.Response?.Dispose();
            }
            return rcv;
        }

        //データ管理API
        public RecvBodyDataManagement DataManagement(SendBodyDataManagement send)
        {
            // Posts to the datamanagement path; the reply's list is parsed only for a Get reply.
            string functionName = "datamanagement";
            RecvBodyDataManagement rcv = null;
            exception_str = "";
            http_statuscode = HttpStatusCode.OK;
            try
            {
                //HttpWebRequestを使用して、Post送信を行う
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(AwsAccess.URL + "/" + functionName);
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Accept = "application/json";
                httpWebRequest.Headers.Add(@"x-api-key:" + AwsAccess.APIKEY);
                httpWebRequest.Method = "POST";

                // 送信するPostBodyデータ
                String sendbody = JsonConvert.SerializeObject(send);
                var bs = Encoding.UTF8.GetBytes(sendbody);

                httpWebRequest.ContentLength = bs.Length;
                using (var sr = httpWebRequest.GetRequestStream())
                {
                    sr.Write(bs, 0, bs.Length);
                }

                // Responseを取得
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (httpResponse)
                {
                    http_statuscode = httpResponse.StatusCode;
                    using (var stream = httpResponse.GetResponseStream())
                    {
                        using (var streamReader = new StreamReader(stream, Encoding.UTF8))
                        {
                            JObject obj = JObject.Parse(streamReader.ReadToEnd());
                            rcv = new RecvBodyDataManagement();
                            rcv.functionId = (string)obj["functionId"];
                            rcv.resultCode = (string)obj["resultCode"];

                            // DataList is read only when the reply's functionId is exactly "Get",
                            // the text FuncID_DataManagement.Get.ToString() produces. For "Delete"
                            // or any other value it stays empty. Equals is case-sensitive, and a
                            // reply without functionId makes this call throw, which the catch
                            // turns into a null return.
                            if (rcv.functionId.Equals("Get"))
                            {
                                RecvBodyDataManagement_DataList data;
                                JToken dataList = obj["DataList"];
                                if (dataList != null)
                                {
                                    foreach (JToken data_obj in dataList)
                                    {
                                        data = new RecvBodyDataManagement_DataList();
                                        data.playerId = (string)data_obj["playerId"];
                                        data.measureTime = (string)data_obj["measureTime"];
                                        data.contactTime = (string)data_obj["contactTime"];
                                        data.inTheAirTime = (string)data_obj["inTheAirTime"];
                                        data.takeOffTime = (string)data_obj["takeOffTime"];
                                        data.landingTime = (string)data_obj["landingTime"];
                                        data.jumpHeight = (string)data_obj["jumpHeight"];
                                        // The hyphenated keys are read explicitly here; the
                                        // JsonProperty attributes on these fields play no part in
                                        // this hand-written mapping.
                                        data.power_W = (string)data_obj["power-W"];
                                        data.power_WKG = (string)data_obj["power-WKG"];
                                        data.jumpIndex = (string)data_obj["jumpIndex"];
                                        data.calculatTime = (string)data_obj["calculatTime"];
                                        data.stepsPerSecRight = (string)data_obj["stepsPerSecRight"];
                                        data.stepsPerSecLeft = (string)data_obj["stepsPerSecLeft"];
                                        data.stepsPerSecBoth = (string)data_obj["stepsPerSecBoth"];
                                        data.declinesRight = (string)data_obj["declinesRight"];
                                        data.declinesLeft = (string)data_obj["declinesLeft"];
                                        data.declinesBoth = (string)data_obj["declinesBoth"];
                                        data.IrregularityRight = (string)data_obj["IrregularityRight"];
                                        data.IrregularityLeft = (string)data_obj["IrregularityLeft"];
                                        rcv.DataList.Add(data);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
                exception_str = ex.ToString();
                (ex as WebException)?.Response?.Dispose();
            }
            return rcv;
        }

        //ファイルダウンロードAPI
        public RecvBodyFileDownload FileDownload(SendBodyFileDownload send)
        {
            // Posts to the filedownload path and reads back a single url field.
            string functionName = "filedownload";
            RecvBodyFileDownload rcv = null;
            exception_str = "";
            http_statuscode = HttpStatusCode.OK;
            try
            {
                //HttpWebRequestを使用して、Post送信を行う
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(AwsAccess.URL + "/" + functionName);
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Accept = "application/json";
                httpWebRequest.Headers.Add(@"x-api-key:" + AwsAccess.APIKEY);
                httpWebRequest.Method = "POST";

                // 送信するPostBodyデータ
                String sendbody = JsonConvert.SerializeObject(send);
                var bs = Encoding.UTF8.GetBytes(sendbody);

                httpWebRequest.ContentLength = bs.Length;
                using (var sr = httpWebRequest.GetRequestStream())
                {
                    sr.Write(bs, 0, bs.Length);
                }

                // Responseを取得
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (httpResponse)
                {
                    http_statuscode = httpResponse.StatusCode;
                    using (var stream = httpResponse.GetResponseStream())
                    {
                        using (var streamReader = new StreamReader(stream, Encoding.UTF8))
                        {
                            JObject obj = JObject.Parse(streamReader.ReadToEnd());
                            rcv = new RecvBodyFileDownload();
                            rcv.functionId = (string)obj["functionId"];
                            rcv.resultCode = (string)obj["resultCode"];
                            // url is null when the reply has no such key; the caller gets it as
                            // plain text and nothing here fetches it.
                            rcv.url = (string)obj["url"];
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
                exception_str = ex.ToString();
                (ex as WebException)?.Response?.Dispose();
            }
            return rcv;
        }

        /// <summary>
        /// Downloads url_str with a plain GET into a file under savepath_str. It returns true on
        /// success and false on bad arguments or any failure. The file name comes from savefilestr
        /// or, when that is null or empty, from the last URL path segment.
        /// </summary>
        public bool UrlFileDownload(string url_str, string savepath_str, string savefilestr)
        {
            bool ret = true;

            exception_str = "";
            http_statuscode = HttpStatusCode.OK;
            // Null or empty url_str or savepath_str returns false before any request is made;
            // savefilestr is allowed to be null or empty.
            if (url_str == null)
            {
                return false;
            }
            if (url_str.Equals(""))
            {
                return false;
            }
            if (savepath_str == null)
            {
                return false;
            }
            if (savepath_str.Equals(""))
            {
                return false;
            }
            try
            {
                // WebRequestを作成
                // Responseを取得
                var httpResponse = (HttpWebResponse)WebRequest.Create(url_str).GetResponse();
                using (httpResponse)
                {
                    http_statuscode = httpResponse.StatusCode;
                    using (var stream = httpResponse.GetResponseStream())
                    {

                        // ファイル名
                        var uri = new Uri(url_str);
                        string filename = "filedownload_save.zip";
                        // Without a save name the loop keeps the last element of Uri.Segments,
                        // which excludes the query string. For a path /files/data.zip?sig=1 the
                        // segments are "/", "files/" and "data.zip", so the name becomes
                        // "data.zip". A path ending in "/" leaves a last segment that keeps its
                        // trailing slash.
                        if ((savefilestr == null) || (savefilestr.Equals("")))
                        {
                            foreach (var file in uri.Segments)
                            {
                                filename = file;
                            }
                        }
                        else
                        {
                            filename = savefilestr;
                        }

                        //保存先のパス
                        using (var fs = new FileStream($@"{savepath_str}{Path.DirectorySeparatorChar}{filename}", FileMode.Create, FileAccess.Write))
                        {
                            int size;
                            // Copies in 1 KiB chunks until Read returns 0 at end of stream. Each
                            // pass writes only size bytes because the last read is usually short.
                            var buffer = new byte[1024];

                            while ((size = stream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                fs.Write(buffer, 0, size);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
                exception_str = ex.ToString();
                (ex as WebException)?.Response?.Dispose();
                // Any failure in the try sets false: network, URI, missing directory or write
                // error. If it happens during the copy, the partly written file stays on disk.
                ret = false;
            }
            return ret;
        }
        /// <summary>
        /// ファイルのアップロード
        /// </summary>
        /// <param name="url_str"></param>
        /// <param name="bs"></param>
        /// <returns></returns>
        public bool UrlFileUpload(string url_str, byte[] bs)
        {
            // Sends bs as the raw body of a PUT to url_str. It returns true when a response comes
            // back and false on bad arguments or any exception.
            bool ret = true;

            exception_str = "";
            http_statuscode = HttpStatusCode.OK;
            if (url_str == null)
            {
                return false;
            }
            if (url_str.Equals(""))
            {
                return false;
            }
            // Only a null array is rejected; an empty array passes and sends an empty body.
            if (bs == null)
            {
                return false;
            }
            try
            {
                //HttpWebRequestを使用して、PUT送信を行う
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(url_str);

                // Unlike the endpoint calls, no ContentType, Accept or x-api-key header is set, so
                // the request carries only the bytes and whatever the URL itself contains.
                httpWebRequest.Method = "PUT";

                // The whole array is written in one call and the stream is closed before the
                // response is requested.
                using (var sr = httpWebRequest.GetRequestStream())
                {
                    sr.Write(bs, 0, bs.Length);
                }

                // Responseを取得
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (httpResponse)
                {
                    http_statuscode = httpResponse.StatusCode;
                    // The status is also printed; the response body is never read.
                    System.Console.WriteLine(httpResponse.StatusCode);
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
                exception_str = ex.ToString();
                (ex as WebException)?.Response?.Dispose();
                // Any exception, including an error status raised as a WebException, turns into a
                // false result with exception_str set.
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Builds a zip archive in memory with one entry per MjtFileInfo and returns its bytes. It
        /// has no try/catch and leaves the status fields alone, so a null list, a null or missing
        /// fileName or a read error throws straight to the caller.
        /// </summary>
        public byte[] archiveZip(List<MjtFileInfo> filelist)
        {
            byte[] ret = null;
            using (var memoryStream = new MemoryStream())
            {
                // leaveOpen true keeps memoryStream usable after the ZipArchive is disposed.
                // Disposing the archive writes the zip's central directory, so ToArray has to run
                // after this inner using block ends, as it does below.
                using (var archive = new System.IO.Compression.ZipArchive(memoryStream, System.IO.Compression.ZipArchiveMode.Create, true))
                {
                    foreach (MjtFileInfo addFile in filelist)
                    {
                        // The entry name is built from playerId and measureTime. For example,
                        // playerId "P7" and measureTime "T1" give "P7_T1.mjt". fileName is only
                        // where the content is read from and never appears in the archive.
                        var entry = archive.CreateEntry(addFile.playerId + "_" + addFile.measureTime + ".mjt"); // ファイル名
                        using (var entryStream = entry.Open())
                        {
                            // Each source file is loaded fully into memory before being written to
                            // its entry, so peak memory grows with the largest file plus the
                            // archive built so far.
                            byte[] srcbs = System.IO.File.ReadAllBytes(addFile.fileName);
                            entryStream.Write(srcbs, 0, srcbs.Length);
                        }
                    }
                }
                // Copies out the finished archive; an empty list still yields a valid zip with no
                // entries.
                ret = memoryStream.ToArray();
            }
            return ret;
        }

        //データ一覧取得
        public RecvBodyGetDataList GetDataList(SendBodyGetDataList send)
        {
            // Posts to the getdatalist path with the selected player ids and returns one summary
            // row per measurement in the reply.
            string functionName = "getdatalist";
            RecvBodyGetDataList rcv = null;
            exception_str = "";
            http_statuscode = HttpStatusCode.OK;
            try
            {
                //HttpWebRequestを使用して、Post送信を行う
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(AwsAccess.URL + "/" + functionName);
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Accept = "application/json";
                httpWebRequest.Headers.Add(@"x-api-key:" + AwsAccess.APIKEY);
                httpWebRequest.Method = "POST";

                // 送信するPostBodyデータ
                String sendbody = JsonConvert.SerializeObject(send);
                var bs = Encoding.UTF8.GetBytes(sendbody);

                httpWebRequest.ContentLength = bs.Length;
                using (var sr = httpWebRequest.GetRequestStream())
                {
                    sr.Write(bs, 0, bs.Length);
                }

                // Responseを取得
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (httpResponse)
                {
                    http_statuscode = httpResponse.StatusCode;
                    using (var stream = httpResponse.GetResponseStream())
                    {
                        using (var streamReader = new StreamReader(stream, Encoding.UTF8))
                        {
                            JObject obj = JObject.Parse(streamReader.ReadToEnd());
                            rcv = new RecvBodyGetDataList();
                            rcv.functionId = (string)obj["functionId"];
                            rcv.resultCode = (string)obj["resultCode"];

                            RecvBodyGetDataList_DataList data;
                            JToken dataList = obj["DataList"];
                            // Unlike DataManagement, DataList is read whatever functionId the
                            // reply carries; a missing key leaves the list empty.
                            if (dataList != null)
                            {
                                foreach (JToken data_obj in dataList)
                                {
                                    data = new RecvBodyGetDataList_DataList();
                                    data.playerId = (string)data_obj["playerId"];
                                    data.measureTime = (string)data_obj["measureTime"];
                                    data.jumpType = (string)data_obj["jumpType"];
                                    data.age = (string)data_obj["age"];
                                    data.playerName = (string)data_obj["playerName"];
                                    rcv.DataList.Add(data);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
                exception_str = ex.ToString();
                (ex as WebException)?.Response?.Dispose();
            }
            return rcv;
        }

        //プレイヤー管理API
        public RecvBodyPlayerManagement PlayerManagement(SendBodyPlayerManagement send)
        {
            // Posts to the playermanagement path; as with AccountManagement, only functionId and
            // resultCode are read back.
            string functionName = "playermanagement";
            RecvBodyPlayerManagement rcv = null;
            exception_str = "";
            http_statuscode = HttpStatusCode.OK;
            try
            {
                //HttpWebRequestを使用して、Post送信を行う
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(AwsAccess.URL + "/" + functionName);
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Accept = "application/json";
                httpWebRequest.Headers.Add(@"x-api-key:" + AwsAccess.APIKEY);
                httpWebRequest.Method = "POST";

                // 送信するPostBodyデータ
                String sendbody = JsonConvert.SerializeObject(send);
                var bs = Encoding.UTF8.GetBytes(sendbody);

                httpWebRequest.ContentLength = bs.Length;
                using (var sr = httpWebRequest.GetRequestStream())
                {
                    sr.Write(bs, 0, bs.Length);
                }

                // Responseを取得
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (httpResponse)
                {
                    http_statuscode = httpResponse.StatusCode;
                    using (var stream = httpResponse.GetResponseStream())
                    {
                        using (var streamReader = new StreamReader(stream, Encoding.UTF8))
                        {
                            JObject obj = JObject.Parse(streamReader.ReadToEnd());
                            rcv = new RecvBodyPlayerManagement();
                            rcv.functionId = (string)obj["functionId"];
                            rcv.resultCode = (string)obj["resultCode"];
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
                exception_str = ex.ToString();
                (ex as WebException)?.Response?.Dispose();
            }
            return rcv;
        }
        /// <summary>
        /// Serializes the no-step body and hands the JSON text to SaveData. Both this method and
        /// SaveData reset the status fields. SaveData catches its own errors, so this catch sees
        /// only serialization failures and returns null for them.
        /// </summary>
        public RecvBodySaveData SaveData_NoStep(SendBodSaveData_NoStep send)
        {
            RecvBodySaveData ret = null;
            http_statuscode = HttpStatusCode.OK;
            exception_str = "";
            try
            {
                // 送信するPostBodyデータ
                String sendbody = JsonConvert.SerializeObject(send);
                ret = SaveData(sendbody);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
                exception_str = ex.ToString();
            }
            return ret;
        }
        /// <summary>
        /// Differs from SaveData_NoStep only in the body type it serializes. Both share SaveData
        /// and the same reply shape.
        /// </summary>
        public RecvBodySaveData SaveData_Step(SendBodSaveData_Step send)
        {
            RecvBodySaveData ret = null;
            exception_str = "";
            http_statuscode = HttpStatusCode.OK;
            try
            {
                // 送信するPostBodyデータ
                String sendbody = JsonConvert.SerializeObject(send);
                ret = SaveData(sendbody);
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
                exception_str = ex.ToString();
            }
            return ret;
        }

        /// <summary>
        /// 分析データ保存API
        /// </summary>
        /// <param name="sendstr"></param>
        /// <returns></returns>
        private RecvBodySaveData SaveData(string sendstr)
        {
            // Takes already serialized JSON so that both save body shapes share one request path.
            // sendstr is sent unchanged as UTF-8, and the reply is read for functionId, resultCode
            // and url.
            string functionName = "savedata";
            RecvBodySaveData rcv = null;
            exception_str = "";
            http_statuscode = HttpStatusCode.OK;
            try
            {
                //HttpWebRequestを使用して、Post送信を行う
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(AwsAccess.URL + "/" + functionName);
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Accept = "application/json";
                httpWebRequest.Headers.Add(@"x-api-key:" + AwsAccess.APIKEY);
                httpWebRequest.Method = "POST";

                // 送信するPostBodyデータ
                var bs = Encoding.UTF8.GetBytes(sendstr);

                // Set from the encoded byte count before the request stream is opened, for the
                // same reason as in the other endpoint calls.
                httpWebRequest.ContentLength = bs.Length;
                using (var sr = httpWebRequest.GetRequestStream())
                {
                    sr.Write(bs, 0, bs.Length);
                }

                // Responseを取得
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (httpResponse)
                {
                    http_statuscode = httpResponse.StatusCode;
                    using (var stream = httpResponse.GetResponseStream())
                    {
                        using (var streamReader = new StreamReader(stream, Encoding.UTF8))
                        {
                            JObject obj = JObject.Parse(streamReader.ReadToEnd());
                            rcv = new RecvBodySaveData();
                            rcv.functionId = (string)obj["functionId"];
                            rcv.resultCode = (string)obj["resultCode"];
                            // The URL that the zipped measurement files are uploaded to with
                            // UrlFileUpload.
                            rcv.url = (string)obj["url"];
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex);
                exception_str = ex.ToString();
                (ex as WebException)?.Response?.Dispose();
            }
            return rcv;
        }

        /// <summary>
        /// AWS関係の情報を一纏めにした管理者
        /// </summary>
        public static class AwsAccess
        {
            // URL
            public static string URL = "https://jump-api.example/MJT";

            // API KEY
            public static string APIKEY = "YOUR_API_KEY";
        }

        /// <summary>
        /// 関数IDのenum
        /// </summary>
        public enum FuncID_AccountCertification
        {
            /// <summary>
            /// ToString of these members becomes the functionId text sent, so renaming a member
            /// changes what the server receives. Their order and numeric values are never sent.
            /// </summary>
            Login, Logout
        }
        /// <summary>
        /// 関数IDのenum
        /// </summary>
        public enum FuncID_AccountManagement
        {
            /// <summary>
            /// Turned into the functionId text "Add", "Update" or "Delete" by the
            /// SendBodyAccountManagement constructor.
            /// </summary>
            Add, Update, Delete
        }
        /// <summary>
        /// 関数IDのenum
        /// </summary>
        public enum FuncID_DataManagement
        {
            /// <summary>
            /// Get is the only value that DataManagement checks for when deciding whether to parse
            /// DataList from the reply.
            /// </summary>
            Get, Delete
        }
        /// <summary>
        /// 関数IDのenum
        /// </summary>
        public enum FuncID_PlayerManagement
        {
            /// <summary>
            /// Sent as text through the SendBodyPlayerManagement constructor, the same way as the
            /// account management ids.
            /// </summary>
            Add, Update, Delete
        }

        /// <summary>
        /// Holds the code strings that a reply's resultCode is compared against. No method in
        /// AwsWeb compares them, so acting on a code is up to the caller.
        /// </summary>
        public static class ResultCode
        {
            // ---------------------------------
            // 各エラーメッセージ
            // ---------------------------------
            // 共通メッセージ
            public const string N_SUCCESS = "N0001";                //成功
            public const string W_W0001 = "W0001";                  //存在しない (DynamoDBからクエリで情報取得したがTable上情報が存在しなかった）
            public const string W_W0002 = "W0002";                  //更新失敗 (新規追加 or ItemName付けての更新で指定したItemが存在しなかった等)

            // アカウント認証
            public const string E_NGFUNCTIONID = "E0001";           //FuncionIDが存在しない
            public const string E_NGACCOUNTID = "E0002";            //AccountIDが存在しない
            public const string E_NGPASSWORD = "E0003";             //Passwordが一致しない
            public const string E_E0004 = "E0004";                  //ログインに必要な情報が足りていない　（データベースへの登録データに漏れがある可能性がある）
            public const string E_ALREADYLOGIN = "E0005";           //アップされて個端末（DeviceID）からログイン操作がされている
            public const string E_LOCKACCOUNT = "E0006";            //アカウントがロックされている
            public const string E_EXPIRED = "E0007";                //アカウント使用期限切れ
            public const string E_UNEXPECTED = "E0008";             //予期せぬエラー

        }


       // アカウント認証--------------------------------------------------------------------------------
        public class SendBodyAccountCertification
        {
            /// <summary>
            /// JsonConvert serializes public fields under their own names, so these field names are
            /// the JSON keys sent. Fields left unset go out as JSON null.
            /// </summary>
            public string functionId;
            public string accountId;
            public string deviceId;
            public string password;

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public SendBodyAccountCertification(FuncID_AccountCertification funcid)
            {
                // Fixing the function id at construction means every certification body carries
                // one of the enum's names.
                functionId = funcid.ToString();
            }
        }

        /// <summary>
        /// Filled by hand in AccountCertification. The string keys used there, not these field
        /// names, decide which reply values land here.
        /// </summary>
        public class RecvBodyAccountCertification
        {
            public string functionId;
            public string resultCode;
            public string accountName;
            public string applicationControl;
            public string expirationDate;
            public string maximumGuestCnt;
            public string maximumFile;
            public string savedFile;
            public string adminId;
            /// <summary>
            /// Both lists start empty, so callers can iterate them without a null check even when
            /// the reply has no list.
            /// </summary>
            public List<RecvBodyAccountCertification_GuestList> GuestList = new List<RecvBodyAccountCertification_GuestList>();
            public List<RecvBodyAccountCertification_PlayerList> PlayerList = new List<RecvBodyAccountCertification_PlayerList>();
            public string definitionFileUrl;
        }

        public class RecvBodyAccountCertification_GuestList
        {
            public string accountId;
            public string accountName;
        }

        public class RecvBodyAccountCertification_PlayerList
        {
            public string playerId;
            public string playerName;
            public string sex;
            public string sports;
            public string position;
            public string level;
        }
        //アカウント管理 -------------------------------------------------------------------
        public class SendBodyAccountManagement
        {
            public string functionId;
            public string accountId;
            public string adminId;
            public string accountName;
            public string password;

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public SendBodyAccountManagement(FuncID_AccountManagement funcid)
            {
                functionId = funcid.ToString();
            }
        }
        public class RecvBodyAccountManagement
        {
            public string functionId;
            public string resultCode;
        }


        //データ管理 -------------------------------------------------------------------
        public class SendBodyDataManagement
        {
            public string functionId;
            public string accountId;
            public string adminId;
            /// <summary>
            /// Serialized as a JSON array of playerId and measureTime pairs; an untouched list goes
            /// out as an empty array.
            /// </summary>
            public List<SendBodyDataManagement_DataList> DataList = new List<SendBodyDataManagement_DataList>();

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public SendBodyDataManagement(FuncID_DataManagement funcid)
            {
                functionId = funcid.ToString();
            }
        }
        public class SendBodyDataManagement_DataList
        {
            public string playerId;
            public string measureTime;
        }
        public class RecvBodyDataManagement
        {
            public string functionId;
            public string resultCode;
            public List<RecvBodyDataManagement_DataList> DataList = new List<RecvBodyDataManagement_DataList>();
        }
        public class RecvBodyDataManagement_DataList
        {
            public string playerId;
            public string measureTime;
            public string contactTime;
            public string inTheAirTime;
            public string takeOffTime;
            public string landingTime;
            public string jumpHeight;
            /// <summary>
            /// These attributes affect only JsonConvert serialization or deserialization of this
            /// type; DataManagement reads the hyphenated keys itself.
            /// </summary>
            [JsonProperty("power-W")]
            public string power_W;
            [JsonProperty("power-WKG")]
            public string power_WKG;
            public string jumpIndex;
            public string calculatTime;
            public string stepsPerSecRight;
            public string stepsPerSecLeft;
            public string stepsPerSecBoth;
            public string declinesRight;
            public string declinesLeft;
            public string declinesBoth;
            public string IrregularityRight;
            public string IrregularityLeft;
        }

        //ファイルダウンロード -------------------------------------------------------------------
        public class SendBodyFileDownload
        {
            /// <summary>
            /// Fixed function id text with no enum behind it. It is sent as is unless the caller
            /// overwrites the field.
            /// </summary>
            public string functionId = "FileDownload";
            public string accountId;
            public List<SendBodyFileDownload_DataList> DataList = new List<SendBodyFileDownload_DataList>();
        }
        public class SendBodyFileDownload_DataList
        {
            public string playerId;
            public string measureTime;
        }
        public class RecvBodyFileDownload
        {
            public string functionId;
            public string resultCode;
            public string url;
        }

        // データ一覧取得 -------------------------------------------------------------------
        public class MjtFileInfo
        {
            public string playerId;
            public string measureTime;
            /// <summary>
            /// A local file path that archiveZip reads. playerId and measureTime only name the zip
            /// entry.
            /// </summary>
            public string fileName;
        }
        public class SendBodyGetDataList
        {
            /// <summary>
            /// Fixed function id text. The reply is parsed the same way whatever this field holds.
            /// </summary>
            public string functionId = "GetList";
            public List<SendBodyGetDataList_PlayerList> PlayerList = new List<SendBodyGetDataList_PlayerList>();
        }
        public class SendBodyGetDataList_PlayerList
        {
            public string playerId;
        }
        public class RecvBodyGetDataList
        {
            public string functionId;
            public string resultCode;
            public List<RecvBodyGetDataList_DataList> DataList = new List<RecvBodyGetDataList_DataList>();
        }
        public class RecvBodyGetDataList_DataList
        {
            public string playerId;
            public string measureTime;
            public string jumpType;
            public string age;
            public string playerName;
        }

        // プレイヤー管理 -------------------------------------------------------------------
        public class SendBodyPlayerManagement
        {
            public string functionId;
            public string accountId;
            public string adminId;
            public string playerId;
            public string playerName;
            public string sex;
            public string sports;
            public string position;
            public string level;

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public SendBodyPlayerManagement(FuncID_PlayerManagement funcid)
            {
                functionId = funcid.ToString();
            }
        }
        public class RecvBodyPlayerManagement
        {
            public string functionId;
            public string resultCode;
        }
        //分析データ保存 -------------------------------------------------------------------

        //ステップなし
        public class SendBodSaveData_NoStep
        {
            /// <summary>
            /// The no-step and step bodies share this outer shape and the fixed "Save" id and
            /// differ only in the type of their DataList elements.
            /// </summary>
            public string functionId = "Save";
            public string accountId;
            public string adminId;
            public List<SendBodySaveData_DataList_NoStep> DataList = new List<SendBodySaveData_DataList_NoStep>();
        }
        //ステップあり
        public class SendBodSaveData_Step
        {
            public string functionId = "Save";
            public string accountId;
            public string adminId;
            public List<SendBodySaveData_DataList_Step> DataList = new List<SendBodySaveData_DataList_Step>();
        }

        //ステップなし
        public class SendBodySaveData_DataList_NoStep
        {
            public string playerId;
            public string measureTime;
            public string age;
            public string height;
            public string weight;
            public string jumpType;
            public string contactTime;
            public string inTheAirTime;
            public string takeOffTime;
            public string landingTime;
            public string jumpHeight;
            /// <summary>
            /// Serialized under the keys "power-W" and "power-WKG", since a C# field name cannot
            /// contain a hyphen.
            /// </summary>
            [JsonProperty("power-W")]
            public string power_W;
            [JsonProperty("power-WKG")]
            public string power_WKG;
            public string jumpIndex;
            /// <summary>
            /// The only non-string field in this body, so it is serialized as a JSON number and
            /// defaults to 0 when unset.
            /// </summary>
            public int dataSize;
        }
        //ステップあり
        public class SendBodySaveData_DataList_Step
        {
            public string playerId;
            public string measureTime;
            public string age;
            public string height;
            public string weight;
            public string jumpType;
            public string calculatTime;
            public string stepsPerSecRight;
            public string stepsPerSecLeft;
            public string stepsPerSecBoth;
            public string declinesRight;
            public string declinesLeft;
            public string declinesBoth;
            public string irregularityRight;
            public string irregularityLeft;
            /// <summary>
            /// As in the no-step body, it is sent as a JSON number and is 0 when the caller leaves
            /// it unset.
            /// </summary>
            public int dataSize;
        }

        public class RecvBodySaveData
        {
            public string functionId;
            public string resultCode;
            public string url;
        }

    }
}
