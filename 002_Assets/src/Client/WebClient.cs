using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using HSMiniJSON;
using UnityEngine;

namespace Ralradex.Snake.WebClient
{
    public class Result
    {
        public const int NetworkError = -1;
        public const int BadReply = -2;

        public bool success;
        public int errorCode;
        public string errorDescription;
        public Dictionary<string, object> resultJson;
    }

    // Posts JSON to the game's web server and hands the reply on as a Result.
    // Reply: {"success": bool, "result": {...}, "error_code": int, "error": string}
    public class WebClient : MonoBehaviour
    {
        public static WebClient instance { get; private set; }

        protected virtual void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
            else
            {
                Debug.LogWarning("Multiple instances of " + GetType());
            }
        }

        public void Post(string path, Dictionary<string, object> body, Action<Result> onResult)
        {
            StartCoroutine(PostRequest(path, body, onResult));
        }

        private IEnumerator PostRequest(string path, Dictionary<string, object> body, Action<Result> onResult)
        {
            string url = HostingServer.ServerUrl + path;
            byte[] postData = Encoding.UTF8.GetBytes(Json.Serialize(body));
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers["Content-Type"] = "application/json";

            using WWW www = new WWW(url, postData, headers);
            yield return www;

            Result result = new Result();
            if (!string.IsNullOrEmpty(www.error))
            {
                result.errorCode = Result.NetworkError;
                result.errorDescription = www.error;
            }
            else
            {
                Dictionary<string, object> reply = Json.Deserialize(www.text) as Dictionary<string, object>;
                if (reply == null)
                {
                    result.errorCode = Result.BadReply;
                    result.errorDescription = "Invalid reply: " + www.text;
                }
                else
                {
                    result.success = DictionaryUtil.TryGetValue<bool>(reply, "success");
                    result.errorCode = (int)DictionaryUtil.TryGetValue<long>(reply, "error_code");
                    result.errorDescription = DictionaryUtil.TryGetValue<string>(reply, "error");
                    result.resultJson = DictionaryUtil.TryGetValue<Dictionary<string, object>>(reply, "result") ?? new Dictionary<string, object>();
                }
            }

            if (!result.success)
            {
                Debug.LogWarning("WebClient: " + url + " failed: " + result.errorCode + " " + result.errorDescription);
            }

            if (onResult != null)
            {
                onResult(result);
            }
        }
    }
}
