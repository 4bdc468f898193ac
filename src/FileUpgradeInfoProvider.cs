/*
 * Loads a per-level table of a float coefficient and a big-number price from tab-separated text.
 * It uses a replacement file under Application.persistentDataPath when RemoteParametersOverride
 * maps this name, and otherwise the Resources asset of that name. columnOffset selects the
 * columns, as in the techcard table reader. Load errors are logged and swallowed, leaving the
 * arrays null.
 */
using System;
using System.IO;
using BigNumber;
using UnityEngine;

public class FileUpgradeInfoProvider : UpgradeInfoProvider
{
	private float[] _coefs;
	private FastBigNumber[] _prices;

	public FileUpgradeInfoProvider(string fileName, int columnOffset = 0)
	{
		try
		{
			if (RemoteParametersOverride.Active && RemoteParametersOverride.Instance.ResourceOverride.ContainsKey(fileName))
			{
				string path = RemoteParametersOverride.Instance.ResourceOverride[fileName];
				path = System.IO.Path.Combine(Application.persistentDataPath, path);
				if (System.IO.File.Exists(path))
				{
					string overrideText = File.ReadAllText(path, System.Text.Encoding.UTF8);
					if (!string.IsNullOrEmpty(overrideText))
					{
						Load(overrideText, columnOffset);
						return;
					}
				}
			}

			TextAsset file = Resources.Load<TextAsset>(fileName);
			if (file == null)
			{
				throw new FileNotFoundException("Файл коефициентов не найден: " + fileName, fileName);
			}

			Load(file.text, columnOffset);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			Debug.LogErrorFormat("Error while loading file '{0}'", fileName);
		}
	}

	public override float GetCoef(int level)
	{
		// Past the last loaded level, the coefficient falls back to
		// Game.Storage.Defaults.InfinitBuildingRevenueMultiplier: with three rows, GetCoef(5)
		// returns that default. GetPrice has no such fallback and throws.
		if (_coefs.Length > level)
		{
			return _coefs[level];
		}
		else
		{
			return Game.Storage.Defaults.InfinitBuildingRevenueMultiplier;
		}
	}

	public override FastBigNumber GetPrice(int level)
	{
		return _prices[level];
	}

	public override int LevelsCount()
	{
		return _coefs.Length;
	}
	private void Load(string text, int columnOffset)
	{
		// Empty text is reported the same way as a missing file.
		if (string.IsNullOrEmpty(text))
		{
			throw new FileNotFoundException("Файл коефициентов не найден");
		}

		StringReader reader = new StringReader(text);
		var arrCoef = new System.Collections.Generic.List<float>(200);
		var arrPrice = new System.Collections.Generic.List<FastBigNumber>(200);
		string line = string.Empty;

		while ((line = reader.ReadLine()) != null)
		{
			if (line.StartsWith("//"))
			{
				continue;
			}

			var parsed = line.Split('\t');
			if (parsed.Length <= columnOffset + 2)
			{
				throw new IOException(
									  string.Format("Не верный формат файла: число стольбцов меньше {0}",
													columnOffset + 3));
			}

			var coef = float.Parse(parsed[columnOffset + 1].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
			// A row whose coefficient is within Mathf.Epsilon of zero, such as "0" or "0,0", is
			// dropped and its price column is never parsed. Later rows shift down one level, and
			// the two arrays stay the same length.
			if (Mathf.Abs(coef) < Mathf.Epsilon)
			{
				continue;
			}

			arrCoef.Add(coef);
			var price = parsed[columnOffset + 2].ParseBigFloat();
			arrPrice.Add(price);
		}

		_coefs = arrCoef.ToArray();
		_prices = arrPrice.ToArray();

		reader.Dispose();
	}
}
