/*
 * Static registry of food objects, indexed both by ID and by the hash key of the map tile they sit
 * on, with one object pool and one prefab per food type. Each sync calls CreateFoodAt for the food
 * it reports, stamping MoveTick with the sync number, and RemoveNoSyncFood then destroys food left
 * with an older stamp. DestroyFood returns objects to their type's pool. Reset empties everything
 * and swaps prefabs, dropping pooled objects of changed types.
 */
using DG.Tweening;
using Ralradex.Core;
using Ralradex.Snake;
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class Food : MonoBehaviour
{
    public readonly Color FOOD_COLOR = new Color32(252, 0, 0, 1);
    public int MoveTick;

    private FoodTypes _type;
    private Transform mTransform;

    #region MonoBehaviour

    void Awake()
    {
    }

    #endregion // MonoBehaviour

    public int ID = -1;
    public Color color = Color.red;

    private static Dictionary<int, Food> mFoods = new Dictionary<int, Food>();
    private static ObjectPool<Food>[] foodPools = new[]{new ObjectPool<Food>(), new ObjectPool<Food>()};
    private static GameObject[] foodPrefabs = new GameObject[Enum.GetValues(typeof(FoodTypes)).Length];

    public static int numFood { get { return mFoods.Count; } }
    public FoodTypes type { get { return _type; } }

    /// <summary>
    /// Maps tile key to food. When two foods share a tile, the one written last wins.
    /// </summary>
    private static Dictionary<int, Food> mFoodsMap = new Dictionary<int, Food>();
    private static Coroutine mSyncAreaCoroutine;
    public static int LastMoveTick;

    public static Food GetByPosition(Vector3 position)
    {
        var key = SnakeUtil.WorldPositionToTileHashKey(position, MapManager.MapWidth, MapManager.MapHeight);
        if (mFoodsMap.ContainsKey(key))
        {
            return mFoodsMap[key];
        }
        return null;
    }

    public static void RemoveNoSyncFood(int syncNum)
    {
        Food f;
        var foodIdList = new List<int>();
        // The keys are copied because DestroyFood removes from mFoods while this loop runs.
        foodIdList.AddRange(mFoods.Keys);

        foreach (var id in foodIdList)
        {
            // With syncNum 8, food last stamped 7 is destroyed and food stamped 8 stays.
            if (mFoods.TryGetValue(id, out f) && f.MoveTick < syncNum)
            {
                DestroyFood(id);
            }
        }
    }

    public static void CreateFoodAt(int id, FoodTypes foodType, Vector3 position, int syncNum)
    {
        Food f;
        var key = SnakeUtil.WorldPositionToTileHashKey(position, MapManager.MapWidth, MapManager.MapHeight);
        // For a known ID, the food is only moved, with the tile map re-keyed, and restamped. Its
        // type and scale are left as they are.
        if (mFoods.ContainsKey(id))
        {
            if (mFoods.TryGetValue(id, out f))
            {
                if (f.mTransform.position != position)
                {
                    var oldKey = SnakeUtil.WorldPositionToTileHashKey(f.mTransform.position, MapManager.MapWidth, MapManager.MapHeight);
                    mFoodsMap.Remove(oldKey);
                    f.mTransform.position = position;
                    mFoodsMap[key] = f;
                }
                f.MoveTick = syncNum;
            }
            return;
        }

        f = foodPools[(int)foodType].GetNew();
        // An empty pool yields null, so a new object is instantiated from the type's prefab and
        // its Transform is cached.
        if (f != null)
        {
            f.gameObject.SetActive(true);
        }
        else
        {
            var go = Object.Instantiate(foodPrefabs[(int)foodType]);
            f = go.GetComponent<Food>();
            f.mTransform = go.GetComponent<Transform>();
        }

        f.ID = id;
        f._type = foodType;
        f.MoveTick = syncNum;
        mFoods.Add(id, f);
        mFoodsMap[key] = f;

        f.mTransform.position = position;
        // The food grows from zero to full size over 0.8 s with a bounce.
        f.mTransform.localScale = Vector3.zero;
        f.mTransform.DOScale(Vector3.one, 0.8f).SetEase(Ease.OutBounce);
    }

    public static void DestroyFood(int id)
    {
        // Throws if the ID is unknown. The tile key is rebuilt from the current position, so that
        // position must match the one used when the food was mapped.
        Food f = mFoods[id];
        mFoods.Remove(id);
        var key = SnakeUtil.WorldPositionToTileHashKey(f.mTransform.position, MapManager.MapWidth, MapManager.MapHeight);
        mFoodsMap.Remove(key);
        f.gameObject.SetActive(false);
        foodPools[(int)f._type].Release(f);
    }

    public static Food GetByID(int foodId)
    {
        Food f;
        mFoods.TryGetValue(foodId, out f);
        return f;
    }

    public static void Reset(GameObject[] newPrefabs)
    {
        var foodIdList = new List<int>();
        foodIdList.AddRange(mFoods.Keys);

        foreach (var id in foodIdList)
        {
            DestroyFood(id);
        }
        mFoods.Clear();
        mFoodsMap.Clear();

        LastMoveTick = 0;

        for (int i = 0; i < newPrefabs.Length; i++)
        {
            // Pooled objects of a changed type, including those just released above, are destroyed
            // so that later spawns use the new prefab.
            if (newPrefabs[i] != foodPrefabs[i])
            {
                foodPools[i].EnumerateInstances(food =>
                {
                    Object.Destroy(food.gameObject);
                });
                foodPools[i].Clear();

                foodPrefabs[i] = newPrefabs[i];
            }
        }
    }
}
