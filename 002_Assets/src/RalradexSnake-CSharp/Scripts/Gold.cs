/*
 * Tracks the gold coins on the field, indexed by server id and by position string, and reuses coin
 * objects from a static pool. CreateAt adds a coin or refreshes it, Pickup starts the pickup
 * animation and parks the coin until OnAnimationEnd returns it, and RemoveNoSyncGold drops coins
 * that a sync did not refresh.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Ralradex.Core;

public class Gold : MonoBehaviour {

	public static int numGold { get { return mGolds.Count; } }
	public static int LastMoveTick;

	public int ID { get { return mID; } }
	/// <summary>
	/// True while the pickup animation plays, so a second Pickup of the same coin returns false.
	/// </summary>
	public bool isTaken { get { return mAnimation.IsPlaying(PickupAnimation); } }

	public const int GOLD_PICKUP_AMOUNT = 1;
	public const string PickupAnimation = "GoldCoin";

	private static ObjectPool<Gold> _objectPool = new ObjectPool<Gold>();

	private static GameObject mGoldPrefab = null;

	private static Dictionary<int, Gold> mGolds = new Dictionary<int, Gold>();
	/// <summary>
	/// Keyed by Vector3.ToString, so each formatted position can map to only one coin at a time;
	/// Dictionary.Add throws on a duplicate key.
	/// </summary>
	private static Dictionary<string, Gold> mGoldsMap = new Dictionary<string, Gold>();

	private static List<Gold> mRemovedGolds = new List<Gold>();

	private static Coroutine mSyncAreaCoroutine = null;

	private int mID;
	private Animation mAnimation;

	private Transform mTransform;

	public int MoveTick;

	public static Gold GetByPosition(Vector3 position) {

		string key = position.ToString();

		if(mGoldsMap.ContainsKey(key)) {

			return mGoldsMap[key];
		}

		return null;
	}

	/// <summary>
	/// Returns both live and picked-up coins to the pool before the maps are cleared.
	/// </summary>
	public static void Reset() {

		List<int> keys = new List<int>();
		keys.AddRange(mGolds.Keys);
		foreach(int k in keys) {

			Gold f = mGolds[k];
			f.gameObject.SetActive(false);
			_objectPool.Release(f);
		}

		foreach(Gold f in mRemovedGolds) {
			f.gameObject.SetActive(false);
			_objectPool.Release(f);
		}

		mGolds.Clear();
		mGoldsMap.Clear();
		mRemovedGolds.Clear();

		LastMoveTick = 0;
	}

	//Remove gold that synced num not reach at current sync.
	//기존 syncNum에 도달하지 못한 Gold 제거
	public static void RemoveNoSyncGold(int syncNum) {

		Gold g;
		List<int> keys = new List<int>();
		keys.AddRange(mGolds.Keys);

		foreach(int k in keys) {

			// Keys are copied first because DestroyGold changes the dictionary. For syncNum 5, a
			// coin last refreshed at sync 4 is removed.
			if(mGolds.TryGetValue(k, out g) && g.MoveTick < syncNum) {

				Gold.DestroyGold(k);
			}
		}
	}

	public static void CreateAt(int id, Vector3 position, int syncNum) {

		Gold gold;

		// A known id only moves (rekeying the position map) and takes the new sync number.
		if(mGolds.ContainsKey(id)) {

			if(mGolds.TryGetValue(id, out gold)) {

				if(gold.mTransform.localPosition != position) {
					mGoldsMap.Remove(gold.mTransform.localPosition.ToString());
					gold.mTransform.localPosition = position;
					mGoldsMap.Add(position.ToString(), gold);
				}

				gold.MoveTick = syncNum;
			}

			return;
		}

		gold = _objectPool.GetNew();

		if(gold != null) {

			gold.gameObject.SetActive(true);
		} else {

			// The prefab is loaded from Resources once, and only when the pool has no spare coin.
			if(mGoldPrefab == null) {
				mGoldPrefab = Resources.Load<GameObject>("Gold");
			}

			GameObject goldGO = GameObject.Instantiate(mGoldPrefab);
			gold = goldGO.GetComponent<Gold>();
			gold.mTransform = goldGO.GetComponent<Transform>();
		}

		gold.mID = id;
		gold.MoveTick = syncNum;
		gold.mTransform.localPosition = position;

		mGolds.Add(gold.mID, gold);
		mGoldsMap.Add(position.ToString(), gold);

		gold.mAnimation.Play("GoldCoin_Idle", PlayMode.StopAll);

		gold.mTransform.localScale = Vector3.zero;
		// A new coin pops in from zero scale to 1 over 0.8 seconds with a bounce ease.
		gold.mTransform.DOScale(1, 0.8f).SetEase(Ease.OutBounce);
	}

	/// <summary>
	/// The id must be live, because the indexer throws for a missing key.
	/// </summary>
	public static void DestroyGold(int id) {

		Gold gold = mGolds[id];
		mGolds.Remove(id);
		mGoldsMap.Remove(gold.mTransform.localPosition.ToString());

		gold.mAnimation.Stop();
		gold.gameObject.SetActive(false);

		_objectPool.Release(gold);
	}

	public static bool Pickup(int id) {

		Gold gold;

		if(!mGolds.TryGetValue(id, out gold)) {

			return false;
		}

		if(!gold.isTaken) {

			gold.mAnimation.Play(Gold.PickupAnimation, PlayMode.StopAll);

			mGolds.Remove(gold.ID);
			mRemovedGolds.Add(gold);
			mGoldsMap.Remove(gold.mTransform.localPosition.ToString());

			return true;
		}

		return false;
	}

	private void Awake() {

		mAnimation = GetComponent<Animation>();
	}

	/// <summary>
	/// Releases a picked-up coin to the pool once its animation ends.
	/// </summary>
	void OnAnimationEnd() {

		mRemovedGolds.Remove(this);

		gameObject.SetActive(false);
		_objectPool.Release(this);
	}
}
