/*
 * Offers a rate-the-game popup at most once per session. It stops for good once the player accepts
 * or has declined three times, both kept in PlayerPrefs. AskForRating checks ShouldAskForRating,
 * builds the popup from a Resources prefab, and the OK and No buttons record the choice and
 * destroy it.
 */
using System;
using UnityEngine;
using Ralradex;
using DG.Tweening;
using TMPro;

public class RateGamePopup : MonoBehaviour
{
    public const int SnakeLengthCondition = 15;
    private const string RejectCountKey = "RateApp.Rejections";
    private const string AcceptKey = "RateApp.Accept";

    private static bool mPopupShown = false;
    private static int mRejectCount = 0;

    public TextMeshProUGUI MessageText;
    public TextMeshProUGUI TitleText;

    public static event Action OnOpenStore;

    string mAppID;

    public static bool AskForRating(string appId, string title = null, string message = null)
    {
        // Returns false without creating anything when the popup was already shown, was accepted,
        // or has been declined too often.
        if (!ShouldAskForRating()) return false;

        GameObject prefab = Resources.Load<GameObject>("RateGamePopup");
        var gameObject = Instantiate(prefab);
        var ratePopup = gameObject.GetComponent<RateGamePopup>();
        ratePopup.mAppID = appId;
        if (message != null)
        {
            ratePopup.MessageText.text = message;
        }
        if (title != null)
        {
            ratePopup.TitleText.text = title;
        }

        // Attaches to the first Canvas found, and keeps the prefab's own layout because
        // worldPositionStays is false.
        Canvas canvas = FindObjectOfType<Canvas>();
        gameObject.transform.SetParent(canvas.transform, false);

        mPopupShown = true;
        return true;
    }

    public void OnClickOK()
    {
        AndroidNativeUtility.OpenAppRatingPage("https://play.google.com/store/apps/details?id=com.example.snaketest");
        PlayerPrefs.SetInt(AcceptKey, 1);
        Close();

        if (OnOpenStore != null) 
        {
            OnOpenStore();
        }
    }

    public void OnClickNo()
    {
        // The count was loaded from PlayerPrefs by ShouldAskForRating before the popup opened. For
        // example, a stored 2 becomes 3, and the popup is never offered again.
        mRejectCount++;
        PlayerPrefs.SetInt(RejectCountKey, mRejectCount);
        Close();
    }

    void Close()
    {
        Destroy(gameObject);
    }

    static bool ShouldAskForRating()
    {
        if (mPopupShown) return false;
        int hasAccepted = PlayerPrefs.GetInt(AcceptKey, 0);
        if (hasAccepted == 1) return false;
        mRejectCount = PlayerPrefs.GetInt(RejectCountKey, 0);
        if (mRejectCount >= 3) return false;
        return true;
    }
}
