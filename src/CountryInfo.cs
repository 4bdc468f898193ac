/*
 * Holds a country's flag sprite and display name; Dispose destroys the sprite and clears both
 * fields.
 */
using System;
using UnityEngine;

public class CountryInfo : IDisposable
{
	public Sprite Flag;

	public string LocalizedName;

	public void Dispose()
	{
		if (Flag != null)
		{
			UnityEngine.Object.Destroy(Flag);
		}
		Flag = null;
		LocalizedName = null;
	}
}
