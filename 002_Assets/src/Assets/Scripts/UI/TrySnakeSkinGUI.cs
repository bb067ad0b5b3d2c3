using UnityEngine;

public class TrySnakeSkinGUI : MonoBehaviour {
	public TMPro.TextMeshProUGUI TitleText;
	public TMPro.TextMeshProUGUI TryButtonText;
	public TMPro.TextMeshProUGUI SnakeNameText;
	
	private GameObject[] mSkinParts;
	private Transform mPreviewContainer;
	private int mSkinIndex = -1;
	
	/// <summary>
	/// Update UI and show it
	/// </summary>
	public void Show(int skinIndex) {
		// Stored before activation because OnEnable builds the preview from this index.
		mSkinIndex = skinIndex;

		gameObject.SetActive(true);
	}

	public void OnClose() {
		gameObject.SetActive(false);
	}

	public void OnConfirm() {
		// Save to local data
		GameManager.SetTrialSnakeSkin(mSkinIndex);

		gameObject.SetActive(false);
			
		// To inform that user earned a gift
		// Don't forget to mark the snake skin index AS IS
		SnakeEvent.OnClaimFreeGift.Invoke(FreeGiftType.Skin, 0, mSkinIndex);
	}

	void OnEnable() {
		// Removes the preview from the previous show before building a new one.
		if (mSkinParts != null)
			DestroyPreviewSkin();

		// Find preview container
		Transform panel = transform;
		// The container is found once and cached.
		if (mPreviewContainer == null)
			mPreviewContainer = panel.FindChild("SnakePreview");
		// Each show starts the preview at zero rotation.
		mPreviewContainer.localRotation = Quaternion.identity;

		// Setup preview snake
		GameObject[] models = SnakeAssets.GetSnakeSkinSet(mSkinIndex);
		// Bone names are ordered head, body, tail.
		string[] skinBones = new string[] { "HeadPlaceholder", "BodyPlaceholder", "TailPlaceholder" };
		SnakeNameText.text = SnakeAssets.GetSkinPartItemInfo(mSkinIndex, SnakeParts.Head).DisplayName;
		mSkinParts = GameGUI.InstantiateSnakeSkin(models, mPreviewContainer, skinBones, gameObject.layer, false);
	}

	void DestroyPreviewSkin() {
		// Destroy is deferred until the end of the frame.
		for (int i = mSkinParts.Length - 1; i >= 0; i--)
			Destroy(mSkinParts[i]);
		mSkinParts = null;
	}

	void Start() {
		// Show buttons and title text
		TryButtonText.text = LocaleManager.instance.GetString(StringKeys.TRY_FREE);
		TitleText.text = LocaleManager.instance.GetString(StringKeys.TRY_NOW);

		// Snake rotation
		GameGUI.RotateSkinPreview(mPreviewContainer.gameObject);
	}
}
