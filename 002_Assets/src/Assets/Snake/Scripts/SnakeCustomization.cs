/*
 * Runs a three-column picker for snake head, body and tail skins. Awake builds one vertical column
 * of model instances per section, PARTS_OFFSET apart, and jumps each column to its saved choice.
 * Dragging scrolls a column, and releasing snaps it to the nearest model: that model becomes the
 * focus, and it becomes the selection only if it is unlocked. Every frame, models near world y
 * zero are scaled up. Buy buttons and the skin name follow the columns' focus, and on disable any
 * changed selection is reported through SnakeEvent.OnEquipSnakePart.
 */
using UnityEngine;
using UnityEngine.UI;

public class SnakeCustomization : MonoBehaviour 
{
	public GameObject UIContainer;
	public Button OKButton;
	public Button BuyHeadButton;
	public Button BuyBodyButton;
	public Button BuyTailButton;
	public Camera Camera;

	public GameObject PadlockPrefab;
	public Text SkinNameText;
	
	public delegate void Confirmed();
	
	private enum Sections
	{
		Head,
		Body,
		Tail
	}

	/// <summary>
	/// Order matches Sections and the section indices 0 to 2 passed to SnakeAssets.GetModels. The
	/// names are also the child object names and the keys used by the drag callbacks.
	/// </summary>
	private static string[] SECTION_NAMES = { "Heads", "Bodies", "Tails" };
	/// <summary>
	/// Vertical spacing between models in a column; the snap, clamp and zoom math all divide or
	/// multiply by it.
	/// </summary>
	private const float PARTS_OFFSET = 3.0f;
	
	/// <summary>
	/// These getters read SelectedSnakeParts, which only Awake and SetSelectedPart write. Drag and
	/// auto-match change SnakePartSelection.Selected instead.
	/// </summary>
	public GameObject selectedHead
	{
		get
		{
			int index = SelectedSnakeParts[(int)Sections.Head];
			return SnakeAssets.GetModels(0)[index];
		}
	}
	
	public GameObject selectedBody
	{
		get
		{
			int index = SelectedSnakeParts[(int)Sections.Body];
			return SnakeAssets.GetModels(1)[index];
		}
	}
	
	public GameObject selectedTail
	{
		get
		{
			int index = SelectedSnakeParts[(int)Sections.Tail];
			return SnakeAssets.GetModels(2)[index];
		}
	}

	public event SnakeCustomization.Confirmed ConfirmedHandler;
	
	public void SetSelectedPart(int section, int index)
	{
		SelectedSnakeParts[section] = index;
	}
	
	public int GetSelectedPartIndex(int section)
	{
		return SelectedSnakeParts[section];
	}
	
	void Awake()
	{
		// Repeated Awake calls are no-ops once the columns exist.
		if (mInitialized)
		{
			return;
		}
		
		Transform t = transform;

		mSnakeParts = new SnakePartSelection[3];
		SelectedSnakeParts = new int[3];

		GameObject[] placeholder = { t.FindChild("HeadPlaceholder").gameObject,
									 t.FindChild("BodyPlaceholder").gameObject,
									 t.FindChild("TailPlaceholder").gameObject
								   };

		for(int i = 0; i < 3; ++i)
		{
			SnakePartSelection parts = new SnakePartSelection();
			parts.ContainerTransform = t.Find(SECTION_NAMES[i] + "/Container");
			
			// instantiate part prefabs
			GameObject[] prefabs = SnakeAssets.GetModels(i);
			
			mSelectedPartPositions[i] = placeholder[i].transform.localPosition;
			mPartPositions[i] = placeholder[i].transform.localPosition;
			
			CreateParts(ref parts.Models, ref parts.ModelContainers, prefabs, placeholder[i].transform.localPosition, parts.ContainerTransform);
			
			mSnakeParts[i] = parts;

			// CurrentFocus is copied before Selected is loaded from saved data; the loop below
			// then sets both to the saved index.
			parts.CurrentFocus = parts.Selected;
			parts.Selected = SnakeAssets.FindIndexOfSnakePart(i, GameManager.GetSelectedSnakePartFromSavedData((SnakeParts)i));
			SelectedSnakeParts[i] = SnakeAssets.FindIndexOfSnakePart(i, GameManager.GetSelectedSnakePartFromSavedData((SnakeParts)i));

			Destroy(placeholder[i]);
		}
		
		// update all skin parts
		for(int i = 0; i < 3; ++i)
		{
			// Runs after all three columns exist, because the buy buttons and the name text
			// refresh read every section.
			SetSnakePartFocus(i, mSnakeParts[i].Selected, true);
		}

		mInitialized = true;
	}
	
	void Update()
	{
		UpdateZooming();
	}
	
	/// <summary>
	/// Each model gets its own container at local y = i × PARTS_OFFSET, so the third model sits at
	/// y = 6, with the model at startPosition inside it. The colour comes from SnakeAssets.heads[i]
	/// for every section, so body i and tail i share head i's colour.
	/// </summary>
	void CreateParts(ref GameObject[] parts, ref GameObject[] containers, GameObject[] prefabs, Vector3 startPosition, Transform parent)
	{
		GameObject part = null;
		
		Vector3 offset = new Vector3(0.0f, PARTS_OFFSET, 0.0f);
		Vector3 position = Vector3.zero;
		
		parts = new GameObject[prefabs.Length];
		containers = new GameObject[prefabs.Length];
		
		for(int i = 0; i < prefabs.Length; ++i)
		{
			Material skin = GameManager.GetPlayerColorMaterial(SnakeAssets.heads[i].GetComponent<SnakeHead>().DefaultColorIndex);

			GameObject container = new GameObject();
			container.name = prefabs[i].name;
			container.transform.parent = parent;
			container.transform.localPosition = position;
			
			parts[i] = part = GameGUI.InstantiateSnakePart(prefabs[i], -1, skin);

			part.SetActive(false);
			part.transform.localPosition = startPosition;
			part.transform.SetParent(container.transform, false);
			part.SetActive(true);
			
			containers[i] = container;
			
			position = position + offset;
		}
	}
	
	SnakePartSelection GetSnakeParts(string name)
	{
		for(int i = SECTION_NAMES.Length - 1; i >= 0; --i)
		{
			if(SECTION_NAMES[i] == name)
			{
				return mSnakeParts[i];
			}
		}
		
		Debug.Log("Invalid section name");
		return null;
	}
	
	static GameObject[] GetSnakePartPrefabs(string partName)
	{
		for(int i = SECTION_NAMES.Length - 1; i >= 0; --i)
		{
			if(SECTION_NAMES[i] == partName)
			{
				return SnakeAssets.GetModels(i);
			}
		}
		
		Debug.Log("Invalid part name");
		return null;
	}
	
	public void OnDragSnakeSegment(string name)
	{
		SnakePartSelection parts = GetSnakeParts(name);
		// Stops any running snap tween so it doesn't fight the drag.
		iTween.Stop(parts.ContainerTransform.gameObject);
		
		sHelperVec3.Set(0,
					    Input.GetAxis("Mouse Y") * 0.3f,
						0);
						
		sHelperVec3 += parts.ContainerTransform.localPosition;
		
		// Clamps the column to between half a slot past the last model and half a slot before the
		// first. For example, with 4 models the range is -10.5 to 1.5.
		if(sHelperVec3.y < -PARTS_OFFSET * (parts.Models.Length - 0.5f))
		{
			sHelperVec3.y = -PARTS_OFFSET * (parts.Models.Length - 0.5f);
		}
		else if(sHelperVec3.y > PARTS_OFFSET / 2)
		{
			sHelperVec3.y = PARTS_OFFSET / 2;
		}
		
		parts.ContainerTransform.localPosition = sHelperVec3;
	}
	
	public void OnDragSnakeSegmentEnd(string name)
	{
		SnakeParts snakePart = PartNameToEnum(name);
		// The index is derived from the column's current scroll position, not from where the drag
		// started.
		int currentIndex = GetFocusedPartIndex(snakePart);
		SnakePartSelection parts = mSnakeParts[(int)snakePart];
		
		sHelperVec3 = parts.ContainerTransform.localPosition;
		sHelperVec3.y = FocusedPartIndexToPositionY(currentIndex);

		GameObject[] prefabs = GetSnakePartPrefabs(name);

		// update
		int focusedIndex = currentIndex;
		parts.CurrentFocus = focusedIndex;
		
		// A locked model only takes focus, which shows its buy button; the previous selection
		// stays.
		if(GameManager.IsSnakePartUnlocked(prefabs[focusedIndex].GetComponent<StoreItemInfo>().ItemID))
		{
			parts.Selected = focusedIndex;
		}

		UpdateBuyButtons();

		iTween.MoveTo(parts.ContainerTransform.gameObject, sHelperVec3, 1.0f);
		
		UpdateSkinNameText();
	}
	
	/// <summary>
	/// Rounds y / PARTS_OFFSET, clamps it, and negates it, because showing model k needs the column
	/// at y = -k × PARTS_OFFSET. For example, y = -7.2 gives round(-2.4) = -2, which returns index
	/// 2. The lower clamp caps the result at Models.Length - 1.
	/// </summary>
	int GetFocusedPartIndex(SnakeParts iSkinPart)
	{
		SnakePartSelection parts = mSnakeParts[(int)iSkinPart];

		Vector3 currentPosition = parts.ContainerTransform.localPosition;
		int currentIndex = (int)Mathf.Round(currentPosition.y / PARTS_OFFSET);
		
		if(currentIndex < -(parts.Models.Length - 1))
		{
			currentIndex = -(parts.Models.Length - 1);
		}
		else if(currentIndex > parts.Models.Length - 2)
		{
			currentIndex = parts.Models.Length - 2;
		}
		
		return -currentIndex;
	}
	
	float FocusedPartIndexToPositionY(int index)
	{
		return -index * PARTS_OFFSET;
	}
	
	void SnapSkinPartScrollPosition(SnakeParts part)
	{
		int currentFocusIndex = GetFocusedPartIndex(part);
		SnakePartSelection parts = mSnakeParts[(int)part];
		sHelperVec3 = parts.ContainerTransform.localPosition;
		sHelperVec3.y = FocusedPartIndexToPositionY(currentFocusIndex);
		parts.ContainerTransform.localPosition = sHelperVec3;
	}
	
	void SnapSkinScrollPosition()
	{
		// update all skin parts
		for(int i = 0; i < 3; ++i)
		{
			SnapSkinPartScrollPosition((SnakeParts)i);
		}
	}
	
	SnakeParts PartNameToEnum(string partName)
	{
		for(int i = 0; i < SECTION_NAMES.Length; ++i)
		{
			if(SECTION_NAMES[i] == partName) 
			{
				return (SnakeParts)i;
			}
		}
		
		return SnakeParts.Count;
	}
	
	Button GetBuyButton(SnakeParts part)
	{
		switch(part)
		{
			case SnakeParts.Head: return BuyHeadButton;
			case SnakeParts.Body: return BuyBodyButton;
			case SnakeParts.Tail: return BuyTailButton;
		}
		
		return null;
	}
	
	/// <summary>
	/// The button is visible only when the part is locked and show is true. The label uses the
	/// store price when PurchaseManager is initialized, and otherwise the stored Price.
	/// </summary>
	void UpdateBuyButton(SnakeParts part, int prefabIndex, bool show = true)
	{
		GameObject[] models = SnakeAssets.GetModels((int)part);
		
		bool unlocked = GameManager.IsSnakePartUnlocked(models[prefabIndex].GetComponent<StoreItemInfo>().ItemID);
		
		Button buyButton = GetBuyButton(part);
		
		buyButton.gameObject.SetActive(!unlocked && show);
		
		StoreItemInfo storeItem = SnakeAssets.GetSkinPartItemInfo(prefabIndex, part);

		if (PurchaseManager.instance.IsInitialized()) {
			buyButton.GetComponentInChildren<Text>(true).text = PurchaseManager.instance.GetProductPrice(storeItem.ItemID);
		} else {
			buyButton.GetComponentInChildren<Text>(true).text = storeItem.Price.ToString();
		}
	}
	
	/// <summary>
	/// Same position-to-index mapping as GetFocusedPartIndex, keyed by an int section.
	/// </summary>
	int GetCurrentFocusIndex(int iPart)
	{
		SnakePartSelection parts = mSnakeParts[iPart];
		Vector3 currentPosition = parts.ContainerTransform.localPosition;
		int currentIndex = (int)Mathf.Round(currentPosition.y / PARTS_OFFSET);
		
		if(currentIndex < -(parts.Models.Length - 1))
		{
			currentIndex = -(parts.Models.Length - 1);
		}
		else if(currentIndex > parts.Models.Length - 2)
		{
			currentIndex = parts.Models.Length - 2;
		}
		
		return -currentIndex;
	}
	
	/// <summary>
	/// Only the focused model and its two neighbours are rescaled, each as 2 - |world y| /
	/// PARTS_OFFSET with a floor of 1, so world y 1.5 gives 1.5. Each model is shifted from its
	/// placeholder position by -forward × (scale - 1). Models outside this window keep their last
	/// scale.
	/// </summary>
	void UpdateZooming()
	{
		int currentIndex;
		SnakePartSelection parts;
		float scale;
		
		Vector3 forward = Camera.transform.forward;
		
		for(int i = 0; i < 3; ++i)	// each section
		{
			currentIndex = GetCurrentFocusIndex(i);
			parts = mSnakeParts[i];
				
			for(int j = (currentIndex - 1); j <= currentIndex + 1; ++j)
			{
				if(j < 0 || j >= parts.Models.Length)
				{
					continue;
				}
				
				Transform container = parts.ModelContainers[j].transform;
				scale = 2.0f - (Mathf.Abs(container.position.y) / PARTS_OFFSET);
				
				if(scale < 1.0f)
				{
					scale = 1.0f;
				}
				
				sHelperVec3.Set(scale, scale, scale);
				container.localScale = sHelperVec3;
				Transform model = container.GetChild(0);
				model.transform.localPosition = mPartPositions[i] - (forward) * (scale - 1.0f);
			}

		}
	}
	
	/// <summary>
	/// Listeners run once, then all are dropped, so they must subscribe again for each
	/// confirmation.
	/// </summary>
	public void OnOK()
	{
		if(ConfirmedHandler != null)
		{
			ConfirmedHandler();
		}
		
		ConfirmedHandler = null;
	}
	
	/// <summary>
	/// Body and tail scroll to the head's focused index and are selected only if that head is
	/// unlocked; their own unlock state is not checked.
	/// </summary>
	public void OnAutoMatchSkin()
	{
		SnakePartSelection parts = mSnakeParts[(int)Sections.Head];
		
		// current focused head
		int focusedIndex = parts.CurrentFocus;
		
		// other parts follow the head placement
		bool unlocked = GameManager.IsSnakePartUnlocked(SnakeAssets.GetModels((int)Sections.Head)[focusedIndex].GetComponent<StoreItemInfo>().ItemID);
		SetSnakePartFocus((int)Sections.Body, focusedIndex, unlocked, true);
		SetSnakePartFocus((int)Sections.Tail, focusedIndex, unlocked, true);
	}
	
	void SetSnakePartFocus(int part, int partIndex, bool select, bool animateScroll = false)
	{
		SnakePartSelection parts = mSnakeParts[part];
		sHelperVec3 = parts.ContainerTransform.localPosition;
		sHelperVec3.y = FocusedPartIndexToPositionY(partIndex);
		
		if(!animateScroll)
		{
			parts.ContainerTransform.localPosition = sHelperVec3;
		}
		else
		{
			iTween.MoveTo(parts.ContainerTransform.gameObject, sHelperVec3, 1.0f);
		}
		
		parts.CurrentFocus = partIndex;
		
		if(select)
		{
			parts.Selected = partIndex;
		}

		UpdateBuyButtons();
		UpdateSkinNameText();
	}
	
	/// <summary>
	/// The name panel is shown only when all three columns focus the same index, using the first
	/// section's focus as the reference. The text always comes from the head's focus.
	/// </summary>
	void UpdateSkinNameText()
	{
		int currentFocus = -1;
		bool synchronized = true;
		
		for(int i = 0; i < 3; ++i)
		{
			if(currentFocus == -1)
			{
				currentFocus = mSnakeParts[i].CurrentFocus;
			}
			
			if(mSnakeParts[i].CurrentFocus != currentFocus)
			{
				synchronized = false;
			}
		}
		
		SkinNameText.transform.parent.gameObject.SetActive(synchronized);
		SkinNameText.text = SnakeAssets.GetSkinPartItemInfo(mSnakeParts[(int)Sections.Head].CurrentFocus, SnakeParts.Head).DisplayName;
	}
	
	/// <summary>
	/// Snaps every column to its nearest slot, then fires OnEquipSnakePart for each section whose
	/// Selected differs from the snapshot taken in OnEnable.
	/// </summary>
	void OnDisable()
	{
		if(UIContainer == null)
		{
			return;
		}
		
		SnapSkinScrollPosition();
		GameGUI.SetGUIDistance(null);
		if(UIContainer != null)
		{
			UIContainer.SetActive(false);
		}
		
		int selected = -1;
		for(int i = 0; i < 3; ++i)
		{
			selected = mSnakeParts[i].Selected;
			
			if(mPrevSelectedParts[i] != selected)
			{
				SnakeEvent.OnEquipSnakePart((SnakeParts)i, SnakeAssets.GetSkinPartItemInfo(selected, (SnakeParts)i).DisplayName);
			}
		}
	}
	
	/// <summary>
	/// Records each section's Selected, which OnDisable compares against to detect changes.
	/// </summary>
	void OnEnable()
	{
		GameGUI.SetGUIDistance(Camera);

		OKButton.gameObject.SetActive(true);
		UIContainer.SetActive(true);

		if(mSnakeParts != null)
		{
			for(int i = 0; i < 3; ++i)
			{
				if(mSnakeParts[i] != null)
				{
					mPrevSelectedParts[i] = mSnakeParts[i].Selected;
				}
			}
		}
	}
	
	/// <summary>
	/// Tweens each section's selected container to scale 2 over 0.5 seconds.
	/// </summary>
	void ZoomSelected()
	{
		Vector3 scale = new Vector3(2.0f, 2.0f, 2.0f);
		
		for(int i = 0; i < 3; ++i)
		{
			SnakePartSelection parts = mSnakeParts[i];
			iTween.ScaleTo(parts.ModelContainers[parts.Selected], scale, 0.5f);
		}
	}
	
	void TweenScalePart(SnakePartSelection snakeParts, int index, float scale)
	{
		Vector3 scaleVec = new Vector3(scale, scale, scale);
		iTween.ScaleTo(snakeParts.ModelContainers[index], scaleVec, 0.5f);
	}
	
	/// <summary>
	/// A section's button is hidden when an earlier section focuses the same index. For example,
	/// focuses 2, 2, 5 can show the head and tail buttons but never the body's.
	/// </summary>
	void UpdateBuyButtons()
	{
		for(int part = 0; part < 3; ++part)
		{
			bool bShow = true;
			for(int i = part-1; i >= 0; --i)
			{
				if(mSnakeParts[i].CurrentFocus == mSnakeParts[part].CurrentFocus)
				{
					bShow = false;
				}
			}
			UpdateBuyButton((SnakeParts)part, mSnakeParts[part].CurrentFocus, bShow);
		}
	}

	Vector3[] mSelectedPartPositions = new Vector3[3];
	/// <summary>
	/// Placeholder local positions that the zoom offsets each model from.
	/// </summary>
	Vector3[] mPartPositions = new Vector3[3];

	/// <summary>
	/// Static scratch vector shared by all instances; each method overwrites it before use.
	/// </summary>
	static Vector3 sHelperVec3 = new Vector3();

	int[] SelectedSnakeParts;

	SnakePartSelection[] mSnakeParts;

	bool mInitialized = false;
	/// <summary>
	/// Snapshot of Selected per section, taken when the picker opens.
	/// </summary>
	int[] mPrevSelectedParts = new int[3];
}
