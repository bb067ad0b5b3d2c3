/*
 * Works out which server and config path the game uses, and downloads JSON files from there and
 * from a separate asset host. SetConfig picks an entry from the enter document by VersionKey or a
 * forced name and sets ServerUrl and ConfPath. CreateWWW, DownloadConfigJson, DownloadFile and the
 * bulletin download then join those with a file name. Leaderboard history takes two steps: a
 * reference file names the latest list id, and that list is then loaded. DownloadPastLeaderboard
 * fetches one week's rankings. Each download is a coroutine that reports through a callback, and
 * the config and file downloads also fill a RUM event keyed by file name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Fyber;
using Ralradex;
using Ralradex.Snake.Client;
using HSMiniJSON;
using UnityEngine;
using UnityEngine.Networking;
using Facebook.Unity;
using Crosspromo.Internal;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;

public static class HostingServer
{
    /// <summary>
    /// File names that CreateWWW appends to ServerUrl + ConfPath.
    /// </summary>
    public const string ConfigJson = "snake.json";
    public const string ItemsJson = "items.json";
    public const string StoreJson = "store.json";
    public const string BulletinJson = "bulletin.json";
    /// <summary>
    /// Values SetConfig applies before any per-version entry can replace them.
    /// </summary>
    public const string DefaultProdServer = "https://snake-global.example";
    public const string DefaultProdConf = "/config/global/";
    public const string EnterUrl = "https://snake-assets.example/enter.json";
    public const string EnterUrl2 = "https://snake-global.example/config/enter.json";

    /// <summary>
    /// Host for leaderboard history, independent of ServerUrl; URLs are built as AssetsUrl +
    /// LeaderboardHistoryUrl + (ProductionUrl or DevelopmentUrl) + "/" + region + "/" + file.
    /// </summary>
    private const string AssetsUrl = "https://snake-assets.example";
    private const string DevelopmentUrl = "/dev";
    private const string ProductionUrl = "/global";
    private const string LeaderboardHistoryUrl = "/weekly_history";
    private const string LeaderboardHistoryJson = "reference.json";

    /// <summary>
    /// When non-empty, replaces VersionKey as the entry name SetConfig looks up; it is read only
    /// there, so ForceUseConfig must run before SetConfig.
    /// </summary>
    private static string ForceConfig = null;
    /// <summary>
    /// The last document passed to SetConfig, exposed as serverJson; null until SetConfig runs.
    /// </summary>
    private static JSONObject enterJson;
    /// <summary>
    /// Start at development values and are replaced by SetConfig, so any URL built from them before
    /// that call points at the development server.
    /// </summary>
    public static string ServerUrl = "https://snake-dev.example";
    public static string ConfPath = "/config/dev/";
    /// <summary>
    /// Decided only by the host text, so it stays false until ServerUrl holds a host containing
    /// "-global.".
    /// </summary>
    public static bool IsProduction
    {
        get { return ServerUrl.Contains("-global."); }
    }
    public static string WebserverUrl
    {
        get { return ServerUrl + ConfPath; }
    }
    public static JSONObject serverJson
    {
        get { return enterJson; }
    }

    public static void ForceUseConfig(string configName)
    {
        ForceConfig = configName;
    }

    /// <summary>
    /// The caller owns the returned request and must dispose it. With the production defaults,
    /// CreateWWW(ConfigJson) requests DefaultProdServer + "/config/global/snake.json".
    /// </summary>
    public static WWW CreateWWW(string fileName)
    {
        Debug.Log("CreateWWW: " + ServerUrl + ConfPath + fileName);
        return new WWW(ServerUrl + ConfPath + fileName);
    }

    /// <summary>
    /// Passes null to onComplete when the request fails; onComplete may itself be null.
    /// </summary>
    public static IEnumerator DownloadConfigJson(Action<JSONObject> onComplete)
    {
        using WWW www = CreateWWW(HostingServer.ConfigJson);
        var serviceName = HostingServer.ConfigJson;
        // Clears the event first so properties left from an earlier request under the same name
        // are not sent again.
        FunplusRUMEvent.Instance.Clear(serviceName);
        FunplusRUMEvent.Instance.AddProperty(serviceName, "serviceName", serviceName);
        FunplusRUMEvent.Instance.AddProperty(serviceName, "httpUrl", www.url);
        FunplusRUMEvent.Instance.AddProperty(serviceName, "requestSize", 0);
        FunplusRUMEvent.Instance.AddProperty(serviceName, "requestTs", FunplusDataEvent.GetUnixTimestamp(System.DateTime.UtcNow));

        // The request timestamp is taken before this wait and the response timestamp after it, so
        // the pair spans the whole download.
        yield return www;

        JSONObject configJson = null;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Error downloading config json file: " + www.url + ": " + www.error);
            FunplusRUMEvent.Instance.AddProperty(serviceName, "httpStatus", www.error);
            FunplusRUMEvent.Instance.AddProperty(serviceName, "responseSize", 0);
            FunplusRUMEvent.Instance.AddProperty(serviceName, "responseTs", FunplusDataEvent.GetUnixTimestamp(System.DateTime.UtcNow));
            FunplusRUMEvent.Instance.Send(serviceName);
        }
        else
        {
            // On any non-error response the status is recorded as the literal "200", not the
            // actual code.
            FunplusRUMEvent.Instance.AddProperty(serviceName, "httpStatus", "200");
            FunplusRUMEvent.Instance.AddProperty(serviceName, "responseSize", www.bytes.Length);
            FunplusRUMEvent.Instance.AddProperty(serviceName, "responseTs", FunplusDataEvent.GetUnixTimestamp(System.DateTime.UtcNow));
            FunplusRUMEvent.Instance.Send(serviceName);
            configJson = new JSONObject(www.text);
        }

        if (onComplete != null)
        {
            onComplete(configJson);
        }
    }

    /// <summary>
    /// Runs the same timing bookkeeping as DownloadConfigJson but hands the raw request to
    /// OnComplete, which must not be null.
    /// </summary>
    public static IEnumerator DownloadFile(string fileName, Action<bool, WWW> OnComplete)
    {
        using WWW www = CreateWWW(fileName);
        var serviceName = fileName;
        FunplusRUMEvent.Instance.Clear(serviceName);
        FunplusRUMEvent.Instance.AddProperty(serviceName, "serviceName", serviceName);
        FunplusRUMEvent.Instance.AddProperty(serviceName, "httpUrl", www.url);
        FunplusRUMEvent.Instance.AddProperty(serviceName, "requestSize", 0);
        FunplusRUMEvent.Instance.AddProperty(serviceName, "requestTs", FunplusDataEvent.GetUnixTimestamp(System.DateTime.UtcNow));

        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Error downloading file: " + www.url + ": " + www.error);
            FunplusRUMEvent.Instance.AddProperty(serviceName, "httpStatus", www.error);
            FunplusRUMEvent.Instance.AddProperty(serviceName, "responseSize", 0);
            FunplusRUMEvent.Instance.AddProperty(serviceName, "responseTs", FunplusDataEvent.GetUnixTimestamp(System.DateTime.UtcNow));
            FunplusRUMEvent.Instance.Send(serviceName);
        }
        else
        {
            FunplusRUMEvent.Instance.AddProperty(serviceName, "httpStatus", "200");
            FunplusRUMEvent.Instance.AddProperty(serviceName, "responseSize", www.bytes.Length);
            FunplusRUMEvent.Instance.AddProperty(serviceName, "responseTs", FunplusDataEvent.GetUnixTimestamp(System.DateTime.UtcNow));
            FunplusRUMEvent.Instance.Send(serviceName);
        }

        // Success needs both no error and a finished request. The request is disposed when the
        // coroutine ends right after this call, so OnComplete must read text or bytes before it
        // returns.
        OnComplete(string.IsNullOrEmpty(www.error) && www.isDone, www);
    }


    /// <summary>
    /// Runs the download on GameGUI.instance, so that object must exist and stay active until the
    /// callback fires.
    /// </summary>
    public static Coroutine DownloadBulletinJson(Action<Dictionary<string, object>> onResult)
    {
        return GameGUI.instance.StartCoroutine(DownloadFile(BulletinJson, (bool success, WWW www) =>
        {
            OnBulletinJsonDownloaded(success, www, (result)=>{
				onResult(result);
            });
        }));
    }

    /// <summary>
    /// Gives null on failure or an empty body. The document's top level must be a JSON object, or
    /// the cast below fails.
    /// </summary>
    static void OnBulletinJsonDownloaded(bool success, WWW www,Action<Dictionary<string,object>> onResult)
    {
        Dictionary<string, object> ret = null;

        if (success && !string.IsNullOrEmpty(www.text))
        {
            ret = (Dictionary<string, object>)Json.Deserialize(www.text);
        }
		onResult(ret);
    }

    /// <summary>
    /// Takes a full URL rather than building one from ServerUrl, since the enter document is what
    /// decides ServerUrl.
    /// </summary>
    public static IEnumerator DownloadEnterJson(string url,Action<bool, JSONObject> onComplete)
    {
        bool success = false;
        using WWW www = new WWW(url);
		
		Debug.Log("DownloadEnterJson: " + url);
        yield return www;

        JSONObject configJson = null;
        if (!string.IsNullOrEmpty(www.error))
        {
            success = false;
            Debug.LogError("Error downloading enter json file: " + www.url + ": " + www.error);
        }
        else
        {
            configJson = new JSONObject(www.text);
            success = true;
        }

        if (onComplete != null)
        {
            onComplete(success, configJson);
        }
    }

    /// <summary>
    /// Applies the enter document: production defaults first, then overrides from the entry named
    /// by VersionKey or ForceConfig.
    /// </summary>
    public static void SetConfig(JSONObject enterJson)
    {
        if (Application.sandboxType == ApplicationSandboxType.NotSandboxed)
        {
            ServerUrl = DefaultProdServer;
            ConfPath = DefaultProdConf;
        }

        // Resets to production defaults on every call, so values from an earlier call never carry
        // over when the new entry lacks a key.
        ServerUrl = DefaultProdServer;
        ConfPath = DefaultProdConf;

        HostingServer.enterJson = enterJson;

        string versionKey = string.IsNullOrEmpty(ForceConfig) ? VersionKey : ForceConfig;
         Debug.Log("VersionKey: " + versionKey);
        
        JSONObject jsonObj = enterJson.GetField(versionKey);
        string url = null;

        // A missing or null entry keeps the defaults. An empty "server" or "conf" value also keeps
        // its default.
        if (jsonObj && !jsonObj.IsNull)
        {
            Dictionary<string, string> values = jsonObj.ToDictionary();
            if (values.ContainsKey("server"))
            {
                string serverUrl = values["server"];
                if (!string.IsNullOrEmpty(serverUrl))
                {
                    ServerUrl = serverUrl;
                }
            }
            if (values.ContainsKey("conf"))
            {
                string path = values["conf"];
                if (!string.IsNullOrEmpty(path))
                {
                    ConfPath = path;
                }
            }
            if (values.ContainsKey("photon"))
            {
                url = values["photon"];
            }

        }

        // Called on every path; url is null when there is no entry or no "photon" key.
        NetworkManager.Instance.SetConfig(url);
        Debug.Log("ServerUrl: " + ServerUrl + ", IsProduction: " + IsProduction + ", ConfPath:" + ConfPath);
    }

    /// <summary>
    /// Caches the built key for the rest of the session.
    /// </summary>
    private static string _VersionKey = null;
    public static string VersionKey
    {
        get
        {
            if (_VersionKey != null) return _VersionKey;
            string strPlatform, strVersion;
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    strPlatform = "ios";
                    strVersion = 46 .ToString();
                    break;
                case RuntimePlatform.Android:
                    strPlatform = "android"; 
                    strVersion = 17.ToString();
                    break;
                default:
                    strPlatform = Application.platform.ToString();
                    strVersion = 0.ToString();
                    break;
            }
            // The platform name from the switch is replaced here, so only the version part varies:
            // iOS gives "taptap_10_46", Android "taptap_10_17" and other platforms "taptap_10_0".
            strPlatform = "taptap";

            _VersionKey = strPlatform + "_" + 10 + "_" + strVersion;
            return _VersionKey;
        }
    }

    /// <summary>
    /// Cloud connections use the client's last region code; any other target gives "local".
    /// </summary>
    public static string GetRegion()
    {
        return SnakeClient.TargetServer == ServerLocation.Cloud ? NetworkManager.Client.GetLastServerRegionCode() : "local";
    }

    public static string GetLeaderboardConfig()
    {
        return IsProduction? ProductionUrl : DevelopmentUrl;
    }

    /// <summary>
    /// Reports an empty list when there is no region and null on failure, so callers can tell
    /// "nothing to show" from "download failed".
    /// </summary>
    public static IEnumerator DownloadLeaderboardWeekList(LeaderboardWeeksResult onResult)
    {
        string config = GetLeaderboardConfig();
        string region = GetRegion();
        if (string.IsNullOrEmpty(region))
        {
            onResult(new List<LeaderboardWeek>());
            yield break;
        }
        string url = AssetsUrl + LeaderboardHistoryUrl + config + "/" + region + "/" + LeaderboardHistoryJson;
        using WWW www = new WWW(url);
        yield return www;
        if (string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text))
        {
            Dictionary<string, object> resultJson = (Dictionary<string, object>)Json.Deserialize(www.text);
            if (resultJson != null && resultJson.ContainsKey("latest"))
            {
                // Convert.ToInt64 accepts the id whether the parser produced an integer or a
                // floating-point value.
                long latestId = Convert.ToInt64(resultJson["latest"]);
                // Waits for the nested download, which calls onResult itself; the yield break
                // keeps onResult(null) below from running a second time.
                yield return GetLeaderboardWeekList(latestId, config, region, onResult);
                yield break;
            }
        }
        else if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError(www.url + ": " + www.error);
        }
        // Reached on a network error, an empty body, or a reference file without "latest".
        onResult(null);
    }

    /// <summary>
    /// Fetches only the first page of a week's rankings. The region is given by the caller instead
    /// of coming from GetRegion, and the result is null on error or an empty body.
    /// </summary>
    public static IEnumerator DownloadPastLeaderboard(long weekId, string region, LeaderboardRankingsResult onResult)
    {
        string config = GetLeaderboardConfig();
        string url = AssetsUrl + LeaderboardHistoryUrl + config + "/" + region + "/" + weekId + "/page_1.json";
        using WWW www = new WWW(url);
        yield return www;
        List<LeaderboardRanking> rankingList = null;
        if (string.IsNullOrEmpty(www.error))
        {
            if (!string.IsNullOrEmpty(www.text))
            {
                List<object> resultJson = (List<object>)Json.Deserialize(www.text);
                if (resultJson != null)
                {
                    rankingList = ParseLeaderboardRankings(resultJson);
                }
            }
        }
        else
        {
            Debug.LogError(www.url + ": " + www.error);
        }
        onResult(rankingList);
    }

    /// <summary>
    /// Loads "list_" + id + ".json". For example, id 7 with production config and region R requests
    /// ".../weekly_history/global/R/list_7.json".
    /// </summary>
    private static IEnumerator GetLeaderboardWeekList(long weekListId, string config, string region, LeaderboardWeeksResult onResult)
    {
        string jsonName = "list_" + weekListId + ".json";
        string url = AssetsUrl + LeaderboardHistoryUrl + config + "/" + region + "/" + jsonName;
        using WWW www = new WWW(url);
        yield return www;
        List<LeaderboardWeek> weekList = null;
        if (string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text))
        {
            List<object> resultJson = (List<object>)Json.Deserialize(www.text);
            if (resultJson != null)
            {
                weekList = ParseLeaderboardWeekList(resultJson);
            }
        }
        else if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError(www.url + ": " + www.error);
        }

        onResult(weekList);
    }

    /// <summary>
    /// All or nothing: an entry missing any of the four keys makes the whole result null and throws
    /// away the entries already parsed.
    /// </summary>
    private static List<LeaderboardWeek> ParseLeaderboardWeekList(List<object> weekListJson)
    {
        List<LeaderboardWeek> weekLists = new List<LeaderboardWeek>();
        foreach (object json in weekListJson)
        {
            Dictionary<string, object> weekListMap = (Dictionary<string, object>)json;
            if (!weekListMap.ContainsKey("start") || !weekListMap.ContainsKey("end")
                || !weekListMap.ContainsKey("winner") || !weekListMap.ContainsKey("weekly_id"))
            {
                return null;
            }
            LeaderboardWeek item = new LeaderboardWeek();
            List<object> timeList = (List<object>)weekListMap["start"];
            item.Start = ListToDateTime(timeList);
            timeList = (List<object>)weekListMap["end"];
            item.End = ListToDateTime(timeList);
            item.Winner = (string)weekListMap["winner"];
            // The value must be boxed as a long; unboxing any other numeric type throws.
            item.WeeklyId = (long)weekListMap["weekly_id"];
            weekLists.Add(item);
        }
        return weekLists;
    }

    /// <summary>
    /// Expects year, month and day as strings. With fewer than three items it returns
    /// DateTime.MinValue, extra items are ignored, and non-string or out-of-range parts throw.
    /// </summary>
    private static DateTime ListToDateTime(List<object> dateList)
    {
        if (dateList.Count < 3)
        {
            return DateTime.MinValue;
        }
        string year = (string)dateList[0];
        string month = (string)dateList[1];
        string day = (string)dateList[2];
        return new DateTime(int.Parse(year), int.Parse(month), int.Parse(day));
    }

    /// <summary>
    /// A null entry makes the whole result null. Ranking and score are read as long and narrowed to
    /// int.
    /// </summary>
    private static List<LeaderboardRanking> ParseLeaderboardRankings(List<object> rankingsJson)
    {
        List<LeaderboardRanking> rankingList = new List<LeaderboardRanking>();
        foreach (object json in rankingsJson)
        {
            Dictionary<string, object> rankingMap = (Dictionary<string, object>)json;
            if (rankingMap == null)
            {
                return null;
            }
            LeaderboardRanking item = new LeaderboardRanking();
            item.Name = DictionaryUtil.TryGetValue<string>(rankingMap, "name");
            item.UserId = DictionaryUtil.TryGetValue<string>(rankingMap, "user_id");
            item.Ranking = (int)DictionaryUtil.TryGetValue<long>(rankingMap, "ranking");
            item.Score = (int)DictionaryUtil.TryGetValue<long>(rankingMap, "score");
            rankingList.Add(item);
        }
        return rankingList;
    }
}
