/*
 * Loads a per-level table of a float coefficient and an int price from tab-separated text, taken
 * either from the Resources asset of a given name or from a TextAsset passed in. columnOffset
 * shifts which columns are read. Errors are not caught, so a missing file or a bad row throws out
 * of the constructor.
 */
using System;
using System.IO;
using UnityEngine;

public class FileTechcardsPriceProvider : TechcardsPriceProvider
{
	private float[] _coefs;
	private int[] _prices;

	public FileTechcardsPriceProvider(string fileName, int columnOffset = 0)
	{
		TextAsset file = Resources.Load<TextAsset>(fileName);
		if (file == null)
		{
			throw new FileNotFoundException("Файл коефициентов не найден: " + fileName, fileName);
		}

		Load(file, columnOffset);
	}

	public FileTechcardsPriceProvider(TextAsset file, int columnOffset = 0)
	{
		Load(file, columnOffset);
	}

	public override float GetCoef(int level)
	{
		return _coefs[level];
	}

	public override int GetPrice(int level)
	{
		return _prices[level];
	}

	public override int LevelsCount()
	{
		return _coefs.Length;
	}

	private void Load(TextAsset file, int columnOffset)
	{
		// Covers the TextAsset constructor, which passes the asset on without checking it.
		if (file == null)
		{
			throw new FileNotFoundException("Файл коефициентов не найден");
		}

		StringReader reader = new StringReader(file.text);
		var arrCoef = new System.Collections.Generic.List<float>(200);
		var arrPrice = new System.Collections.Generic.List<int>(200);

		string line = string.Empty;
		while ((line = reader.ReadLine()) != null)
		{
			if (line.StartsWith("//"))
			{
				continue;
			}
			var parsed = line.Split('\t');
			// The coefficient and price sit at columnOffset+1 and columnOffset+2; with
			// columnOffset 2 a row needs at least five fields, and a shorter one throws.
			if (parsed.Length <= columnOffset + 2)
			{
				throw new IOException(string.Format("Не верный формат файла: число стольбцов меньше {0}", columnOffset + 3));
			}
			// A decimal comma is turned into a point, so "1,5" parses as 1.5 in every locale.
			arrCoef.Add(float.Parse(parsed[columnOffset + 1].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture));
			arrPrice.Add(int.Parse(parsed[columnOffset + 2]));
		}

		_coefs = arrCoef.ToArray();
		_prices = arrPrice.ToArray();

		reader.Dispose();
	}
}
