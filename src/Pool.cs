using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pool extensions on GameObject: CreatePool readies inactive copies of a prefab, Spawn takes one
/// (or makes one) and Recycle gives it back. A prefab with no pool is simply instantiated, and its
/// copies are destroyed on Recycle.
/// </summary>
public static class Pool
{
    // The inactive copies ready for each pooled prefab, and the prefab each pooled copy came from.
    private static readonly Dictionary<GameObject, Stack<GameObject>> pools = new Dictionary<GameObject, Stack<GameObject>>();
    private static readonly Dictionary<GameObject, GameObject> prefabOfCopy = new Dictionary<GameObject, GameObject>();

    public static void CreatePool(this GameObject prefab, int count)
    {
        if (!pools.ContainsKey(prefab)) pools[prefab] = new Stack<GameObject>();
        for (int i = 0; i < count; i++)
        {
            GameObject copy = MakeCopy(prefab);
            copy.SetActive(false);
            pools[prefab].Push(copy);
        }
    }

    /// <summary>
    /// Parents the copy without moving it from the prefab's local rotation and scale, places it at
    /// localPosition and activates it.
    /// </summary>
    public static GameObject Spawn(this GameObject prefab, Transform parent, Vector3 localPosition)
    {
        GameObject copy = null;
        Stack<GameObject> pool;
        if (pools.TryGetValue(prefab, out pool))
        {
            // Copies destroyed with their parent (a scene torn down) are skipped.
            while (copy == null && pool.Count > 0) copy = pool.Pop();
            if (copy == null) copy = MakeCopy(prefab);
        }
        else
        {
            copy = Object.Instantiate(prefab);
        }

        copy.transform.SetParent(parent, false);
        copy.transform.localPosition = localPosition;
        copy.SetActive(true);
        return copy;
    }

    public static GameObject Spawn(this GameObject prefab, Transform parent)
    {
        return prefab.Spawn(parent, prefab.transform.localPosition);
    }

    public static GameObject Spawn(this GameObject prefab)
    {
        return prefab.Spawn(null, prefab.transform.localPosition);
    }

    public static void Recycle(this GameObject copy)
    {
        GameObject prefab;
        if (prefabOfCopy.TryGetValue(copy, out prefab))
        {
            copy.SetActive(false);
            pools[prefab].Push(copy);
        }
        else
        {
            Object.Destroy(copy);
        }
    }

    private static GameObject MakeCopy(GameObject prefab)
    {
        GameObject copy = Object.Instantiate(prefab);
        prefabOfCopy[copy] = prefab;
        return copy;
    }
}
