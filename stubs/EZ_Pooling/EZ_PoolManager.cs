// Stand-in for the EZ_Pooling add-on: a pool of instances per prefab. Spawn reuses a despawned
// instance or makes one, places and activates it and broadcasts OnSpawned; Despawn broadcasts
// OnDespawned and deactivates it for reuse.
using System.Collections.Generic;
using UnityEngine;

namespace EZ_Pooling
{
    public static class EZ_PoolManager
    {
        static readonly Dictionary<GameObject, List<GameObject>> s_Free = new Dictionary<GameObject, List<GameObject>>();
        static readonly Dictionary<GameObject, GameObject> s_PrefabOf = new Dictionary<GameObject, GameObject>();

        static EZ_PoolManager() { Engine.Cleared += () => { s_Free.Clear(); s_PrefabOf.Clear(); }; }

        public static Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation)
        {
            GameObject key = prefab.gameObject;
            GameObject instance = null;
            if (s_Free.TryGetValue(key, out var free))
            {
                free.RemoveAll(go => go == null);
                if (free.Count > 0)
                {
                    instance = free[0];
                    free.RemoveAt(0);
                }
            }
            if (instance != null)
            {
                instance.transform.position = position;
                instance.transform.rotation = rotation;
                instance.SetActive(true);
            }
            else
            {
                instance = (GameObject)Object.Instantiate(key, position, rotation);
                instance.SetActive(true);
                s_PrefabOf[instance] = key;
            }
            instance.BroadcastMessage("OnSpawned");
            return instance.transform;
        }

        public static void Despawn(Transform instance)
        {
            if (instance == null) return;
            GameObject go = instance.gameObject;
            if (!s_PrefabOf.TryGetValue(go, out var prefab))
            {
                go.SetActive(false);
                return;
            }
            if (!s_Free.TryGetValue(prefab, out var free)) s_Free[prefab] = free = new List<GameObject>();
            if (free.Contains(go)) return;
            go.BroadcastMessage("OnDespawned");
            go.transform.parent = null;
            go.SetActive(false);
            free.Add(go);
        }

        /// <summary>True while the instance is out of the pool (stand-in only).</summary>
        public static bool IsSpawned(Transform instance)
        {
            return instance != null && s_PrefabOf.TryGetValue(instance.gameObject, out var prefab)
                && !(s_Free.TryGetValue(prefab, out var free) && free.Contains(instance.gameObject));
        }
    }
}
