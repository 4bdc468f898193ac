/*
 * Loads per-star achievement targets and rewards from a tab-separated text resource and serves
 * them by star index. The isBig flag passed to the constructor decides whether column 1 of each
 * row is parsed as a FastBigNumber or as an int. Load fills only the matching target array, plus
 * the revenue array from column 2, and each target getter rejects calls made in the other mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BigNumber;
using UnityEngine;

public class AchievementInfoProvider
{
    private int[]           _intParameter;
    private FastBigNumber[] _bigParameter;
    private int[]           _revenue;
    /// <summary>
    /// Load reads this flag, so the constructor assigns it before calling Load.
    /// </summary>
    private bool            _isBig;

    public AchievementInfoProvider(string fileName, bool isBig)
    {
        _isBig = isBig;
        TextAsset file = Resources.Load<TextAsset>(fileName);
        if (file == null)
        {
            throw new FileNotFoundException("Файл настроек не найден: " + fileName, fileName);
        }
        Load(file);
    }

    public FastBigNumber GetBigTarget(int star)
    {
        // Accepts stars 0 to 4; the array itself holds one entry per data row of the file.
        if (_isBig == false || star < 0 || star > 4)
        {
            throw new ArgumentOutOfRangeException("star");
        }
        return _bigParameter[star];
    }

    public int GetIntTarget(int star)
    {
        if (_isBig || star < 0 || star > 4)
        {
            throw new ArgumentOutOfRangeException("star");
        }
        return _intParameter[star];
    }

    public int GetRevenue(int star)
    {
        // No mode or range check here; star indexes the revenue array directly.
        return _revenue[star];
    }

    private void Load(TextAsset file)
    {
        if (file == null)
        {
            throw new FileNotFoundException("Файл настроек не найден");
        }
        StringReader            reader = new StringReader(file.text);

        List<int> revenue = new List<int>(5);
        List<int> intTargets = null;
        List<FastBigNumber> bigTargets = null;
        if (_isBig)
        {
            bigTargets = new List<FastBigNumber>(5);
        }
        else
        {
            intTargets = new List<int>(5);
        }
        string line = string.Empty;

        while ((line = reader.ReadLine()) != null)
        {
            // Lines starting with "//" are skipped; every other line, blank ones included, needs
            // at least three tab-separated columns or an IOException is thrown. Column 0 is
            // ignored, and rows become stars in file order: a row "a\t1000\t5" read second yields
            // target 1000 and revenue 5 for star 1.
            if (line.StartsWith("//"))
            {
                continue;
            }
            string[] columns = line.Split(new [] { '\t' } );
            if (columns.Length < 3)
            {
                throw new IOException(string.Format("Не верный формат файла: число столбцов меньше {0}", 3));
            }
            if (_isBig)
            {
                bigTargets.Add(new FastBigNumber(columns[1]));
            }
            else
            {
                intTargets.Add(int.Parse(columns[1]));
            }
            revenue.Add(int.Parse(columns[2]));
        }

        if (_isBig)
        {
            _bigParameter = bigTargets.ToArray();
        }
        else
        {
            _intParameter = intTargets.ToArray();
        }
        _revenue = revenue.ToArray();

        reader.Dispose();
        GC.Collect();
    }
}
