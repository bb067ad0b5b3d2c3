/*
 * Runs the slot-machine skin draw: the player spins, the server picks a skin part, and the result
 * is shown in a 3D preview that can be equipped or shared. Show and OnEnable reset the scene,
 * OnStartGatcha starts the spin and asks the server, and OnGatchaResult either resets or starts
 * StopSpinning. StopSpinning charges the cost and builds the prize, then waits for the EndSpin
 * animator state before OnSlotRollFinished and OnPrizeAnimationFinished reveal it. The prize's
 * details and new-skin flag are kept in fields so that OK, play-again and sharing can use them
 * later.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using Ralradex.Snake.WebClient;

public class GatchaGUI : MonoBehaviour {

	/// <summary>
	/// Cost is static and is set by SetConfig, so every instance shows and charges the same value.
	/// </summary>
	public static int GatchaCost { get { return _GatchaCost; } }

	private static int _GatchaCost = 100;
	private static float _NewSkinChance = 0.6f;

	public delegate void Closed();
	public event Closed OnClosed;

	public GameObject GatchaScene;

	public UnityEngine.UI.Button GoButton;
	public UnityEngine.UI.Button PlayAgainButton;
	public TMPro.TextMeshProUGUI GachaPrice;
	public UnityEngine.UI.Button OkButton;
	public UnityEngine.UI.Button ExitButton;
	public UnityEngine.UI.Toggle EquipToggle;
	public TMPro.TextMeshProUGUI EquipText;
	public GameObject ResultButtons;
	public TMPro.TextMeshProUGUI RollAgainPrice;

	public GameObject NewSign;
	public TMPro.TextMeshProUGUI SnakeName;

	public Animator SlotMachineAnimator;
	public Camera ResultSlotCamera;

	public AudioClip GetSnakeJingleOutro;
	public AudioClip GetSnakeJingle;

	public GameObject ScreenshotScene;
	public Camera ShareScreenshotCamera;
	public Canvas ScreenshotCanvas;
	public RectTransform ScreenRect;
	public RectTransform LeftFrame;
	public RectTransform RightFrame;

	public TMPro.TextMeshProUGUI GoldText;
	public GoldChangeText GoldChangePopup;
	
	public TMPro.TextMeshProUGUI GoButtonText;
	public TMPro.TextMeshProUGUI NewSkinText;

	private Camera mSceneCamera;
	private Transform mSkinFocusTransform;
	private Transform[] mSnakePartTransforms;

	private Transform mPreviewSnakeTransform;
	private Vector3 mPreviewDefaultPosition;

	private bool mNewSkin;
	private SkinPartDetails mSkinDetails;
	private Vector3 mDefaultCameraPosition;
	private Quaternion mDefaultCameraRotation;

	private RenderTexture sharingRenderTexture;
	public Texture2D sharingTexture;

	const string IntroClipName = "SlotMachine_Intro";
	const string EndSpinState = "EndSpin";
	const string IdleState = "Idle";
	const string EndSpinParameter = "end_spin";

	/// <summary>
	/// Reconnecting is turned off while the scene is visible and turned back on when it is hidden.
	/// </summary>
	public void Show(bool show) {
		SnakeWebClient.instance.enableReconnect = !show;

		GatchaScene.SetActive(show);

		GoldText.text = GameManager.currentGold.ToString();
	}

	/// <summary>
	/// Reads the "gatcha" section of the config; each field keeps its current value as the default
	/// when the key is absent.
	/// </summary>
	public static void SetConfig(JSONObject configJson) {

		JSONObject gatchaSettings = configJson["gatcha"];
		gatchaSettings.GetField(out _GatchaCost, "cost", _GatchaCost);
		gatchaSettings.GetField(out _NewSkinChance, "new_skin_chance", _NewSkinChance);
	}

	/// <summary>
	/// The rotation tween from the last prize is stopped and reset so the next prize starts facing
	/// forward.
	/// </summary>
	public void OnStartGatcha() {

		iTween.Stop(mPreviewSnakeTransform.gameObject);
		mPreviewSnakeTransform.localRotation = Quaternion.identity;

		//Start SlotMachine Animation
		GoButton.gameObject.SetActive(false);
		SlotMachineAnimator.Play("StartSpin", 0, 0);

		// The result arrives later through OnGatchaResult; gold is not charged here.
		SnakeWebClient.instance.RequestGatcha(OnGatchaResult);
	}

	/// <summary>
	/// Equips only when the toggle is on, and sends the user info after the change. OnClosed is
	/// invoked once and then cleared, so handlers added for one visit do not run on the next.
	/// </summary>
	public void OnClickedOK() {

		if(EquipToggle.isOn) {

			GameManager.EquipSnakePart(mSkinDetails.skinPart, mSkinDetails.prefab.name);
			GameManager.instance.SendUserInfo();
		}

		if(OnClosed != null) {

			OnClosed();
		}
		OnClosed = null;

		Show(false);
	}

	/// <summary>
	/// Called when the EndSpin state completes. It moves the camera to the focus point and switches
	/// the preview to the 3D GUI layer.
	/// </summary>
	public void OnSlotRollFinished() {

		GameManager.PlaySound(GetSnakeJingle, 1.0f);

		MoveCamera(true);

		SnakeUtil.SetLayerRecursive(mPreviewSnakeTransform, LayerMask.NameToLayer(Layers.GUI_3D));

		Vector3 particlesPos = mPreviewSnakeTransform.position;
		// Particles are placed half a unit from the snake toward the camera so they are drawn in
		// front of it.
		particlesPos += (mSceneCamera.transform.position - particlesPos).normalized * 0.5f;

		VisualEffects.ShowSkinPurchaseParticles(particlesPos);

		// The preview pops from zero to 1.5 scale, turns a full -360 degrees over 3 seconds, and
		// moves to the local origin after a 0.2 second delay.
		mPreviewSnakeTransform.localScale = Vector3.zero;
		iTween.ScaleTo(mPreviewSnakeTransform.gameObject, iTween.Hash("x", 1.5f, "y", 1.5f, "z", 1.5f, "easetype", iTween.EaseType.easeOutBack, "time", 0.5f));
		iTween.RotateAdd(mPreviewSnakeTransform.gameObject, new Vector3(0, -360, 0), 3);
		iTween.MoveTo(mPreviewSnakeTransform.gameObject, iTween.Hash("position", Vector3.zero, "time", 1, "delay", 0.2f));

		SlotMachineAnimator.Play("Shrink", 0, 0);
		// The result UI appears two seconds later, in OnPrizeAnimationFinished.
		Invoke("OnPrizeAnimationFinished", 2);
	}

	public void OnPrizeAnimationFinished() {

		ShowResultState(mNewSkin, true);

		GameManager.PlaySound(GetSnakeJingleOutro, 1.0f);
		GameGUI.RotateSkinPreview(mPreviewSnakeTransform.gameObject);
	}

	/// <summary>
	/// Hides the result, returns the camera, shrinks the preview parts and replays the intro, then
	/// starts a new spin when the intro has finished.
	/// </summary>
	public void OnPlayAgain() {
		ShowResultState(false, false);
		MoveCamera(false);
		
		Hashtable tweenArgs = iTween.Hash("scale", Vector3.zero, "time", 0.2f);
		for(int i = mPreviewSnakeTransform.childCount - 1; i >= 0; --i) {

			// The loop runs from the highest index down, so the callback keys go into the shared
			// table on the first pass only; Hashtable.Add rejects a key that is already present.
			if(i == mPreviewSnakeTransform.childCount - 1) {

				tweenArgs.Add("oncompletetarget", this.gameObject);
				tweenArgs.Add("oncomplete", "OnHideSkinFinished");
			}

			iTween.ScaleTo(mPreviewSnakeTransform.GetChild(i).gameObject, tweenArgs);
		}

		SlotMachineAnimator.Play("Intro", 0, 0);
		// The new spin is scheduled for the length of the clip named by IntroClipName. If no clip
		// has that name, no spin is started.
		foreach(AnimationClip clip in SlotMachineAnimator.runtimeAnimatorController.animationClips) {
			if(clip.name == IntroClipName) {
				
				Invoke("OnStartGatcha", clip.length);
				break;
			}
		}
	}

	//Share portrait screenshot
	public void OnShareSkinPortrait() {

		// The share camera copies the scene camera's pose so the image matches the on-screen view.
		ShareScreenshotCamera.transform.localPosition = mSceneCamera.transform.localPosition;
		ShareScreenshotCamera.transform.localRotation = mSceneCamera.transform.localRotation;

		// The 512x512 render texture (16-bit depth) and the readback texture are created on first
		// use and released in OnDisable.
		if(sharingRenderTexture == null) {
			sharingRenderTexture = new RenderTexture(512, 512, 16);
			sharingTexture = new Texture2D(sharingRenderTexture.width, sharingRenderTexture.height);
		}

		int previousLayer = mPreviewSnakeTransform.gameObject.layer;
		Quaternion previousSkinRotation = mPreviewSnakeTransform.localRotation;

		ScreenshotScene.SetActive(true);

		// Each frame is placed half the screen height to the left and right of centre. The layout
		// is rebuilt at once so the positions take effect before the capture.
		float sizexy = ScreenRect.rect.height * 0.5f;
		LeftFrame.anchoredPosition = new Vector2(-sizexy, 0);
		RightFrame.anchoredPosition = new Vector2(sizexy, 0);
		UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(ScreenshotCanvas.GetComponent<RectTransform>());

		// For the capture only, the preview gets the slot-machine layer and a 20 degree turn. Both
		// are put back right after the Capture call.
		SnakeUtil.SetLayerRecursive(mPreviewSnakeTransform, LayerMask.NameToLayer(Layers.SLOT_MACHINE_SNAKE));
		mPreviewSnakeTransform.localRotation = Quaternion.Euler(0, 20.0f, 0);

		Screenshot.Capture(ShareScreenshotCamera, OnScreenshotResult, sharingTexture, sharingRenderTexture, 0, 0);
		mPreviewSnakeTransform.localRotation = previousSkinRotation;

		SnakeUtil.SetLayerRecursive(mPreviewSnakeTransform, previousLayer);
	}

	/// <summary>
	/// Caches the scene camera, its default pose, the focus point and the preview root. It also
	/// collects one hidden "&lt;part&gt;Placeholder" transform for each SnakeParts value, to serve
	/// as pose templates for CreateSnakeParts.
	/// </summary>
	private void Awake() {

		Transform sceneTransform = GatchaScene.transform;
		mSceneCamera = sceneTransform.Find("Camera").GetComponent<Camera>();
		mDefaultCameraPosition = mSceneCamera.transform.localPosition;
		mDefaultCameraRotation = mSceneCamera.transform.localRotation;

		mSkinFocusTransform = sceneTransform.Find("SkinFocusPosition");

		mPreviewSnakeTransform = sceneTransform.Find("PreviewSnake");
		mPreviewDefaultPosition = mPreviewSnakeTransform.localPosition;

		ScreenshotScene.SetActive(false);

		mSnakePartTransforms = new Transform[(int)SnakeParts.Count];

		for(int i = 0; i < (int)SnakeParts.Count; ++i) {

			Transform transf = sceneTransform.Find(((SnakeParts)i).ToString() + "Placeholder");
			mSnakePartTransforms[i] = transf;
			transf.gameObject.SetActive(false);
		}
	}

	private void Start() {

		LocaleManager.OnChangeLanguage += OnChangeLanguage;
		OnChangeLanguage(null);

		//Enable Equip at start
		EquipToggle.isOn = true;
	}

	private void OnDestroy() {

		LocaleManager.OnChangeLanguage -= OnChangeLanguage;
	}

	private void OnChangeLanguage(string language) {

		GoButtonText.text = LocaleManager.instance.GetString(StringKeys.SPIN);
		NewSkinText.text = LocaleManager.instance.GetString(StringKeys.NEW_SKIN);
		EquipText.text = LocaleManager.instance.GetString(StringKeys.EQUIP);
	}

	/// <summary>
	/// This also serves as the full reset after a failed request. It returns early while the scene
	/// camera is not cached.
	/// </summary>
	private void OnEnable() {

		if(mSceneCamera == null) {

			return;
		}

		DestroyPreviewSkin();

		GachaPrice.text = GatchaCost.ToString();

		mSceneCamera.transform.localPosition = mDefaultCameraPosition;
		mSceneCamera.transform.localRotation = mDefaultCameraRotation;

		SnakeUtil.SetLayerRecursive(mPreviewSnakeTransform, LayerMask.NameToLayer(Layers.SLOT_MACHINE_SNAKE));

		GatchaScene.SetActive(true);
		GoButton.gameObject.SetActive(true);
		ExitButton.gameObject.SetActive(false);

		ShowResultState(false, false);

		mNewSkin = false;

		SlotMachineAnimator.Play("Intro", 0, 0);
	}

	private void OnDisable() {
	
		if(sharingRenderTexture != null) {

			sharingRenderTexture.DiscardContents();
			sharingRenderTexture.Release();
			Destroy(sharingRenderTexture);
			sharingRenderTexture = null;
		}

		if(sharingTexture != null) {

			Destroy(sharingTexture);
			sharingTexture = null;
		}
	}

	/// <summary>
	/// The new sign shows only when both flags are true. Play-again is enabled only when gold
	/// covers the cost: with a cost of 100, 100 gold enables it and 99 does not.
	/// </summary>
	private void ShowResultState(bool isNewSkin, bool show) {

		NewSign.SetActive(isNewSkin && show);
		SnakeName.transform.gameObject.SetActive(show);

		ResultButtons.SetActive(show);
		ExitButton.gameObject.SetActive(show);

		RollAgainPrice.text = GatchaCost.ToString();
		PlayAgainButton.interactable = GameManager.currentGold >= GatchaCost;
	}

	private void MoveCamera(bool resultState) {

		// Tweens the camera over 0.5 seconds to the focus point or back to the stored default
		// position.
		iTween.MoveTo(mSceneCamera.gameObject, resultState ? mSkinFocusTransform.localPosition : mDefaultCameraPosition, 0.5f);
	}

	private void DestroyPreviewSkin() {

		if(mPreviewSnakeTransform == null) {

			return;
		}

		// Runs from the last child to the first so that indices stay valid while children are
		// removed. Tweens are stopped first so none act on a destroyed object.
		for(int i = mPreviewSnakeTransform.childCount - 1; i >= 0; --i) {

			Transform child = mPreviewSnakeTransform.GetChild(i);
			iTween.Stop(child.gameObject);
			Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// The skin counts as new only if it was not unlocked yet, and it is unlocked at once. The
	/// label fills the part-name template with the skin's localized display name.
	/// </summary>
	private void GiveGatchaPrize(string skinId) {

		SnakeAssets.GetSkinPartDetails(skinId, out mSkinDetails);

		mNewSkin = !GameManager.IsSnakePartUnlocked(skinId);

		if(mNewSkin) {
			GameManager.AddUnlockedSnakePart(mSkinDetails.prefab.GetComponent<StoreItemInfo>());
		}

		StringKeys partNameStringKey = SnakeUtil.GetPartNameStringKey(mSkinDetails.skinPart);
		string stringLitKeySkin = mSkinDetails.prefab.GetComponent<StoreItemInfo>().DisplayName;
		SnakeName.text = string.Format(LocaleManager.instance.GetString(partNameStringKey), LocaleManager.instance.GetStringLiteralKey(stringLitKeySkin));

		// The colour comes from the default colour of the head at the skin's index.
		int skinColor = SnakeAssets.heads[mSkinDetails.skinIndex].GetComponent<SnakeHead>().DefaultColorIndex;
		
		CreateSnakeParts(mSkinDetails.skinPart, mSkinDetails.prefab, skinColor);
		// Renders the result camera once so its view shows the new prize.
		ResultSlotCamera.Render();
	}

	private void CreateSnakeParts(SnakeParts skinPart, GameObject prefab, int skinColor) {

		// Resets the position and scale that the reveal tweens changed, then places the part using
		// its placeholder's local pose.
		mPreviewSnakeTransform.localPosition = mPreviewDefaultPosition;
		mPreviewSnakeTransform.localScale = Vector3.one;

		Material mat = GameManager.GetPlayerColorMaterial(skinColor);

		int index = (int)skinPart;

		GameObject skin = GameGUI.InstantiateSnakePart(prefab, LayerMask.NameToLayer(Layers.SLOT_MACHINE_SNAKE), mat);
		Transform skinTransform = skin.transform;

		skinTransform.parent = mPreviewSnakeTransform;

		skinTransform.localPosition = mSnakePartTransforms[index].localPosition;
		skinTransform.localRotation = mSnakePartTransforms[index].localRotation;
		skinTransform.localScale = mSnakePartTransforms[index].localScale;
	}

	private void OnHideSkinFinished() {
		
		DestroyPreviewSkin();
	}

	private void OnScreenshotResult(Texture2D texture) {

		ScreenshotScene.SetActive(false);

		string snakePartName = string.Format(LocaleManager.instance.GetString(SnakeUtil.GetPartNameStringKey(mSkinDetails.skinPart)), LocaleManager.instance.GetStringLiteralKey(mSkinDetails.prefab.GetComponent<StoreItemInfo>().DisplayName));
		string messageText = string.Format(LocaleManager.instance.GetString(StringKeys.SHARE_NEW_SKIN), snakePartName);

		GameManager.ShareImageOnSocialNetwork(messageText, texture);
	}

	/// <summary>
	/// Status 1 means success. Otherwise, when status is 0 and a gold value is given, local gold is
	/// synced by the difference: a server value of 250 against a local 300 gives AlterGold(-50). An
	/// error popup is then shown and the scene is reset.
	/// </summary>
	private void OnGatchaResult(int status, string skinId, int currentGold) {
		
		if(status == 1) {
			
			StartCoroutine(StopSpinning(skinId));
		} else {

			if(status == 0 && currentGold != -1) {

				GameManager.AlterGold(currentGold - GameManager.currentGold, false);
			}

			if(status != 1) {

				PopupMessage.Show(LocaleManager.instance.GetString(StringKeys.GENERIC_ERROR_MESSAGE));
			}

			OnEnable();
		}
	}

	/// <summary>
	/// Gold is deducted here, only after the server has reported success. The coroutine then polls
	/// once per frame until the EndSpin state reaches a normalized time of 1.
	/// </summary>
	private IEnumerator StopSpinning(string skinId) {

		GameManager.AlterGold(-_GatchaCost, true);

		GoldChangePopup.Show(-_GatchaCost);
		GoldText.text = GameManager.currentGold.ToString();

		SnakeEvent.OnCoinTransaction(CoinTransactionType.SLOTS, -_GatchaCost, skinId);

		SlotMachineAnimator.SetTrigger(EndSpinParameter);
		GiveGatchaPrize(skinId);

		bool finished = false;
		
		while(!finished) {

			AnimatorStateInfo stateInfo = SlotMachineAnimator.GetCurrentAnimatorStateInfo(0);

			finished = stateInfo.IsName(EndSpinState)
				&& stateInfo.normalizedTime >= 1.0f;

			yield return null;
		}

		OnSlotRollFinished();
	}

}
