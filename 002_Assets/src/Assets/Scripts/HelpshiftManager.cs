/*
 * Singleton that sets up the Helpshift SDK in Start and keeps it in step with the game. It logs
 * the user in with the Funplus ID, mirrors the current language, and sends metadata tags for
 * language and paying status. ShowFAQ and ShowConversation open the SDK screens and then raise
 * OnOpenHelpshift. Event subscriptions made in Start are undone in OnDestroy.
 */
using Helpshift;
using System;
using System.Collections.Generic;
using UnityEngine;

public class HelpshiftManager : MonoBehaviour
{
    public static event Action OnOpenHelpshift;

    /// <summary>
    /// Maps locale codes to Helpshift tag names. Any other code falls back to the English tag.
    /// </summary>
    private readonly Dictionary<string, string> LanguageTags = new Dictionary<string, string>
    {
        {"en-US", "English"},
        {"zh-CN", "Simplified Chinese"},
        {"th-TH", "Thai"},
        {"id-ID", "Indonesian"}
    };

    private HelpshiftSdk helpshift;

    private static HelpshiftManager _instance;
    public static HelpshiftManager instance { get { return _instance; } }

    /// <summary>
    /// Relies on Start having run, since helpshift is assigned there.
    /// </summary>
    public void ShowFAQ()
    {
        helpshift.showFAQs();
        NotifyHelpshiftOpened();
    }

    public void ShowConversation()
    {
        helpshift.showConversation();
        NotifyHelpshiftOpened();
    }

    #region MonoBehaviour

    void Start()
    {
        if (_instance == null)
        {
            _instance = this;

            LocaleManager.OnChangeLanguage += OnChangeLanguage;
            FunplusSDKManager.OnFunplusIDAvailable += OnFunplusIDAvailable;
            LoadingUI.OnCompleted += OnLoadingCompleted;

            helpshift = HelpshiftSdk.getInstance();
            helpshift.install();

            // Logs in now if the ID is already known. Otherwise OnFunplusIDAvailable does it once
            // the ID arrives.
            if (!string.IsNullOrEmpty(FunplusSDKManager.instance.funplusID))
            {
                helpshift.login(FunplusSDKManager.instance.funplusID, string.Empty, string.Empty);
            }

            OnChangeLanguage(LocaleManager.instance.currentLanguage);
        }
        else
        {
            Debug.LogError("Multiple instances of " + GetType());
        }
    }

    void OnDestroy()
    {
        LocaleManager.OnChangeLanguage -= OnChangeLanguage;
        FunplusSDKManager.OnFunplusIDAvailable -= OnFunplusIDAvailable;
        LoadingUI.OnCompleted -= OnLoadingCompleted;
    }

    void OnApplicationQuit()
    {
        helpshift.onApplicationQuit();
    }

    #endregion // MonoBehaviour

    #region private

    private void NotifyHelpshiftOpened()
    {
        if (OnOpenHelpshift != null)
        {
            OnOpenHelpshift();
        }
    }

    private void OnChangeLanguage(string languageCode)
    {
        // Reads the current language rather than the argument and swaps the dash for an
        // underscore, so zh-CN becomes zh_CN.
        helpshift.setSDKLanguage(LocaleManager.instance.currentLanguage.Replace('-', '_'));

        UpdateMetaData();
    }

    private void UpdateMetaData()
    {
        Dictionary<string, object> config = new Dictionary<string, object>();

        // For example, th-TH for a paying user gives the tags Thai and Paid User.
        List<string> tagList = new List<string>() { GetLanguageTag(LocaleManager.instance.currentLanguage) };
        if (GameManager.IsPayingUser)
        {
            tagList.Add("Paid User");
        }

        config.Add("hs-tags", tagList.ToArray());
        helpshift.updateMetaData(config);
    }

    private string GetLanguageTag(string languageCode)
    {
        string languageTag;
        if (!LanguageTags.TryGetValue(languageCode, out languageTag))
        {
            languageTag = LanguageTags["en-US"];
        }
        return languageTag;
    }

    private void OnFunplusIDAvailable(string fpid)
    {
        // Unsubscribes so that later ID events do not log in again.
        FunplusSDKManager.OnFunplusIDAvailable -= OnFunplusIDAvailable;
        helpshift.login(FunplusSDKManager.instance.funplusID, string.Empty, string.Empty);
    }

    private void OnLoadingCompleted()
    {
        // Rebuilds and re-sends the tags so they reflect IsPayingUser as it stands after loading.
        UpdateMetaData();
    }

    #endregion // private
}
