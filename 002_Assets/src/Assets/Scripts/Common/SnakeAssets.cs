/*
 * Holds the head, body and tail skin prefab arrays and answers lookups over them through static
 * methods. Those methods go through the instance stored in Awake, so none may run before that
 * Awake. Awake also builds three tables: numeric id to prefab from the snake-skin-names JSON
 * resource, a portrait sprite per item id, and in-app items from StoreItemInfo components on the
 * same object. Where a whole skin set is taken from one index, the three arrays are treated as
 * parallel.
 */
using System.Collections.Generic;
using UnityEngine;
using HSMiniJSON;


public class SnakeAssets : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; a later instance to wake replaces an earlier one.
	/// </summary>
	static SnakeAssets mInstance;
	
	public GameObject[] Heads;
	public GameObject[] Bodies;
	public GameObject[] Tails;
	/// <summary>
	/// Indexed by the (int) value of a SnakeParts member, as FindSnakePartOrDefault and
	/// SnakeSetGatcha read it.
	/// </summary>
	public GameObject[] DefaultSkin = new GameObject[3];

	Dictionary<string, Sprite> skinPortraits = new Dictionary<string, Sprite>();

	private Dictionary<string, StoreItemInfo> _IAPItems = new Dictionary<string, StoreItemInfo>();
	/// <summary>
	/// Numeric skin id to prefab, filled from JSON; heads, bodies and tails share one key space.
	/// </summary>
	private Dictionary<int, GameObject> skinMap = new Dictionary<int, GameObject>();

	public static GameObject[] defaultSkin { get { return mInstance.DefaultSkin; } }
	public static GameObject[] heads { get { return mInstance.Heads; } }
	public static GameObject[] bodies { get { return mInstance.Bodies; } }
	public static GameObject[] tails { get { return mInstance.Tails; } }

	/// <summary>
	/// Any value other than Head, Body or Tail gives null.
	/// </summary>
	public static GameObject[] GetModels(int part) {
		if (part == (int)SnakeParts.Head) {
			return mInstance.Heads;
		}
		else if (part == (int)SnakeParts.Body) {
			return mInstance.Bodies;
		}
		else if (part == (int)SnakeParts.Tail) {
			return mInstance.Tails;
		}
		return null;
	}

	/// <summary>
	/// Takes the same index from all three arrays, so each index must hold one skin in all of them;
	/// an index past any array's end throws.
	/// </summary>
	public static GameObject[] GetSnakeSkinSet(int skinIndex)
	{
		var prefabs = new GameObject[3];
		prefabs[0] = mInstance.Heads[skinIndex];
		prefabs[1] = mInstance.Bodies[skinIndex];
		prefabs[2] = mInstance.Tails[skinIndex];
		return prefabs;
	}

	public static StoreItemInfo GetSkinPartItemInfo(int skinIndex, SnakeParts part = SnakeParts.Head)
	{
		var models = GetModels((int)part);
		return models[skinIndex].GetComponent<StoreItemInfo>();
	}

	public static Dictionary<string, StoreItemInfo> IAPItems {
		get {
			return mInstance._IAPItems;
		}
	}

	/// <summary>
	/// Skin parts are checked before in-app items, and null comes back when neither knows the id.
	/// </summary>
	public static StoreItemInfo GetStoreItemInfo(string itemId)
	{
		SkinPartDetails details;
		if (GetSkinPartDetails(itemId, out details)) {
			return details.prefab.GetComponent<StoreItemInfo>();
		}

		StoreItemInfo info;
		if (mInstance._IAPItems.TryGetValue(itemId, out info)) {
			return info;
		}
		return null;
	}

	/// <summary>
	/// Scans every int below SnakeParts.Count through GetModels, each array in index order, and
	/// returns the first prefab whose StoreItemInfo has the id. On a miss, details is default and
	/// false is returned. Every value below Count must map to an array, since models.Length is read
	/// unchecked.
	/// </summary>
	public static bool GetSkinPartDetails(string itemID, out SkinPartDetails details)
	{
		for (int part = 0; part < (int)SnakeParts.Count; part++) {
			var models = GetModels(part);
			for (int i = 0; i < models.Length; i++) {
				if (models[i].GetComponent<StoreItemInfo>().ItemID == itemID) {
					details.skinIndex = i;
					details.skinPart = (SnakeParts)part;
					details.prefab = models[i];
					return true;
				}
			}
		}
		details = new SkinPartDetails();
		return false;
	}

	/// <summary>
	/// Looks only in Heads; returns -1 when absent.
	/// </summary>
	public static int ItemIdToSnakeSkinIndex(string itemId)
	{
		for (int index = 0; index < mInstance.Heads.Length; index++) {
			var itemInfo = mInstance.Heads[index].GetComponent<StoreItemInfo>();
			if (itemInfo.ItemID == itemId)
				return index;
		}
		return -1;
	}

	/// <summary>
	/// Heads without a StoreItemInfo are skipped; the matching head's index selects the body and
	/// tail too, and null comes back when no head matches.
	/// </summary>
	public static GameObject[] GetSnakeSkinFromItemID(string itemID)
	{
		StoreItemInfo itemInfo;
		int index = -1;
		for (int i = 0; i < mInstance.Heads.Length; i++) {
			itemInfo = mInstance.Heads[i].GetComponent<StoreItemInfo>();
			if (itemInfo != null && itemInfo.ItemID == itemID) {
				index = i;
				break;
			}
		}
		
		if (index == -1)
			return null;

		var prefabs = new GameObject[3];
		prefabs[0] = mInstance.Heads[index];
		prefabs[1] = mInstance.Bodies[index];
		prefabs[2] = mInstance.Tails[index];
		return prefabs;
	}

	public static GameObject FindHeadByName(string name) { return FindModelByName(mInstance.Heads, name); }
	public static GameObject FindBodyByName(string name) { return FindModelByName(mInstance.Bodies, name); }
	public static GameObject FindTailByName(string name) { return FindModelByName(mInstance.Tails, name); }

	public static int FindIndexOfSnakePart(int part, string prefabName) { return FindModelIndex(GetModels(part), prefabName); }
	
	/// <summary>
	/// Null, empty or unmatched names fall back to the part's default prefab.
	/// </summary>
	public static GameObject FindSnakePartOrDefault(SnakeParts part, string name)
	{
		GameObject skinPart = null;
		if (!string.IsNullOrEmpty(name)) {
			skinPart = FindModelByName(GetModels((int)part), name);
		}
		
		if (skinPart != null)
			return skinPart;
		
		return mInstance.DefaultSkin[(int)part];
	}

	/// <summary>
	/// The part only chooses the default returned when skinId is not in skinMap.
	/// </summary>
	public static GameObject FindSkinPrefabById(SnakeParts skinPart, int skinId)
	{
		GameObject prefab;
		if (mInstance.skinMap.TryGetValue(skinId, out prefab)) {
			return prefab;
		}
		return mInstance.DefaultSkin[(int)skinPart];
	}

	/// <summary>
	/// Linear scan by prefab name returning the first matching key in dictionary enumeration order,
	/// or -1.
	/// </summary>
	public static int FindIdOfSkinName(string name)
	{
		foreach (var kvp in mInstance.skinMap) {
			if (string.Equals(kvp.Value.name, name)) {
				return kvp.Key;
			}
		}
		return -1;
	}

	/// <summary>
	/// Random.Range with ints excludes the upper bound; the draw repeats while the head at the
	/// index is the default head, and the body and tail come from the same index.
	/// </summary>
	public static GameObject[] SnakeSetGatcha()
	{
		var snakeSkin = new GameObject[3];
		var pickedDefaultSkin = true;
		do {
			var index = Random.Range(0, mInstance.Heads.Length);
			pickedDefaultSkin = mInstance.Heads[index] == mInstance.DefaultSkin[(int)SnakeParts.Head];
			snakeSkin[(int)SnakeParts.Head] = mInstance.Heads[index];
			snakeSkin[(int)SnakeParts.Body] = mInstance.Bodies[index];
			snakeSkin[(int)SnakeParts.Tail] = mInstance.Tails[index];
		} while (pickedDefaultSkin);
		return snakeSkin;
	}

	public static GameObject GetRandomPart(SnakeParts part)
	{
		switch (part) {
		case SnakeParts.Head: return mInstance.Heads[Random.Range(0, mInstance.Heads.Length)];
		case SnakeParts.Body: return mInstance.Bodies[Random.Range(0, mInstance.Bodies.Length)];
		case SnakeParts.Tail: return mInstance.Tails[Random.Range(0, mInstance.Tails.Length)];
		}
		return null;
	}

	/// <summary>
	/// Throws KeyNotFoundException for an id LoadPortraits did not add.
	/// </summary>
	public static Sprite GetSkinPortrait(string itemId)
	{
		return mInstance.skinPortraits[itemId];
	}

	/// <summary>
	/// Scans from the end, so with duplicate names the highest index wins; null when none match.
	/// </summary>
	static GameObject FindModelByName(GameObject[] models, string name)
	{
		for (int i = models.Length - 1; i >= 0; i--)
			if (models[i].name == name)
				return models[i];
		return null;
	}

	static int FindModelIndex(GameObject[] models, string name)
	{
		for (int i = models.Length - 1; i >= 0; i--)
			if (models[i].name == name)
				return i;
		return -1;
	}

	#region Unity methods

	void Awake()
	{
		mInstance = this;

		skinMap = LoadSkinsJson();

		LoadPortraits(Heads);
		LoadPortraits(Bodies);
		LoadPortraits(Tails);

		// Add throws if two of these components share an ItemID.
		var itemInfos = GetComponents<StoreItemInfo>();
		foreach (var itemInfo in itemInfos) {
			_IAPItems.Add(itemInfo.ItemID, itemInfo);
		}
	}
	
	/// <summary>
	/// Each sprite comes from SkinPortraits/&lt;prefab name&gt;-portrait and is keyed by item id; a
	/// missing sprite is stored as null, and a repeated item id throws on Add.
	/// </summary>
	void LoadPortraits(GameObject[] skinPrefabs)
	{
		foreach (GameObject skinPart in skinPrefabs) {
			var portrait = Resources.Load<Sprite>("SkinPortraits/" + skinPart.name + "-portrait");
			skinPortraits.Add(skinPart.GetComponent<StoreItemInfo>().ItemID, portrait);
		}
	}

	#endregion

	GameObject[] GetSkinPrefabs(int part)
	{
		if (part == (int)SnakeParts.Head) {
			return Heads;
		}
		else if (part == (int)SnakeParts.Body) {
			return Bodies;
		}
		else if (part == (int)SnakeParts.Tail) {
			return Tails;
		}
		return null;
	}

	/// <summary>
	/// Expects top-level keys heads, bodies and tails, each a list of objects with name and id;
	/// integers arrive as long, hence the (int)(long) cast below.
	/// </summary>
	public Dictionary<int, GameObject> LoadSkinsJson()
	{
		var json = Resources.Load<TextAsset>("snake-skin-names");

		var dict = (Dictionary<string, object>)Json.Deserialize(json.text);
		
		// read into skin map
		var skinMap = new Dictionary<int, GameObject>();
		ReadSkinParts(SnakeParts.Head, (List<object>)dict["heads"], skinMap);
		ReadSkinParts(SnakeParts.Body, (List<object>)dict["bodies"], skinMap);
		ReadSkinParts(SnakeParts.Tail, (List<object>)dict["tails"], skinMap);
		return skinMap;
	}
	
	/// <summary>
	/// Names resolve within this part's array only, and an unknown name stores null; a repeated id
	/// throws on Add even across lists, because all three lists fill the same map.
	/// </summary>
	void ReadSkinParts(SnakeParts skinPart, List<object> skinPartList, Dictionary<int, GameObject> skinMap) {
		foreach (var obj in skinPartList) {
			var skinEntry = (Dictionary<string, object>)obj;
			var skinName = (string)skinEntry["name"];
			var id = (int)(long)skinEntry["id"];
			var prefab = FindModelByName(GetSkinPrefabs((int)skinPart), skinName);
			skinMap.Add(id, prefab);
		}
	}
}
