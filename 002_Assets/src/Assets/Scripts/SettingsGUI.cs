/*
 * Drives the settings panel: it localizes its labels, moves the in-game turbo button between
 * screen corners and saves that choice, restores purchases, and links the player's platform
 * account to the game server. Linking is a chain of callbacks. OnPlatformLogin connects the
 * platform if needed, and GetPlatformBindId fetches a server auth token and caches it in bindId.
 * The server then reports whether the account is unbound, bound to this user or bound to another,
 * and each outcome finishes with OnBindingEnded, which undoes the locking done at the start. The
 * panel shows an account as linked when the platform user id matches the one saved under the
 * BindId preference.
 */
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using System.Collections.Generic;
using Ralradex.Snake.WebClient;
using SmartLocalization;
using TMPro;

public class SettingsGUI : MonoBehaviour
{
	public Sprite GameCenterIcon;
	public Sprite GooglePlayIcon;

    /// <summary>
    /// PlayerPrefs key holding the platform user id last linked to the server; UpdateLoginStatus
    /// compares it with the current user id.
    /// </summary>
    const string BindIdKey = "BindId";
	/// <summary>
	/// PlayerPrefs key for the last side passed to SetTurboButtonSide; 0, the default when unset,
	/// leaves the button where the scene placed it.
	/// </summary>
	const string TurboButtonSideKey = "TurboButtonSide";

    public Button SettingsButton;
    public Button OKButton;
    public Button RestorePurchaseButton;
    public Button ServerSettingsButton;
    public TextMeshProUGUI SettingsText;
    public TextMeshProUGUI SupportText;
    public TextMeshProUGUI CreditsText;
    public TextMeshProUGUI RestorePurchasesText;
    public TextMeshProUGUI PrivacyPolicyText;
    public TextMeshProUGUI TermsOfServiceText;
    public TextMeshProUGUI FAQText;
    public TextMeshProUGUI ContactText;
    public TextMeshProUGUI VersionText;
    public TextMeshProUGUI TurboButtonText;
    public TextMeshProUGUI SoundButtonText;
    public TextMeshProUGUI ClientInfoText;
    public TextMeshProUGUI LanguageButtonText;

	[Header("Login")]
    public TextMeshProUGUI LoginMessageText;
    public TextMeshProUGUI LoggedInText;
    public TextMeshProUGUI LinkButtonText;
    public Image LoginIcon;
    public Transform UserLinkedField;
    public Transform UserLoginField;
    public TextMeshProUGUI UserName;

    [Header("Misc")]
    public GameObject ServerSettings;
    public GameObject LanguageSelection;
    public Button VersionTextButton;

    private CanvasGroup canvasGroup;

    /// <summary>
    /// Cached platform proof sent to the server: a token string from the Google Play path or a
    /// parameter dictionary from the Game Center path, which is why it is typed as object. While it
    /// is non-null, GetPlatformBindId reuses it instead of requesting a new one, and failures reset
    /// it to null.
    /// </summary>
    private object bindId = null;

	/// <summary>
	/// Counts taps on the version text; OnClickVersionText uses it to pick which info line to show.
	/// </summary>
	private int versionTapCounter = 0;

	/// <summary>
	/// Slot 0 holds the version line set in Start, and slots 1 to 4 hold the diagnostic lines built
	/// in OnEnable.
	/// </summary>
	private string[] infoList = new string[5];


    /// <summary>
    /// Subscribes a one-shot result handler before starting the restore, then shows the connecting
    /// animation and disables the settings and OK buttons; OnRestorePurchaseResult reverses all of
    /// this when the store answers.
    /// </summary>
    public void OnRestorePurchases()
    {
        PurchaseManager.OnRestorePurchaseResult += OnRestorePurchaseResult;
        PurchaseManager.instance.RestorePurchases();
        GameGUI.instance.ConnectingAnimation.SetActive(true);
        EnableGUI(false);
    }

    public void OnClose()
    {
        gameObject.SetActive(false);
    }

    public void OpenServerSettings()
    {
        ServerSettings.SetActive(true);
    }

    public void OnLanguageSelection()
    {
        LanguageSelection.SetActive(true);
    }

    /// <summary>
    /// Locks the panel for the whole linking chain by making the canvas non-interactive and turning
    /// reconnect off; every exit of that chain calls OnBindingEnded to reverse it. A platform that
    /// is already connected goes straight to the result handler with true.
    /// </summary>
    public void OnPlatformLogin()
    {
        GameGUI.ShowConnectingAnimation(true);
        canvasGroup.interactable = false;
        SnakeWebClient.instance.enableReconnect = false;

        if (SocialGamingManager.instance.IsConnected)
        {
            OnPlatformLoginResult(true);
        }
        else
        {
            // OnPlatformLoginResult removes itself, so this subscription fires at most once per
            // login attempt.
            SocialGamingManager.OnConnectResult += OnPlatformLoginResult;
            SocialGamingManager.instance.Connect();
        }
    }

	/// <summary>
	/// Flips to the opposite of the side read from the button's current x position, then refreshes
	/// the label; a button at x 0 reads as -1 and so flips to 1.
	/// </summary>
	public void OnSwapTurboButton()
	{
		SetTurboButtonSide(GetTurboButtonSide() > 0 ? -1 : 1);
        UpdateTurboButtonText();
	}

    public void OpenContact()
    {
        HelpshiftManager.instance.ShowConversation();
    }

    public void OpenFAQ()
    {
        HelpshiftManager.instance.ShowFAQ();
    }

    /// <summary>
    /// Restores a saved turbo side as soon as the panel loads; a stored 0 means no choice was ever
    /// saved, so the scene's layout is kept. It also subscribes so the linked state refreshes when
    /// the platform first reports a connect result.
    /// </summary>
    void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();

		int side = PlayerPrefs.GetInt(TurboButtonSideKey, 0);

		if (side != 0)
		{
			SetTurboButtonSide(side);
		}

        SocialGamingManager.OnConnectResult += OnPlatformLoginChanged;
    }

	void Start ()
    {
        if (Application.sandboxType == ApplicationSandboxType.NotSandboxed)
        {
            ServerSettingsButton.gameObject.SetActive(false);
        }
        ServerSettingsButton.gameObject.SetActive(false);

        LocaleManager.OnChangeLanguage += OnChangeLanguage;

        // On the first activation Unity runs OnEnable before Start, so slot 0 is only filled here
        // and the version text is set again right after.
        infoList[0] = ("v " + AppVersionUtil.VersionComplete + " " + Application.sandboxType.ToString());
        VersionText.text = infoList[0];
        // Passes null because the handler ignores its argument and re-reads every label from the
        // current locale.
        OnChangeLanguage(null);

        LoginIcon.sprite = GooglePlayIcon;

        if (Application.platform == RuntimePlatform.Android)
        {
            RestorePurchaseButton.gameObject.SetActive(false);
        }

        UpdateLoginStatus();

        VersionTextButton.onClick.AddListener(() => OnClickVersionText());
    }

    /// <summary>
    /// Removing OnPlatformLoginChanged again after it has already removed itself does nothing,
    /// since removing a delegate that is not in the list leaves the list unchanged.
    /// </summary>
    void OnDestroy()
    {
        LocaleManager.OnChangeLanguage -= OnChangeLanguage;
        SocialGamingManager.OnConnectResult -= OnPlatformLoginChanged;
    }

    /// <summary>
    /// Ignores its argument and re-reads each label from LocaleManager. The language button is the
    /// exception: it shows the native name of the culture currently loaded by LanguageManager.
    /// </summary>
    void OnChangeLanguage(string language)
    {
        SettingsText.text = LocaleManager.instance.GetString(StringKeys.SETTINGS);
        SupportText.text = LocaleManager.instance.GetString(StringKeys.SUPPORT);
        CreditsText.text = LocaleManager.instance.GetString(StringKeys.CREDITS);
        RestorePurchasesText.text = LocaleManager.instance.GetString(StringKeys.RESTORE_PURCHASES);
        PrivacyPolicyText.text = LocaleManager.instance.GetString(StringKeys.PRIVACY_POLICY);
        TermsOfServiceText.text = LocaleManager.instance.GetString(StringKeys.TERMS_OF_SERVICE);
        FAQText.text = LocaleManager.instance.GetString(StringKeys.FAQ);
        ContactText.text = LocaleManager.instance.GetString(StringKeys.CONTACT);
        SoundButtonText.text = LocaleManager.instance.GetString(StringKeys.SOUND);
        LanguageButtonText.text = LanguageManager.Instance.CurrentlyLoadedCulture.nativeName;

        LoginMessageText.text = LocaleManager.instance.GetString(StringKeys.LINK_YOUR_ACCOUNT);
        LoggedInText.text = LocaleManager.instance.GetString(StringKeys.LOGGED_IN);
        LinkButtonText.text = LocaleManager.instance.GetString(StringKeys.LINK);

        UpdateTurboButtonText();
    }

    /// <summary>
    /// Runs each time the panel opens. It rebuilds the client info text and the four diagnostic
    /// lines, hides the info text and both sub-panels, and resets the tap cycle so the version line
    /// shows again.
    /// </summary>
    void OnEnable()
    {
        string clientInfo = "fpid: " + (FunplusSDKManager.instance != null ?  FunplusSDKManager.instance.funplusID : string.Empty) +
                                "\nregion: " + (NetworkManager.Instance != null ? NetworkManager.Client.GetLastServerRegionCode() : string.Empty) + "\n";

        // Server endpoints are added only in sandboxed builds or in the editor.
        if (Application.sandboxType == ApplicationSandboxType.Sandboxed || Application.isEditor)
        {
            clientInfo += "webserver: " + HostingServer.WebserverUrl + "\n" +
                          "photon: " + (Ralradex.Snake.Client.SnakeClient.TargetServer == Ralradex.Snake.Client.ServerLocation.LocalNetwork ? Ralradex.Snake.Client.SnakeClient.ServerAddress : "Cloud");
        }


        infoList[1] ="USER ID(FPID) : " + (FunplusSDKManager.instance != null ? FunplusSDKManager.instance.funplusID : string.Empty).ToUpper();
        infoList[2] ="LAST CONNECTED REGION : " + (NetworkManager.Instance != null ? NetworkManager.Client.GetLastServerRegionCode() : string.Empty).ToUpper();
        infoList[3] ="LOGIN SERVER : " + HostingServer.WebserverUrl.Substring(8).ToUpper();
        infoList[4] ="GAME SERVER : " + (Ralradex.Snake.Client.SnakeClient.TargetServer == Ralradex.Snake.Client.ServerLocation.LocalNetwork ? Ralradex.Snake.Client.SnakeClient.ServerAddress : "Cloud").ToUpper();
        ClientInfoText.text = clientInfo;
		ClientInfoText.gameObject.SetActive(false);
        ServerSettings.SetActive(false);
        LanguageSelection.SetActive(false);
		versionTapCounter = 0;
		VersionText.text = infoList[0];
		ClientInfoText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Toggles only the two Button components, not the canvas group, so the panel's other controls
    /// stay usable during a restore.
    /// </summary>
    void EnableGUI(bool enable)
    {
        SettingsButton.enabled = enable;
        OKButton.enabled = enable;
    }

    /// <summary>
    /// Unsubscribes first so that a later restore does not run this handler twice.
    /// </summary>
    void OnRestorePurchaseResult(bool success)
    {
        PurchaseManager.OnRestorePurchaseResult -= OnRestorePurchaseResult;
        PopupMessage.Show(LocaleManager.instance.GetString(success ? StringKeys.RESTORE_PURCHASE_SUCCESS : StringKeys.RESTORE_PURCHASE_FAIL));
        GameGUI.instance.ConnectingAnimation.SetActive(false);
        EnableGUI(true);
    }

    /// <summary>
    /// A failed login goes straight to OnBindingEnded with no message; a successful one moves on to
    /// the server binding check.
    /// </summary>
    void OnPlatformLoginResult(bool loggedIn)
    {
        SocialGamingManager.OnConnectResult -= OnPlatformLoginResult;

        if (loggedIn)
        {
            CheckUserBinding();
        }
        else
        {
            OnBindingEnded();
        }
    }

	/// <summary>
	/// A bindId that is still null after the fetch means the token request failed, so the user sees
	/// an authentication error naming Google Play and the panel is unlocked.
	/// </summary>
	void CheckUserBinding()
	{
        GetPlatformBindId(
            () => {

                if (bindId == null)
                {
                    PopupMessage.Show(string.Format(LocaleManager.instance.GetString(StringKeys.PROBLEM_AUTHENTICATING), LocaleManager.instance.GetString(StringKeys.GOOGLE_PLAY)));
                    OnBindingEnded();
                    return;
                }

                SnakeWebClient.instance.CheckUserBinding(bindId, OnCheckUserBindResult);
            });
	}

    /// <summary>
    /// Status 1 is success; any other value shows a generic error and unlocks the panel. An unbound
    /// account is bound with the cached bindId, and an account already bound to this user is only
    /// recorded locally. For an account bound to another user, the restore dialog shows that
    /// account's gold and skin counts.
    /// </summary>
    void OnCheckUserBindResult(int status, UserBindingStatus bindingStatus, string bindedUserId, string sid, int goldAmount, int numSkins)
    {
        if (status != 1)
        {
            PopupMessage.Show(LocaleManager.instance.GetString(StringKeys.GENERIC_ERROR_MESSAGE));
            OnBindingEnded();
            return;
        }

        if (bindingStatus == UserBindingStatus.Unbinded)
        {
            GetPlatformBindId(
                () => {

                    if (bindId == null)
                    {
                        OnBindingEnded();
                        return;
                    }

                    BindUser(bindId);
                });
        }
        else if (bindingStatus == UserBindingStatus.BindedToCurrent)
        {
            PopupMessage.Show(LocaleManager.instance.GetString(StringKeys.ALREADY_LINKED));
            OnUserBinded();
        }
        else if (bindingStatus == UserBindingStatus.BindedToOther)
        {
            // Confirming restores the server account and saves the platform user id under BindId,
            // so UpdateLoginStatus then shows the account as linked; declining only unlocks the
            // panel.
            RestoreUserDialog.Instance.Show(goldAmount, numSkins, (bool ok) =>
            {
                if (ok)
                {
                    SnakeWebClient.instance.RestoreUser(bindedUserId, sid);
                    PlayerPrefs.SetString(BindIdKey, SocialGamingManager.instance.UserId);
                }

                UpdateLoginStatus();
                OnBindingEnded();
            });
        }
    }

    /// <summary>
    /// Reconnect stays off while the auth code is requested and is switched back on only after the
    /// result has been handled.
    /// </summary>
    void GetPlatformServerAuthentication(System.Action<object> onResult)
    {
        SnakeWebClient.instance.enableReconnect = false;

        GooglePlayAPI.instance.GetServerAuthCode((string token) => {
            OnGooglePlayOAuthResult(token, onResult);
            SnakeWebClient.instance.enableReconnect = true;
        });
    }

    /// <summary>
    /// Packs the signature into a dictionary: the byte arrays are Base64-encoded, and the platform
    /// player id and bundle id are added. On success the dictionary becomes bindId. On failure
    /// bindId is cleared, an error naming Game Center is shown, and the callback receives null.
    /// </summary>
    void OnGameCenterSignatureResult(GK_PlayerSignatureResult result, System.Action<object> resultCallback)
    {
        if (result.IsSucceeded)
        {
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("publicKeyUrl", result.PublicKeyUrl);
            param.Add("timestamp", result.Timestamp);
            param.Add("signature", System.Convert.ToBase64String(result.Signature));
            param.Add("salt", System.Convert.ToBase64String(result.Salt));
            param.Add("playerId", SocialGamingManager.instance.UserId);
            param.Add("bundleId", Application.bundleIdentifier);
            bindId = param;
            resultCallback(bindId);
        }
        else
        {
            bindId = null;
            Debug.LogError ("Failed to retrieve Game Center signature");
            PopupMessage.Show(string.Format(LocaleManager.instance.GetString(StringKeys.PROBLEM_AUTHENTICATING), LocaleManager.instance.GetString(StringKeys.GAME_CENTER)));
            resultCallback(null);
        }
    }

    /// <summary>
    /// A null or empty token clears bindId and shows an authentication error. onResult is called
    /// with the token in both cases, so callers check bindId to tell success from failure.
    /// </summary>
    void OnGooglePlayOAuthResult(string token, System.Action<object> onResult)
    {
        bindId = string.IsNullOrEmpty(token) ? null : token;

        if (string.IsNullOrEmpty(token))
        {
            Debug.LogError("Failed to retrieve Google Play OAuth: " + token);
            PopupMessage.Show(string.Format(LocaleManager.instance.GetString(StringKeys.PROBLEM_AUTHENTICATING), LocaleManager.instance.GetString(StringKeys.GOOGLE_PLAY)));
        }

        onResult(token);
    }

    /// <summary>
    /// On status 1, OnUserBinded saves the link and unlocks the panel. The success or failure popup
    /// is shown either way, and the OnBindingEnded that follows only sets the same unlocked state
    /// again.
    /// </summary>
    void BindUser(object platformBindId)
    {
        SnakeWebClient.instance.BindUser(platformBindId, delegate(int status)
        {
            if (status == 1)
            {
                OnUserBinded();
            }
            PopupMessage.Show(status == 1 ? LocaleManager.instance.GetString(StringKeys.LINK_SUCCESS) : LocaleManager.instance.GetString(StringKeys.LINKING_FAILED));
            OnBindingEnded();
        });
    }
    /// <summary>
    /// Counts as linked only when the platform user id is non-empty and equals the id stored under
    /// BindId. The empty check stops a missing id from matching an unset preference, whose default
    /// is also empty.
    /// </summary>
    void UpdateLoginStatus()
    {
        Debug.Log("UpdateLoginStatus: logged in: " + SocialGamingManager.instance.IsConnected + ", user id: " + SocialGamingManager.instance.UserId);

        bool linked = !string.IsNullOrEmpty(SocialGamingManager.instance.UserId) && PlayerPrefs.GetString(BindIdKey, string.Empty) == SocialGamingManager.instance.UserId;

        UserLinkedField.gameObject.SetActive(linked);
        UserLoginField.gameObject.SetActive(!linked);

        if (linked)
        {
            UserName.text = SocialGamingManager.instance.UserName;
        }
        else
        {
            UserLoginField.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Saves the current platform user id before refreshing the view, so UpdateLoginStatus sees the
    /// match.
    /// </summary>
    void OnUserBinded()
    {
        PlayerPrefs.SetString(BindIdKey, SocialGamingManager.instance.UserId);
        UpdateLoginStatus();
        OnBindingEnded();
    }

    /// <summary>
    /// Reverses the locking done in OnPlatformLogin: hides the animation, makes the canvas
    /// interactive again and re-enables reconnect.
    /// </summary>
    void OnBindingEnded()
    {
        GameGUI.ShowConnectingAnimation(false);
        canvasGroup.interactable = true;
        SnakeWebClient.instance.enableReconnect = true;
    }

    void OnPlatformLoginChanged(bool loggedIn)
    {
        SocialGamingManager.OnConnectResult -= OnPlatformLoginChanged;
        UpdateLoginStatus();
    }

    /// <summary>
    /// Requests a token only when none is cached. The callback ignores the value passed back,
    /// because OnGooglePlayOAuthResult has already stored it in the bindId field, which the lambda
    /// parameter shadows.
    /// </summary>
    void GetPlatformBindId(System.Action onResult)
    {
        if (bindId == null)
        {
            GetPlatformServerAuthentication(
                (object bindId) => { onResult(); });
        }
        else
        {
            onResult();
        }
    }

	/// <summary>
	/// Derives the side from the anchored x: any x above 0 gives 1, and 0 or below gives -1.
	/// </summary>
	int GetTurboButtonSide()
	{
		RectTransform rect = GameGUI.instance.TurboButton.GetComponent<RectTransform>();
		return rect.anchoredPosition.x > 0f ? 1 : -1;
	}

    void UpdateTurboButtonText()
    {
        // A negative side selects the LEFT string and anything else selects RIGHT; the result is
        // inserted into the localized turbo-side format.
        string sideText = LocaleManager.instance.GetString(GetTurboButtonSide() < 0 ? StringKeys.LEFT : StringKeys.RIGHT);
		TurboButtonText.text = string.Format(LocaleManager.instance.GetString(StringKeys.TURBO_BUTTON_SIDE), sideText);
    }

	/// <summary>
	/// A negative side anchors the button to the bottom-right corner at x -60, and a positive side
	/// anchors it to the bottom-left at x 60, so GetTurboButtonSide reads them back as -1 and 1. A
	/// side of 0 moves nothing but is still saved.
	/// </summary>
	void SetTurboButtonSide(int side)
	{
		RectTransform rect = GameGUI.instance.TurboButton.GetComponent<RectTransform>();
		
		if (side < 0)
		{
			rect.anchorMin = Vector2.right;
			rect.anchorMax = Vector2.right;

			Vector2 pos = rect.anchoredPosition;
			pos.x = -60f;
			rect.anchoredPosition = pos;
		}
		else if (side > 0)
		{
			rect.anchorMin = Vector2.zero;
			rect.anchorMax = Vector2.zero;

			Vector2 pos = rect.anchoredPosition;
			pos.x = 60f;
			rect.anchoredPosition = pos;
		}

		PlayerPrefs.SetInt(TurboButtonSideKey, side);
	}

	/// <summary>
	/// Taps one to four change nothing. From the fifth tap, the counter modulo the five entries
	/// picks the line: tap 5 shows slot 0 and taps 6 to 9 show slots 1 to 4. Tap 10 shows slot 0
	/// again and resets the counter, so five more taps are needed to restart the cycle.
	/// </summary>
	public void OnClickVersionText()
	{
		versionTapCounter++;

		if (versionTapCounter >= 5)
		{
			int index = versionTapCounter % infoList.Length;

			VersionText.text = infoList[index];

			if (versionTapCounter >= 10)
			{
				versionTapCounter = 0;
			}
		}
	}
}
