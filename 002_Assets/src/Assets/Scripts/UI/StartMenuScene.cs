/*
 * Drives the start menu's 3D snake preview and its localized labels. Awake maps each snake part to
 * its placeholder transform, and CreatePreviewSkinPart fills those slots with instantiated part
 * models, replacing whatever was there. A skin purchase event freezes the UI and grows the
 * purchased part in small steps. OnSnakeShakeComplete then swaps in the new model with particles
 * and a jingle, and resumes rotation after one second. Equip events rebuild a part unless it
 * matches the purchase in progress, and language changes relabel the buttons and rebuild the title
 * animation.
 */
using DG.Tweening;
using UnityEngine;

public class StartMenuScene : MonoBehaviour {
	public Camera Camera;

	/// <summary>
	/// Snake's animation container object
	/// </summary>
	public GameObject SnakePreview;

	/// <summary>
	/// Plane underneath the preview snake
	/// </summary>
	public GameObject SnakePlane;

	/// <summary>
	/// Play this audio on buy preview item
	/// </summary>
	public AudioClip BuySnakeJingle;

	/// <summary>
	/// Animation title to be replaced when language changed
	/// </summary>
	public Transform TitleAnimation;
	public TMPro.TextMeshProUGUI NameFieldPlaceholderText;
	public TMPro.TextMeshProUGUI SkinShopButtonText;
	public TMPro.TextMeshProUGUI PlayButtonText;
	public TMPro.TextMeshProUGUI LeaderboardText;
	

	private Transform parentSnake;
	/// <summary>
	/// Indexed by SnakeParts. A null slot means no model has been created for that part yet.
	/// </summary>
	private Transform[] previewSkinParts = new Transform[(int)SnakeParts.Count];
	private Transform[] previewContainers;
	/// <summary>
	/// Count and -1 mean no purchase animation is pending. OnPurchaseSkin sets them, and
	/// OnSnakeShakeComplete resets them.
	/// </summary>
	private SnakeParts skinPart = SnakeParts.Count;
	private int skinIndex = -1;

	/// <summary>
	/// Load the given skin part gameobject prefab, sets it parent and sets its layer to 3D GUI
	/// </summary>
	public void CreatePreviewSkinPart(SnakeParts skinPart, int skinIndex, bool animate = false) {
		int typeIndex = (int)skinPart;

		// Remove existing preview skin part
		if (previewSkinParts[typeIndex] != null) {
			Destroy(previewSkinParts[typeIndex].gameObject);
		}

		// The material colour always comes from the head at skinIndex, whichever part is being
		// built.
		GameObject prefab = SnakeAssets.GetModels(typeIndex)[skinIndex];
		Material newMaterial = GameManager.GetPlayerColorMaterial(
			SnakeAssets.heads[skinIndex].GetComponent<SnakeHead>().DefaultColorIndex);
		GameObject newPart = GameGUI.InstantiateSnakePart(prefab, LayerMask.NameToLayer("3D GUI"), newMaterial);
		Transform tr = previewSkinParts[typeIndex] = newPart.transform;
		// Each new part is placed at its placeholder's origin at unit scale. The purchase growth
		// animation relies on starting from scale 1.
		tr.SetParent(previewContainers[typeIndex]);

		tr.localPosition = Vector3.zero;
		tr.localRotation = Quaternion.identity;
		tr.localScale = Vector3.one;

		// As soon as any real part exists, the placeholder content under all three slots is
		// hidden.
		transform.FindChild("SnakePreview/HeadPlaceholder/Content").gameObject.SetActive(false);
		transform.FindChild("SnakePreview/BodyPlaceholder/Content").gameObject.SetActive(false);
		transform.FindChild("SnakePreview/TailPlaceholder/Content").gameObject.SetActive(false);

		if (animate) {
			iTween.PunchScale(newPart, new Vector3(0.6f, 0.6f, 0.6f), 1);
		}
	}

	public void EnableSnakeRotation(bool enable, float resetDuration = 1) {
		// Stops any running iTween rotation before either starting a new one or easing back to
		// zero rotation over resetDuration.
		iTween.Stop(SnakePreview);

		if (enable) {
			GameGUI.RotateSkinPreview(SnakePreview);
		} else {
			iTween.RotateTo(SnakePreview, Vector3.zero, resetDuration);
		}
	}

	void Awake() {
		BuySnakeGUI.OnPurchaseSkin += OnPurchaseSkin;
		GameManager.OnEquipSnakeSkin += OnEquipSkin;
		// This must be done before CreatePreviewSkinPart runs, because it parents new parts to
		// these containers.
		previewContainers = new Transform[(int)SnakeParts.Count];
		previewContainers[(int)SnakeParts.Head] = transform.FindChild("SnakePreview/HeadPlaceholder");
		previewContainers[(int)SnakeParts.Body] = transform.FindChild("SnakePreview/BodyPlaceholder");
		previewContainers[(int)SnakeParts.Tail] = transform.FindChild("SnakePreview/TailPlaceholder");
	}

	void Start() {
		LocaleManager.OnChangeLanguage += OnChangeLanguage;
		OnChangeLanguage(null);
	}

	void OnDestroy() {
		BuySnakeGUI.OnPurchaseSkin -= OnPurchaseSkin;
		GameManager.OnEquipSnakeSkin -= OnEquipSkin;
		LocaleManager.OnChangeLanguage -= OnChangeLanguage;
	}

	void OnEnable() {
		PlayTitleAnimation();
	}

	/// <summary>
	/// Restart checkmark and title animations
	/// </summary>
	private void PlayTitleAnimation() {
		// Play checkmark animation
		Animation anim = TitleAnimation.GetComponent<Animation>();
		if (anim != null) {
			anim.enabled = false;
			anim.clip = anim.GetClip("startmenugui");
			anim.Play("startmenugui");
			anim.enabled = true;
		}
	}

	private void OnChangeLanguage(string language) {
		GameGUI.instance.FailedToConnectText.text = LocaleManager.instance.GetString(StringKeys.FAIL_TO_CONNECT);
		PlayButtonText.text = LocaleManager.instance.GetString(StringKeys.PLAY);
		SkinShopButtonText.text = LocaleManager.instance.GetString(StringKeys.SKINS);
		NameFieldPlaceholderText.text = LocaleManager.instance.GetString(StringKeys.TYPE_NAME);
		LeaderboardText.text = LocaleManager.instance.GetString(StringKeys.LEADERBOARD);

		Transform animationContainer = TitleAnimation.parent;
		// The title is a per-language prefab. The old instance is destroyed, and the new one goes
		// into the same parent before the animation is replayed.
		Destroy(TitleAnimation.gameObject);
		GameObject animationPrefab = LocaleManager.instance.GetPrefab(StringKeys.MAIN_MENU_TITLE);
		TitleAnimation = Instantiate(animationPrefab).transform;
		TitleAnimation.SetParent(animationContainer, false);

		PlayTitleAnimation();
	}

	private void OnPurchaseSkin(int _skinIndex, SnakeParts _skinPart, StoreItemInfo itemInfo) {
		skinIndex = _skinIndex;
		skinPart = _skinPart;

		// Disable raycast to prevent event spamming
		GameGUI.instance.canvasGroup.interactable = false;
		EnableSnakeRotation(false, 0.2f);

		Transform transf = previewSkinParts[(int)skinPart];
		// Completes any DOTween tween already running on the part, so its scale is final before
		// growth is measured.
		transf.DOKill(true);

		// This used as recursive function
		System.Action createSequence = null;
		// Each cycle reads the current x once. It scales to x + 0.1 and then back to x + 0.04, a
		// net gain of 0.04 per 0.08 s cycle. Only the first cycle, at scale exactly 1, waits 0.2
		// s. Starting from 1, roughly ten cycles reach 1.4. The sequences carry the part as their
		// id, so a DOKill on the part ends the chain without reaching OnSnakeShakeComplete.
		createSequence = delegate {
			if (transf.localScale.x >= 1.4f) {
				// Don't forget to stop recursion
				OnSnakeShakeComplete();
				return;
			}

			// Increase the snake scale a little bit bigger
			DOTween.Sequence()
				.SetId(transf)
				.SetDelay(transf.localScale.x == 1 ? 0.2f : 0)
				.Append(transf.DOScale(transf.localScale.x + 0.1f, 0.04f).SetEase(Ease.OutQuad))
				.Append(transf.DOScale(transf.localScale.x + 0.04f, 0.04f).SetEase(Ease.OutQuad))
				.OnComplete(() => createSequence());
		};

		// Call recursive function
		createSequence();
	}

	public void OnSnakeShakeComplete() {
		Transform part = previewSkinParts[(int)skinPart];
		Vector3 position = part.position;

		// Spawn particles just in front of the camera
		position += (Camera.transform.position - position).normalized * 0.5f;
		// The particle position is offset 0.5 units along the direction from the part toward the
		// camera.
		VisualEffects.ShowSkinPurchaseParticles(position);

		// Rebuilding the slot destroys the enlarged model and places the new one at unit scale
		// with a punch.
		CreatePreviewSkinPart(skinPart, skinIndex, true);

		// Cleared after the rebuild, so later equip events for this part are no longer filtered
		// out.
		skinPart = SnakeParts.Count;
		skinIndex = -1;

		GameManager.PlaySound(BuySnakeJingle);

		GameGUI.instance.canvasGroup.interactable = true;

		// Start snake rotation after n delay
		DOTween.Kill(this);
		// Because tweens with id this were killed just above, a new purchase restarts the
		// one-second wait instead of queuing a second rotation start.
		DOTween.Sequence()
			.SetId(this)
			.AppendInterval(1f)
			.OnComplete(() => EnableSnakeRotation(true, 1));
	}

	private void OnEquipSkin(SnakeParts part, string skinPrefabName) {
		int newSkinIndex = SnakeAssets.FindIndexOfSnakePart((int)part, skinPrefabName);
		// During a purchase animation, skinPart and skinIndex hold the purchased pair. An equip of
		// that same pair therefore skips rebuilding the part that OnSnakeShakeComplete will
		// create; any other equip rebuilds the slot.
		if (skinPart != part || skinIndex != newSkinIndex) {
			CreatePreviewSkinPart(part, newSkinIndex);
		}
	}
}
