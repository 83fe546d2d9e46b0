/*
 * Keeps components in a free list and a taken list: GetItem moves the first free item to taken,
 * AddItem returns one, and Clear returns them all. When instantiateOnEmpty is set it can also
 * clone a taken item once the free list runs dry.
 */
using System.Collections.Generic;

using UnityEngine;
using System.Linq;


public class ObjectPoolHelper<T> where T : MonoBehaviour {
    private List<T> poolItems = new List<T>();
    private List<T> takenItems = new List<T>();

    private bool instantiateOnEmpty = false;

    /// <summary>
    /// Counts only free items; taken ones are not included.
    /// </summary>
    public int Capacity {
        get {
            if (poolItems != null) {
                return poolItems.Count;
            }
            return 0;
        }
    }

    public List<T> PoolItems {
        get {
            return poolItems;
        }
    }

    /// <summary>
    /// The given item becomes the first entry and count minus one clones follow: count 3 gives the
    /// item and two clones, and count 0 or 1 gives the item alone.
    /// </summary>
    public void InitPool(T item, int count, bool instantiateOnEmpty = false) {
        this.instantiateOnEmpty =
            instantiateOnEmpty;

        poolItems = new List<T>();
        poolItems.Add(item);
        for (int i = 1; i < count; i++) {
            poolItems.Add(Object.Instantiate(item.gameObject).GetComponent<T>());
        }
    }

    public void InitPool(T[] pool, bool instantiateOnEmpty = false) {
        this.instantiateOnEmpty =
            instantiateOnEmpty;

        poolItems = new List<T>();
        for (int i = 0; i < pool.Length; i++) {
            poolItems.Add(pool[i]);
        }
    }

    public void InitPool(List<T> pool, bool instantiateOnEmpty = false) {
        this.instantiateOnEmpty =
            instantiateOnEmpty;

        poolItems = new List<T>();
        if (pool != null) {
            poolItems.AddRange(pool);
        }
    }

    /// <summary>
    /// With an empty free list and no clone made, poolItems[0] throws ArgumentOutOfRangeException.
    /// </summary>
    public T GetItem() {
        if (instantiateOnEmpty && poolItems.Count ==
            0 && takenItems.Count > 0) {
            //Создаем новый екземпляр
            T clone = Object.Instantiate(takenItems[0].gameObject).GetComponent<T>();
            AddItem(clone);
        }

        T item = poolItems[0];
        takenItems.Add(item);
        poolItems.Remove(item);
        return item;
    }

    public void AddItem(T obj) {

        if (takenItems.Contains(obj)) {
            takenItems.Remove(obj);
        }

        // The Contains check stops one object being pooled twice.
        if (!poolItems.Contains(obj)) {

            poolItems.Add(obj);
        }
    }

    /// <summary>
    /// Clears all taken pool items
    /// </summary>
    public void Clear() {
        while (takenItems.Count > 0) {
            poolItems.Add(takenItems[0]);
            takenItems.Remove(takenItems[0]);
        }
    }
}
