// Stand-in for EZ_Pooling, written from the game's calls.
using System.Collections.Generic;
using UnityEngine;

namespace EZ_Pooling
{
	/// <summary>
	/// One pool per prefab: Spawn reuses a despawned copy or makes a new one (Instantiate), activates it and sends
	/// OnSpawned; Despawn sends OnDespawned, deactivates the copy and keeps it for the next Spawn.
	/// </summary>
	public static class EZ_PoolManager
	{
		static readonly Dictionary<Transform, List<Transform>> _free = new Dictionary<Transform, List<Transform>>();
		static readonly Dictionary<Transform, Transform> _prefabOf = new Dictionary<Transform, Transform>();

		public static Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation) => Spawn(prefab, position, rotation, null);

		public static Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation, Transform parent)
		{
			if (prefab == null) return null;
			if (!_free.TryGetValue(prefab, out var free)) _free[prefab] = free = new List<Transform>();
			free.RemoveAll(t => t == null);
			Transform item;
			if (free.Count > 0)
			{
				item = free[free.Count - 1];
				free.RemoveAt(free.Count - 1);
				if (parent != null) item.SetParent(parent, true);
				item.position = position;
				item.rotation = rotation;
			}
			else
			{
				foreach (var k in new List<Transform>(_prefabOf.Keys)) if (k == null) _prefabOf.Remove(k);
				item = parent != null ? Object.Instantiate(prefab, position, rotation, parent) : Object.Instantiate(prefab, position, rotation);
				item.name = prefab.name;
				_prefabOf[item] = prefab;
			}
			item.gameObject.SetActive(true);
			item.BroadcastMessage("OnSpawned", null, SendMessageOptions.DontRequireReceiver);
			return item;
		}

		public static void Despawn(Transform item)
		{
			if (item == null || !item.gameObject.activeSelf) return;
			item.BroadcastMessage("OnDespawned", null, SendMessageOptions.DontRequireReceiver);
			item.gameObject.SetActive(false);
			if (_prefabOf.TryGetValue(item, out var prefab)) _free[prefab].Add(item);
			else Debug.LogWarning("EZ_PoolManager: " + item.name + " was not spawned by a pool; it is only deactivated.");
		}
	}
}
