/*
 * A sprite lookup by key. Awake copies the inspector Items into Dictionary, drops the array and
 * publishes the holder as Instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class IconHolder : MonoBehaviour
{
	[System.Serializable]
	public class Item
	{
		public string Key;

		public Sprite Sprite;

		public override string ToString()
		{
			return $"{Key}: {Sprite.name}";
		}
	}

	public Item[] Items;

	public Dictionary<string, Sprite> Dictionary;

	public static IconHolder Instance { get; private set; }

	private void Awake()
	{
		Dictionary = new Dictionary<string, Sprite>(Items.Length);
		for (int i = 0; i < Items.Length; i++)
		{
			// A duplicate key makes Add throw, which stops Awake before Instance is set.
			Dictionary.Add(Items[i].Key, Items[i].Sprite);
		}
		Items = null;
		Instance = this;
	}
}
