/*
 * Loads a per-level ability table of usage time, cooldown time, price and an int parameter from
 * tab-separated text, then serves values by level index. The constructor first looks for a
 * replacement file under Application.persistentDataPath when RemoteParametersOverride is active
 * and maps this file name. Otherwise it loads the TextAsset of that name from Resources. Any
 * failure during loading is logged and swallowed, so the arrays stay null and later getter calls
 * throw.
 */
using System;
using System.IO;
using BigNumber;
using UnityEngine;
using Random = System.Random;

public class FileAbilityInfoProvider : AbilityInfoProvider
{
	private int[] _usageTime;
	private int[] _cooldownTime;
	private FastBigNumber[] _price;
	private int[] _parameter;

	public FileAbilityInfoProvider(string fileName)
	{
		try
		{
			// The override is used only if the mapped file exists and is non-empty; otherwise
			// control falls through to the Resources asset.
			if (RemoteParametersOverride.Active && RemoteParametersOverride.Instance.ResourceOverride.ContainsKey(fileName))
			{
				string path = RemoteParametersOverride.Instance.ResourceOverride[fileName];
				path = System.IO.Path.Combine(Application.persistentDataPath, path);
				if (System.IO.File.Exists(path))
				{
					string overrideText = File.ReadAllText(path, System.Text.Encoding.UTF8);
					if (!string.IsNullOrEmpty(overrideText))
					{
						Load(overrideText);
						return;
					}
				}
			}

			TextAsset file = Resources.Load<TextAsset>(fileName);
			if (file == null)
			{
				throw new FileNotFoundException("Файл настроек способности не найден: " + fileName, fileName);
			}

			Load(file.text);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			Debug.LogErrorFormat("Error while loading file '{0}'", fileName);
		}
	}

	/// <summary>
	/// level is a zero-based row index with no bounds check; a level at or beyond GetLevelsCount()
	/// throws IndexOutOfRangeException.
	/// </summary>
	public override int GetUsageTime(int level)
	{
		return _usageTime[level];
	}

	public override int GetCooldownTime(int level)
	{
		return _cooldownTime[level];
	}

	public override FastBigNumber GetPrice(int level)
	{
		return _price[level];
	}

	public override int GetParameter(int level)
	{
		return _parameter[level];
	}

	public override int GetLevelsCount()
	{
		return _usageTime.Length;
	}
	private void Load(string text)
	{
		StringReader reader = new StringReader(text);
		var arrUsageTime = new System.Collections.Generic.List<int>(10);
		var arrCooldownTime = new System.Collections.Generic.List<int>(10);
		var arrPrice = new System.Collections.Generic.List<FastBigNumber>(10);
		var arrParameter = new System.Collections.Generic.List<int>(10);

		string line = string.Empty;
		while ((line = reader.ReadLine()) != null)
		{
			if (line.StartsWith("//"))
			{
				continue;
			}
			// Column 0 is not read; columns 1, 2 and 4 are parsed as int and column 3 as a big
			// number. A row with fewer than five tab-separated fields, including a blank line,
			// throws and aborts the whole load.
			var parsed = line.Split('\t');
			if (parsed.Length < 5)
			{
				throw new IOException(string.Format("Не верный формат файла: число столбцов меньше {0}", 5));
			}
			arrUsageTime.Add(int.Parse(parsed[1]));
			arrCooldownTime.Add(int.Parse(parsed[2]));
			var price = parsed[3].ParseBigFloat();
			arrPrice.Add(price);
			arrParameter.Add(int.Parse(parsed[4]));

		}

		_usageTime = arrUsageTime.ToArray();
		_cooldownTime = arrCooldownTime.ToArray();
		_price = arrPrice.ToArray();
		_parameter = arrParameter.ToArray();

		reader.Dispose();
		GC.Collect();
	}
}
