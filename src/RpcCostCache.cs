/*
 * Asset storing cached entries, each pairing a uint digit array with a DataUsed count.
 */
using UnityEngine;

[System.Serializable]
public class RpcCostCache : ScriptableObject
	{
		public RpcCacheItem[] RpcCache;

		[System.Serializable]
		public class RpcCacheItem
		{
			public uint[] Digits;
			public int DataUsed;

			public RpcCacheItem() { }
		}
	}
