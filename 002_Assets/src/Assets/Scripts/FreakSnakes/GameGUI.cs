/*
 * Central singleton for the game's screen-space interface. It holds inspector references to the
 * start menu, HUD, game-over panel, sub-screens and popups, and exposes static methods that other
 * code calls to show, hide and animate them with DOTween and iTween. Every static member goes
 * through mInstance, so OnEnable must run before any of them is used, and Start must run before
 * hudScore is set. It also builds 3D GUI copies of snake skins: it instantiates the prefabs,
 * strips gameplay components from them recursively and swaps their materials. It follows gold and
 * language changes through events and removes those handlers in OnDestroy.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;

#pragma warning disable 618

public class GameGUI : MonoBehaviour
{
	[Header("Game Over Menu")]
	public GameOverUI GameOverPanel;
	public TextMeshProUGUI GameOverScore;
	public TextMeshProUGUI GameOverBestScore;
	public Button FreeGiftButton;
	public Button EarnGoldButton;
	public Button GatchaButton;
	public GameObject GoldAnimation;
	public GameStatsUI StatsPanel;

	[Header("HUD")]
	public GameObject HUDPanel;
	public TextMeshProUGUI Score;
	public Button HUDExitButton;
	public Button TurboButton;

	public GameObject ScoreMultiplierPanel;
	public TextMeshProUGUI ScoreMultiplierUpText;
	public TextMeshProUGUI ScoreMultiplier;
	public TextMeshProUGUI ScoreMultiplierIncrease;
	public RectTransform ScoreMultiplierPopup;

	public Image ScoreMultiplierDownIcon;
	public Image LagIcon;

	[Header("Start Menu")]
	public GameObject StartMenuPanel;
	public TMP_InputField NicknameInput;
	public GameObject StartButton;
	public Button CustomizeButton;
	public Button SettingsButton;
	public Button LikeButton;
	public Button TweetButton;
	public Button CancelConnectButton;
	public Button MainLeaderboardButton;

	[Header("GUIs")]
	public SnakeCustomization SnakeCustomization;
	public ConfirmDialog ConfirmDialog;
	public GatchaGUI GatchaGUI;
	public BuySnakeGUI BuySnakeGUI;
	public SettingsGUI SettingsGUI;
	public IapGUI IapGUI;
	public Button IapButton;
	public StartMenuScene StartMenuScene;
	public ShopGUI ShopGUI;
	public GameObject GlobalHUD;
	public TextMeshProUGUI HUDGold;
	public TrySnakeSkinGUI TrySnakeSkinGUI;
	public TextMeshProUGUI NewHighscoreText;
	public GameObject ConnectingAnimation;
	public TextMeshProUGUI ConnectingText;
	public TextMeshProUGUI FailedToConnectText;
	public RectTransform ScoreChangePopup;
	public TextMeshProUGUI ScoreChangeText;
	public RectTransform KillMessagePopup;
	public TextMeshProUGUI KillPopupText;
	public RectTransform KilledByPopup;
	public TextMeshProUGUI KilledByPopupText;
	public GoldRewardPopup GoldRewardPopup;
	public GoldChangeText GoldChangePopup;
	public Canvas OverlayCanvas;

	[Header("Material")]
	public Shader SnakeBaseShader;
	public Material SnakeNoDepthOffsetMaterial;

	[Header("Sounds")]
	public AudioClip NewHighscoreSound;
	public AudioClip MultiplierUpSound;
	public AudioClip MultiplierDownSound;

	/// <summary>
	/// Negative score changes in ShowScoreChangeText are tinted with DecrementValueColor instead of
	/// white.
	/// </summary>
	public static readonly Color DecrementValueColor = new Color32(255, 116, 116, 255);
	public static readonly Color GoldColor = new Color32(251, 255, 191, 255);

	/// <summary>
	/// Set only by the first OnEnable; every static method dereferences it without a null check.
	/// </summary>
	private static GameGUI mInstance;
	private int mScore;
	/// <summary>
	/// Zero means no shake coroutine is running; any other value is the Time.time at which the
	/// running shake stops, and ShakeHUDScore extends it.
	/// </summary>
	private float mShakeScoreEndTime;
	private RectTransform HUDScoreTransf;
	/// <summary>
	/// Resting Y of the multiplier popup, read in OnChangeLanguage; ShowScoreMultiplierPopup starts
	/// the popup 100 units below this value and moves it back up.
	/// </summary>
	private float ScoreMultiplierPopupY;

	/// <summary>
	/// Shared scratch vectors, set immediately before each use; Vector3 is a struct, so tweens that
	/// receive one keep their own copy and later reuse doesn't change them.
	/// </summary>
	private static Vector2 sHelperVec2_1;
	private static Vector3 sHelperVec1;
	/// <summary>
	/// Cached completion callbacks that read mInstance when they run, so every popup sequence can
	/// reuse the same delegate.
	/// </summary>
	private static TweenCallback CloseKillMessagePopup = () => mInstance.KillMessagePopup.gameObject.SetActive(false);
	private static TweenCallback CloseKillByPopup = () => mInstance.KilledByPopup.gameObject.SetActive(false);
	private static TweenCallback HideScoreChangePopup = () => mInstance.ScoreChangePopup.gameObject.SetActive(false);
	private static TweenCallback CloseScoreMultiplierPopup = () => mInstance.ScoreMultiplierPopup.gameObject.SetActive(false);

	public static GameGUI instance
	{
		get { return mInstance; }
	}

	public static int hudGold
	{
		// Only replaces the label text; unlike OnGoldChanged it plays no punch animation.
		set { mInstance.HUDGold.text = value.ToString(); }
	}

	/// <summary>
	/// Taken from a parent in OnEnable; canvas comes from this object and is reconfigured by
	/// SetGUIDistance.
	/// </summary>
	public CanvasGroup canvasGroup { get; private set; }
	public Canvas canvas { get; private set; }

	void OnEnable()
	{
		// This has been instantiated from prefab.
		if (mInstance != null)
		{
			// A second GUI object, or this object being re-enabled, stops here, so the gold
			// subscription below is added only once by the registered instance.
			return;
		}


		mInstance = this;
		canvasGroup = GetComponentInParent<CanvasGroup>();
		canvas = GetComponent<Canvas>();

		ConfirmDialog.gameObject.SetActive(false);

		// Hides the buy GUI at start, passing -1 and SnakeParts.Count, neither of which is an
		// index the skin loop below ever uses.
		ShowBuySnakeGUI(false, -1, SnakeParts.Count);

		// Subscribe onGoldChange
		GameManager.OnGoldChanged += OnGoldChanged;

		// Animator fix
		foreach (Transform child in transform)
		{
			// Each direct child is switched off, on and off again, so its components get an enable
			// pass once and every panel ends up hidden.
			child.gameObject.SetActive(false);
			child.gameObject.SetActive(true);
			child.gameObject.SetActive(false);
		}
	}

	public static void ShowStartMenu(bool show, bool withScene = true)
	{
		// ShowStartMenu(false) still shows the 3D start scene unless withScene is false; the
		// cancel button is hidden in both cases.
		mInstance.StartMenuPanel.SetActive(show);
		mInstance.CancelConnectButton.gameObject.SetActive(false);
		mInstance.StartButton.gameObject.SetActive(show);
		mInstance.LikeButton.gameObject.SetActive(show);
		mInstance.SettingsButton.gameObject.SetActive(show);
		mInstance.CustomizeButton.gameObject.SetActive(show);
		mInstance.MainLeaderboardButton.gameObject.SetActive(show);
		mInstance.NicknameInput.gameObject.SetActive(show);
		ShowStartMenuScene(withScene);
		if (show)
		{
			// Only when showing: enables the global HUD, unlocks the nickname field and puts the
			// canvas 2 units in front of the start-scene camera.
			ShowGlobalHUD(show, true);
			mInstance.NicknameInput.interactable = true;
			SetGUIDistance(mInstance.StartMenuScene.Camera, 2);
		}
	}

	public static void ShowStartMenuScene(bool show)
	{
		mInstance.StartMenuScene.gameObject.SetActive(show);
	}

	public static void ShowConnectingAnimation(bool show)
	{
		mInstance.ConnectingAnimation.SetActive(show);
	}

	public static void ShowCancelConnectionButton(bool show)
	{
		// If the panel is hidden, its children and the 3D scene are hidden first and only the bare
		// panel is turned on, so the cancel button below appears on its own.
		if (!mInstance.StartMenuPanel.activeSelf)
		{
			ShowStartMenu(false, false);
			mInstance.StartMenuPanel.SetActive(true);
		}
		mInstance.CancelConnectButton.gameObject.SetActive(show);
	}

	public static void SetGameOverScore(int score, int bestScore)
	{
		mInstance.GameOverScore.text = score.ToString();
		// The localized BEST string is a format string and receives the best score as its
		// argument.
		mInstance.GameOverBestScore.text = string.Format(LocaleManager.instance.GetString(StringKeys.BEST), bestScore.ToString());
	}

	public static void ShowGameOver()
	{
		GameOverUI.instance.Show(true);
	}

	public static void CloseGameOver()
	{
		// Closing while the earn-gold button is still showing raises OnIgnoreRewardedVideoAd
		// before the panel is hidden.
		if (mInstance.GameOverPanel.gameObject.activeInHierarchy && mInstance.EarnGoldButton.gameObject.activeInHierarchy)
		{
			SnakeEvent.OnIgnoreRewardedVideoAd.Invoke();
		}

		mInstance.GameOverPanel.Show(false);
		mInstance.StatsPanel.gameObject.SetActive(false);
		// Kills a delayed show that ShowGameStats may have queued under the StatsPanel id, so the
		// panel can't reappear after closing.
		DOTween.Kill(mInstance.StatsPanel);
	}

	public static void ShowGameStats(bool show, float delay = 0)
	{
		// Runs on every call, including the delayed re-entry. For example, ShowGameStats(true,
		// 1.5f) waits 1.5 s, calls itself again with delay 0 and then takes the else branch.
		mInstance.StatsPanel.Initialize();

		if (show)
		{
			if (delay > 0)
			{
				DOTween.Sequence().SetId(mInstance.StatsPanel)
					.AppendInterval(delay)
					.OnComplete(() => ShowGameStats(true));
			}
			else
			{
				mInstance.StatsPanel.gameObject.SetActive(true);
				mInstance.StatsPanel.ScrollIn();
				mInstance.StatsPanel.ScrollOut(2);
			}
		}
		else
		{
			mInstance.StatsPanel.ScrollOut(0);
		}
	}

	public static void ShowHUD(bool show)
	{
		mInstance.HUDPanel.SetActive(show);
		// The exit button is turned on even when hiding; Score is only switched on here, never
		// off.
		mInstance.HUDExitButton.gameObject.SetActive(true);

		if (show)
		{
			mInstance.Score.gameObject.SetActive(true);
		}
	}

	public static int hudScore
	{
		get { return mInstance.mScore; }
		set
		{
			// Setting the same value does nothing and plays no punch.
			if (mInstance.mScore == value)
			{
				return;
			}
			
			mInstance.Score.text = value.ToString();
			mInstance.mScore = value;

			sHelperVec1.Set(0.99f, 0.99f, 1);
			// Scale is reset and any running punch is completed before the new one starts, so
			// rapid score changes don't stack their scale offsets.
			mInstance.HUDScoreTransf.localScale = Vector3.one;
			mInstance.HUDScoreTransf.DOKill(true);
			mInstance.HUDScoreTransf.DOPunchScale(sHelperVec1, 0.3f, 2, 0f);
		}
	}

	public static string nickname
	{
		get { return mInstance.NicknameInput.text; }
	}

	public static void SetGUIDistance(Camera sceneCamera = null, float planeDistance = 2)
	{
		mInstance.canvas.renderMode = RenderMode.ScreenSpaceCamera;
		// A null camera falls back to the start-menu scene camera; the canvas always ends up in
		// ScreenSpaceCamera mode.
		mInstance.canvas.worldCamera = sceneCamera == null ? mInstance.StartMenuScene.Camera : sceneCamera;
		mInstance.canvas.planeDistance = planeDistance;
	}
	
	public static void ToggleCameraPosition(bool isMainMenu = true)
	{
		Camera mainCamera = mInstance.StartMenuScene.Camera;

		var targetPosition = new Vector3();
		if (isMainMenu)
		{
			targetPosition = new Vector3(9.5f, 7.2f, 5.3f);
		}
		else
		{
			// The offset is relative to where the camera is now, along its own right axis: at
			// aspect 16/9 it moves about 1.78 × 2.2 ≈ 3.9 units. Calling with false twice
			// therefore moves it twice.
			targetPosition = mainCamera.transform.position + mainCamera.transform.TransformDirection(Vector3.right * mainCamera.aspect * 2.2f);
		}

		iTween.MoveTo(mainCamera.gameObject, targetPosition, 0.5f);
	}

	public static void ShowFailedToConnectText(bool show, float hideDelay = 5)
	{
		mInstance.FailedToConnectText.gameObject.SetActive(show);
		if (show)
		{
			// Scale goes back to one first, because an earlier ScaleTo hide leaves the text at
			// zero scale.
			mInstance.FailedToConnectText.transform.localScale = Vector3.one;
			iTween.PunchScale(mInstance.FailedToConnectText.gameObject, new Vector3(0.2f, 0.2f, 0.2f), 1);

			if (hideDelay > 0)
			{
				// After hideDelay seconds the text shrinks to zero over 0.3 s, then iTween calls
				// OnHideFailToConnectText by name on this object, so renaming that method breaks
				// the hide. A hideDelay of 0 or less leaves the text showing.
				iTween.ScaleTo(mInstance.FailedToConnectText.gameObject, iTween.Hash(
					"scale", Vector3.zero,
					"time", 0.3f,
					"delay", hideDelay,
					"oncompletetarget", mInstance.gameObject,
					"oncomplete", "OnHideFailToConnectText"));
			}
		}
	}

	public static void PromptPurchaseUnavailable()
	{
		PopupMessage.Show(LocaleManager.instance.GetString(StringKeys.STORE_NO_CONNECTION));
	}

	public static void ShowCustomizationScreen(bool show, SnakeCustomization.Confirmed onConfirmed = null)
	{
		mInstance.SnakeCustomization.gameObject.SetActive(show);
		if (onConfirmed != null)
		{
			// Handlers are only added here and never removed, so each call with a handler adds one
			// more subscription.
			mInstance.SnakeCustomization.ConfirmedHandler += onConfirmed;
		}
	}

	public static void ShowShopScreen(bool show)
	{
		mInstance.ShopGUI.gameObject.SetActive(show);
		// The shop and the start menu are shown alternately: opening the shop hides the menu,
		// moves the camera aside and starts the preview snake rotating.
		ShowStartMenu(!show);
		ToggleCameraPosition(!show);
		mInstance.StartMenuScene.EnableSnakeRotation(show, 1f);
		if (show)
		{
			ShowGlobalHUD(true);
		}
	}

	public static void ShowGatchaScreen(bool show)
	{
		mInstance.GatchaGUI.Show(show);
	}

	public static void ShowGlobalHUD(bool show, bool interactable = true)
	{
		mInstance.GlobalHUD.SetActive(show);
		mInstance.IapButton.interactable = interactable;

		var dev = true;
		if (dev)
		{
			mInstance.IapButton.interactable = false;
		}
	}

	public static void ShowBuySnakeGUI(bool show, int snakeSkinIndex, SnakeParts part)
	{
		mInstance.BuySnakeGUI.Show(show, snakeSkinIndex, part);
	}

	public static void ShowSettingsGUI(bool show)
	{
		mInstance.SettingsGUI.gameObject.SetActive(show);
	}

	public static void ShowIapGUI(bool show)
	{
		mInstance.IapGUI.gameObject.SetActive(show);
		// The scroll position is reset to 0 on every call, whether opening or closing.
		mInstance.IapGUI.scrollbar.value = 0;
		mInstance.IapButton.interactable = !show; // iap is already showing.

		var dev = true;
		if (dev)
		{
			mInstance.IapButton.interactable = false;
		}
	}

	public static GameObject[] InstantiateSnakeSkin(GameObject[] skinPartPrefabs, Transform container, string[] placeholderNames, int layer = -1, bool destroyPlaceholder = true)
	{
		// Both input arrays are indexed by SnakeParts values and need at least SnakeParts.Count
		// entries. The head prefab must carry a SnakeHead, whose DefaultColorIndex picks the one
		// color material shared by every part.
		var instantiatedSkinParts = new GameObject[(int)SnakeParts.Count];

		// Get default color index from head prefab.
		var defaultColorIndex = skinPartPrefabs[(int)SnakeParts.Head].GetComponent<SnakeHead>().DefaultColorIndex;
		var playerColorMaterial = GameManager.GetPlayerColorMaterial(defaultColorIndex);

		for (var partIndex = 0; partIndex < (int)SnakeParts.Count; partIndex++)
		{
			// A name with no matching child returns null, and the localPosition read below then
			// throws.
			var placeholderTransf = container.FindChild(placeholderNames[partIndex]);

			// Instantiate skin part, assign player color material, change layer of all skin parts and remove placeholder.
			instantiatedSkinParts[partIndex] = InstantiateSnakePart(skinPartPrefabs[partIndex], layer, playerColorMaterial);

			// Parent instantiated part to skin preview and assign local position based on placeholder the destroy it.
			instantiatedSkinParts[partIndex].transform.parent = container;
			// Parenting this way keeps the world position, so localPosition is overwritten to
			// place the part exactly where its placeholder was.
			instantiatedSkinParts[partIndex].transform.localPosition = placeholderTransf.transform.localPosition;

			if (destroyPlaceholder)
			{
				Destroy(placeholderTransf.gameObject);
			}
			else
			{
				// When not destroyed, the placeholder is kept inactive under the container.
				placeholderTransf.gameObject.SetActive(false);
			}
		}

		return instantiatedSkinParts;
	}

	public static GameObject InstantiateSnakePart(GameObject prefab, int layer = -1, Material playerColorMaterial = null)
	{
		var instantiatedSnakePart = Instantiate(prefab);

		// Initialize level parts to be used in the GUI, change layer and remove nonrequired
		// components to avoid interations with the game.
		InitializePartsRecursivelyForGUI(instantiatedSnakePart, layer == -1 ? LayerMask.NameToLayer("3D GUI") : layer);

		// Assign player color material to all segments and head.
		if (playerColorMaterial != null)
		{
			SnakeUtil.AssignPlayerColor(instantiatedSnakePart, playerColorMaterial, false);
		}

		var rends = instantiatedSnakePart.GetComponentsInChildren<MeshRenderer>();
		foreach (var rend in rends)
		{
			// The array is a copy: every slot using SnakeBaseShader gets
			// SnakeNoDepthOffsetMaterial, and the copy is written back only when at least one slot
			// changed. Writing through materials gives this renderer its own material instances.
			var mats = rend.sharedMaterials;
			bool foundAny = false;
			for (int i = 0; i < mats.Length; i++)
			{
				if (mats[i].shader == instance.SnakeBaseShader)
				{

					mats[i] = instance.SnakeNoDepthOffsetMaterial;
					foundAny = true;
				}
			}

			if (foundAny)
			{
				rend.materials = mats;
			}
		}

		return instantiatedSnakePart;
	}

	public static void RotateSkinPreview(GameObject skinPreview)
	{
		// Adds a full turn every 20 s at constant speed and loops indefinitely; nothing here stops
		// it.
		iTween.RotateAdd(skinPreview, iTween.Hash(
			"y", 360,
			"time", 20,
			"looptype", iTween.LoopType.loop,
			"easetype", iTween.EaseType.linear));
	}

	public static void NewHighscoreCongratulations(int highscore)
	{
		mInstance.NewHighscoreText.text = string.Format(LocaleManager.instance.GetString(StringKeys.NEW_HIGHSCORE), highscore.ToString());
		mInstance.NewHighscoreText.gameObject.SetActive(true);
		var animator = mInstance.NewHighscoreText.GetComponent<Animator>();
		// The animator is rewound, and the close is scheduled after the length of the current
		// layer-0 clip. If no clip info is returned, nothing schedules the hide.
		animator.SetTime(0);
		var clipInfo = animator.GetCurrentAnimatorClipInfo(0);
		if (clipInfo.Length > 0)
		{
			// Invoked by name, so CloseNewHighscoreCongratulations must keep that name.
			mInstance.Invoke("CloseNewHighscoreCongratulations", clipInfo[0].clip.length);
		}

		mInstance.StartCoroutine(mInstance.ShakeHUDScore(3));
		GameManager.PlaySound(mInstance.NewHighscoreSound, 1f);
	}

	public IEnumerator ShakeHUDScore(float duration)
	{
		// A second call while a shake runs only pushes the end time out and exits. For example, a
		// shake ending at t=10 that gets ShakeHUDScore(3) at t=9 now ends at 12, and the loop
		// below keeps running until then.
		var isRunning = (mShakeScoreEndTime != 0f);
		mShakeScoreEndTime = Time.time + duration;
		if (isRunning)
		{
			yield break;
		}

		var rectTransf = Score.GetComponent<RectTransform>();
		var originalPosition = rectTransf.anchoredPosition;
		var magnitude = 3f;

		while (Time.time < mShakeScoreEndTime)
		{
			// Each frame the label is placed up to 3 units away on each axis from the position
			// captured at the start, so the offsets never accumulate.
			sHelperVec2_1.Set(Random.Range(-magnitude, magnitude), Random.Range(-magnitude, magnitude));
			rectTransf.anchoredPosition = originalPosition + sHelperVec2_1;
			yield return null;
		}

		// Clearing the end time marks the shake as finished, so the next call starts a new
		// coroutine instead of just extending this one.
		mShakeScoreEndTime = 0f;
		rectTransf.anchoredPosition = originalPosition;
	}

	public static void ShowTrySnakeSkinGUI(int skinIndex)
	{
		mInstance.TrySnakeSkinGUI.Show(skinIndex);
	}

	public static void ShowGoldRewardPopup(string text)
	{
		mInstance.GoldRewardPopup.Show(text);
	}

	public static void ShowGoldChangeText(int goldChange)
	{
		mInstance.GoldChangePopup.Show(goldChange);
	}

	public static void ShowKillText(string victimName, Color color)
	{
		// Completes any running tweens of the killed-by popup before showing this message.
		mInstance.KilledByPopup.DOKill(true);

		// The color is inserted as a six-digit hex RGB string (red gives "FF0000") as the first
		// argument, and an empty name is replaced by the localized NO_NAME.
		mInstance.KillPopupText.text = string.Format(LocaleManager.instance.GetString(StringKeys.YOU_KILLED), ColorUtility.ToHtmlStringRGB(color),
			(victimName.Length > 0 ? victimName : LocaleManager.instance.GetString(StringKeys.NO_NAME)));

		sHelperVec1.Set(1, 0, 1);
		mInstance.KillMessagePopup.DOKill(true);
		// Starts flattened, with Y scale 0.
		mInstance.KillMessagePopup.localScale = sHelperVec1;
		mInstance.KillMessagePopup.gameObject.SetActive(true);
		// Opens in 0.1 s, grows to 1.3 and settles back over 2 s, holds for 1 s, then flattens
		// again. The total is 3.7 s, after which the popup is deactivated.
		DOTween.Sequence().SetId(mInstance.KillMessagePopup)
			.Append(mInstance.KillMessagePopup.DOScale(1, 0.1f))
			.AppendInterval(0.1f)
			.Append(mInstance.KillMessagePopup.DOScale(1.3f, 0.2f))
			.AppendInterval(0.1f)
			.Append(mInstance.KillMessagePopup.DOScale(1f, 2f))
			.AppendInterval(1f)
			.Append(mInstance.KillMessagePopup.DOScale(sHelperVec1, 0.2f))
			.OnComplete(CloseKillMessagePopup);
	}

	public static void ShowKilledByText(string killerName, Color color)
	{
		// Completes any running tweens of the kill popup before showing this message.
		mInstance.KillMessagePopup.DOKill(true);

		mInstance.KilledByPopupText.text = string.Format(LocaleManager.instance.GetString(StringKeys.KILLED_BY), ColorUtility.ToHtmlStringRGB(color),
			(killerName.Length > 0 ? killerName : LocaleManager.instance.GetString(StringKeys.NO_NAME)));

		mInstance.KilledByPopup.DOKill(true);
		mInstance.KilledByPopup.localScale = Vector3.zero;
		mInstance.KilledByPopup.gameObject.SetActive(true);
		// Pops to 1.5, settles at 1, holds for 2 s and shrinks away, 2.8 s in total, before being
		// deactivated.
		DOTween.Sequence().SetId(mInstance.KilledByPopup)
			.Append(mInstance.KilledByPopup.DOScale(1.5f, 0.2f))
			.AppendInterval(0.1f)
			.Append(mInstance.KilledByPopup.DOScale(1f, 0.2f))
			.AppendInterval(2f)
			.Append(mInstance.KilledByPopup.DOScale(0f, 0.3f))
			.OnComplete(CloseKillByPopup);
	}

	public static void ShowScoreChangeText(int scoreChange)
	{
		// For example, -15 shows "- 15" in DecrementValueColor, and 0 shows "+ 0" in white.
		mInstance.ScoreChangeText.text = (scoreChange < 0 ? "- " : "+ ") + Mathf.Abs(scoreChange);
		mInstance.ScoreChangeText.color = scoreChange >= 0 ? Color.white : DecrementValueColor;

		// Killed without completing, so an interrupted popup restarts cleanly from zero scale.
		DOTween.Kill(mInstance.ScoreChangePopup);
		mInstance.ScoreChangePopup.gameObject.SetActive(true);
		mInstance.ScoreChangePopup.localScale = Vector3.zero;
		DOTween.Sequence().SetId(mInstance.ScoreChangePopup)
			.Append(mInstance.ScoreChangePopup.DOScale(1, 0.4f).SetEase(Ease.OutBounce))
			.AppendInterval(0.8f)
			.Append(mInstance.ScoreChangePopup.DOScale(0, 0.2f).SetEase(Ease.OutQuad))
			.OnComplete(HideScoreChangePopup);
	}

	public static void ShowScoreMultiplierPopup(int newMultiplier)
	{
		GameManager.PlaySound(mInstance.MultiplierUpSound, 1f);
		mInstance.ScoreMultiplierIncrease.text = "x" + newMultiplier.ToString();
		// Completing the previous sequence runs its callback, which deactivates the popup, before
		// it is set up and shown again below.
		DOTween.Kill(mInstance.ScoreMultiplierPopup, true);
		mInstance.ScoreMultiplierPopup.anchoredPosition = new Vector2(mInstance.ScoreMultiplierPopup.anchoredPosition.x, mInstance.ScoreMultiplierPopupY - 100);
		mInstance.ScoreMultiplierPopup.gameObject.SetActive(true);
		mInstance.ScoreMultiplierPopup.localScale = new Vector3(2, .3f, 1);
		var canvasGroup = mInstance.ScoreMultiplierPopup.GetComponent<CanvasGroup>();
		canvasGroup.alpha = 0;

		// Over 0.5 s the popup rises to its resting Y and fades in, reaching full scale in 0.3 s.
		// The punch is joined to the 1.5 s hold, so it starts as the hold begins. The popup then
		// grows to 1.5 while fading out, 2.3 s in total.
		DOTween.Sequence().SetId(mInstance.ScoreMultiplierPopup)
			.Append(mInstance.ScoreMultiplierPopup.DOAnchorPosY(mInstance.ScoreMultiplierPopupY, 0.5f).SetEase(Ease.OutQuad))
			.Join(mInstance.ScoreMultiplierPopup.DOScale(Vector3.one, 0.3f))
			.Join(canvasGroup.DOFade(1, 0.5f))
			.AppendInterval(1.5f)
			.Join(mInstance.ScoreMultiplierIncrease.rectTransform.DOPunchScale(new Vector3(1.5f, 1.5f, 1.5f), 0.5f, 3, 1f))
			.Append(mInstance.ScoreMultiplierPopup.DOScale(1.5f, 0.3f))
			.Join(canvasGroup.DOFade(0, 0.3f))
			.OnComplete(CloseScoreMultiplierPopup);
	}

	public static void ShowScoreMultiplierDownAnimation()
	{
		GameManager.PlaySound(mInstance.MultiplierDownSound, 1f);
		var rectTransf = mInstance.ScoreMultiplierDownIcon.rectTransform;
		// Completing the previous sequence runs its callback, which puts the icon back at its
		// original Y, so the originalY read next is the resting position and not a half-moved one.
		rectTransf.DOKill(true);
		var originalY = rectTransf.anchoredPosition.y;
		rectTransf.localScale = new Vector3(2, .3f, 1);
		// White restores the full alpha that the previous fade removed.
		mInstance.ScoreMultiplierDownIcon.color = Color.white;
		mInstance.ScoreMultiplierDownIcon.gameObject.SetActive(true);
		// The 0.3 s fade is joined to the 1.5 s hold, so it starts at 1.2 s, once the 30-unit drop
		// ends.
		DOTween.Sequence().SetId(rectTransf)
			.Append(rectTransf.DOAnchorPosY(originalY - 30, 1.2f))
			.Join(rectTransf.DOScale(Vector3.one, 0.5f))
			.AppendInterval(1.5f)
			.Join(mInstance.ScoreMultiplierDownIcon.DOFade(0, 0.3f))
			.OnComplete(() =>
			{
				rectTransf.anchoredPosition = new Vector2(rectTransf.anchoredPosition.x, originalY);
				mInstance.ScoreMultiplierDownIcon.gameObject.SetActive(false);
			});
	}

	public static void ShowLagIcon(bool show, Color color = default(Color))
	{
		mInstance.LagIcon.gameObject.SetActive(show);
		// If color is omitted, it is default(Color), with every channel including alpha at 0.
		mInstance.LagIcon.color = color;
	}

	private void Start()
	{
		// Cached here because hudScore's punch uses it; setting the score before Start throws.
		HUDScoreTransf = Score.GetComponent<RectTransform>();

		LocaleManager.OnChangeLanguage += OnChangeLanguage;
		// Called once immediately to set the initial texts and record the popup's resting Y.
		OnChangeLanguage(null);
	}

	private void OnDestroy()
	{
		LocaleManager.OnChangeLanguage -= OnChangeLanguage;
		GameManager.OnGoldChanged -= OnGoldChanged;
	}

	private void OnChangeLanguage(string language)
	{
		ConnectingText.text = LocaleManager.instance.GetString(StringKeys.CONNECTING);
		// Reads the popup's current Y each time the language changes, not only at start.
		ScoreMultiplierPopupY = ScoreMultiplierPopup.anchoredPosition.y;
		ScoreMultiplierUpText.text = LocaleManager.instance.GetString(StringKeys.MULTIPLIER_UP);
	}

	private void CloseNewHighscoreCongratulations()
	{
		mInstance.NewHighscoreText.gameObject.SetActive(false);
		mInstance.NewHighscoreText.GetComponent<Animator>().Stop();
	}


	/// <summary>
	/// Changes the snake skin layer and does custom initialization. This method does not destroy the gameObject.
	/// </summary>
	/// <param name="gameObject">The skin parent gameobject.</param>
	/// <param name="layer">The layer mask.</param>
	private static void InitializePartsRecursivelyForGUI(GameObject gameObject, int layer)
	{
		// Every node in the hierarchy gets the layer, and segment, head, collider and rigidbody
		// components are removed so the copy can't interact with the game. The GameObjects
		// themselves remain.
		gameObject.layer = layer;

		// Remove real snake segments.
		var segment = gameObject.GetComponent<ISnakeSegment>();
		if (segment != null)
		{
			Destroy(segment as MonoBehaviour);
		}

		// Remove head.
		var head = gameObject.GetComponent<SnakeHead>();
		if (head != null)
		{
			Destroy(head);
		}

		// Remove collider.
		var collider = gameObject.GetComponent<Collider>();
		if (collider != null)
		{
			Destroy(collider);
		}

		// Remove rigidbody.
		var rigidbody = gameObject.GetComponent<Rigidbody>();
		if (rigidbody != null)
		{
			Destroy(rigidbody);
		}

		// Repeat same process to all children.
		for (var i = gameObject.transform.childCount - 1; i >= 0; i--)
		{
			InitializePartsRecursivelyForGUI(gameObject.transform.GetChild(i).gameObject, layer);
		}
	}

	private void OnGoldChanged(int currentGold)
	{
		HUDGold.text = currentGold.ToString();

		// Punches the gold label to 1.1 over 1 s after each change reported by GameManager.
		sHelperVec1.Set(1.1f, 1.1f, 1);
		iTween.PunchScale(HUDGold.gameObject, sHelperVec1, 1);
	}


	private void OnHideFailToConnectText()
	{
		// Called by iTween through the oncomplete name in ShowFailedToConnectText.
		FailedToConnectText.gameObject.SetActive(false);
	}
}
