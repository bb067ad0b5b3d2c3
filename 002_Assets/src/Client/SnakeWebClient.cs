using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ralradex.Snake.WebClient
{
    public enum UserBindingStatus
    {
        Unbinded,
        BindedToCurrent,
        BindedToOther
    }

    public class FreeGift
    {
        public FreeGiftType Type;
        public int GoldAmount;
        public int SkinIndex;
    }

    public delegate void FreeGiftResult(bool success, FreeGift gift, DateTime lastGiftTime);
    public delegate void GatchaResult(int status, string skinId, int currentGold);
    public delegate void WeeklyLeaderboardResult(int status, int selfScore, int selfRanking, int startRank, List<object> rankings, string region, DateTime endTime);
    public delegate void UserBindingResult(int status, UserBindingStatus bindingStatus, string bindedUserId, string sid, int goldAmount, int numSkins);

    // The game's own calls to its web server. Status 1 = success, 0 = the server refused, -1 = no answer.
    public class SnakeWebClient : WebClient
    {
        public const int ErrorClientOutOfDate = 2;

        private static readonly DateTime January_1st_1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static new SnakeWebClient instance { get; private set; }

        public static event Action<Dictionary<string, object>> OnLoadUserInfoSuccess;
        public static event Action OnLoadUserInfoFail;
        public static event Action OnClientOutOfDate;
        public static event Action OnStartConnectToWebserver;

        // Reload the user info when the app comes back into focus
        public bool enableReconnect = true;

        private bool mUserInfoLoaded;
        private bool mLostFocus;
        private bool mWaitNextFocus;
        private DateTime mLastGiftTime = DateTime.MinValue;

        public string userId
        {
            get { return FunplusSDKManager.instance != null ? FunplusSDKManager.instance.funplusID : null; }
        }

        public string SessionID
        {
            get { return FunplusSDKManager.instance != null ? FunplusSDKManager.instance.sid : null; }
        }

        protected override void Awake()
        {
            base.Awake();
            if (instance == null)
            {
                instance = this;
            }
        }

        public void LoadUserInfo()
        {
            if (OnStartConnectToWebserver != null)
            {
                OnStartConnectToWebserver();
            }

            Post("/user/info", NewRequest(), (result) =>
            {
                if (!result.success)
                {
                    if (!CheckClientOutOfDate(result) && OnLoadUserInfoFail != null)
                    {
                        OnLoadUserInfoFail();
                    }
                    return;
                }

                mUserInfoLoaded = true;
                mLastGiftTime = FromUnixTime(result.resultJson, "freegift");
                if (OnLoadUserInfoSuccess != null)
                {
                    OnLoadUserInfoSuccess(result.resultJson);
                }
            });
        }

        public void SetUserInfo(string nickname, string headId, string bodyId, string tailId, int tutorial)
        {
            Dictionary<string, object> request = NewRequest();
            request["name"] = nickname;
            request["skin_head"] = headId;
            request["skin_body"] = bodyId;
            request["skin_tail"] = tailId;
            if (tutorial >= 0)
            {
                request["tutorial"] = tutorial;
            }
            Post("/user/set", request, (result) => CheckClientOutOfDate(result));
        }

        public void RequestFreeGift(FreeGiftResult onResult)
        {
            Post("/user/freegift", NewRequest(), (result) =>
            {
                CheckClientOutOfDate(result);
                if (result.resultJson != null && result.resultJson.ContainsKey("freegift"))
                {
                    mLastGiftTime = FromUnixTime(result.resultJson, "freegift");
                }

                FreeGift gift = null;
                Dictionary<string, object> giftJson = result.success ? DictionaryUtil.TryGetValue<Dictionary<string, object>>(result.resultJson, "gift") : null;
                if (giftJson != null)
                {
                    gift = new FreeGift();
                    gift.Type = DictionaryUtil.TryGetValue<string>(giftJson, "type") == "skin" ? FreeGiftType.Skin : FreeGiftType.Gold;
                    gift.GoldAmount = (int)DictionaryUtil.TryGetValue<long>(giftJson, "gold");
                    gift.SkinIndex = (int)DictionaryUtil.TryGetValue<long>(giftJson, "skin_index");
                }
                onResult(gift != null, gift, mLastGiftTime);
            });
        }

        public void RequestGatcha(GatchaResult onResult)
        {
            Post("/user/gatcha", NewRequest(), (result) =>
            {
                CheckClientOutOfDate(result);
                int status = result.success ? 1 : (result.errorCode > 0 ? 0 : -1);
                int currentGold = result.resultJson != null && result.resultJson.ContainsKey("gold") ? (int)DictionaryUtil.TryGetValue<long>(result.resultJson, "gold") : -1;
                onResult(status, DictionaryUtil.TryGetValue<string>(result.resultJson, "skin_id"), currentGold);
            });
        }

        public void GetWeeklyLeaderboard(int startRank, string region, WeeklyLeaderboardResult onResult)
        {
            Dictionary<string, object> request = NewRequest();
            request["start_rank"] = startRank;
            request["region"] = region;
            Post("/leaderboard/weekly", request, (result) =>
            {
                CheckClientOutOfDate(result);
                if (!result.success)
                {
                    onResult(result.errorCode > 0 ? 0 : -1, 0, -1, startRank, new List<object>(), region, DateTime.MinValue);
                    return;
                }
                Dictionary<string, object> json = result.resultJson;
                onResult(1,
                    (int)DictionaryUtil.TryGetValue<long>(json, "self_score"),
                    (int)DictionaryUtil.TryGetValue<long>(json, "self_ranking"),
                    (int)DictionaryUtil.TryGetValue<long>(json, "start_rank"),
                    DictionaryUtil.TryGetValue<List<object>>(json, "rankings") ?? new List<object>(),
                    DictionaryUtil.TryGetValue<string>(json, "region") ?? region,
                    FromUnixTime(json, "end_time"));
            });
        }

        public void CheckUserBinding(object bindId, UserBindingResult onResult)
        {
            Dictionary<string, object> request = NewRequest();
            request["bind_id"] = bindId;
            Post("/account/bind/check", request, (result) =>
            {
                CheckClientOutOfDate(result);
                if (!result.success)
                {
                    onResult(result.errorCode > 0 ? 0 : -1, UserBindingStatus.Unbinded, null, null, 0, 0);
                    return;
                }
                Dictionary<string, object> json = result.resultJson;
                string binding = DictionaryUtil.TryGetValue<string>(json, "binding");
                UserBindingStatus bindingStatus = binding == "current" ? UserBindingStatus.BindedToCurrent
                    : binding == "other" ? UserBindingStatus.BindedToOther : UserBindingStatus.Unbinded;
                onResult(1, bindingStatus,
                    DictionaryUtil.TryGetValue<string>(json, "user_id"),
                    DictionaryUtil.TryGetValue<string>(json, "sid"),
                    (int)DictionaryUtil.TryGetValue<long>(json, "gold"),
                    (int)DictionaryUtil.TryGetValue<long>(json, "num_skins"));
            });
        }

        public void BindUser(object bindId, Action<int> onResult)
        {
            Dictionary<string, object> request = NewRequest();
            request["bind_id"] = bindId;
            Post("/account/bind", request, (result) =>
            {
                CheckClientOutOfDate(result);
                onResult(result.success ? 1 : (result.errorCode > 0 ? 0 : -1));
            });
        }

        // Continue as the user bound to the platform account
        public void RestoreUser(string restoredUserId, string sid)
        {
            FunplusSDKManager.instance.SetFPID(restoredUserId, sid);
            LoadUserInfo();
        }

        // The next return to focus (e.g. from a share dialog) does not reload the user info
        public void WaitNextFocus()
        {
            mWaitNextFocus = true;
        }

        private void OnApplicationFocus(bool focus)
        {
            if (!focus)
            {
                mLostFocus = true;
                return;
            }
            if (!mLostFocus)
            {
                return;
            }
            mLostFocus = false;
            if (mWaitNextFocus)
            {
                mWaitNextFocus = false;
                return;
            }
            if (enableReconnect && mUserInfoLoaded)
            {
                LoadUserInfo();
            }
        }

        private Dictionary<string, object> NewRequest()
        {
            Dictionary<string, object> request = new Dictionary<string, object>();
            request["user_id"] = userId;
            request["sid"] = SessionID;
            request["version"] = HostingServer.VersionKey;
            return request;
        }

        private bool CheckClientOutOfDate(Result result)
        {
            if (result.success || result.errorCode != ErrorClientOutOfDate)
            {
                return false;
            }
            if (OnClientOutOfDate != null)
            {
                OnClientOutOfDate();
            }
            return true;
        }

        private static DateTime FromUnixTime(Dictionary<string, object> json, string key)
        {
            if (json == null || !json.ContainsKey(key))
            {
                return DateTime.MinValue;
            }
            return January_1st_1970.AddSeconds(DictionaryUtil.TryGetValue<long>(json, key));
        }
    }
}
