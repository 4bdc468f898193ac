using System;
using System.Collections.Generic;
using UnityEngine;

public static class CardsExtensions
{
    public const string CardResurrection1 = "tech1";
    public const string CardResurrection2 = "tech2";
    public const string CardResurrection3 = "tech3";

    /// <summary>
    /// Picks up to count distinct cards without replacement, each weighted by Chance among those
    /// that pass the predicate. Chances are rescaled to sum to 100 and kept as cumulative bounds;
    /// e.g. chances 1, 3 give bounds 25, 100. A picked card's width is cut out and later bounds
    /// shift down, so the rest keep their relative odds. The result is shorter than count when
    /// fewer cards qualify.
    /// </summary>
    public static TechCard[] GetRandomCards(this IEnumerable<TechCard> cards, int count, Func<TechCard, bool> predicate = null)
    {
        List<TechCard> result = new List<TechCard>(count);

        List<TechCard> t = new List<TechCard>(25);
        List<float> factors = new List<float>(25);

        float fChance = 0f;
        foreach (TechCard c in cards)
        {
            if(predicate != null && !predicate(c)) continue;
            fChance += c.Chance;
            t.Add(c);
        }

        float factor = 100f/fChance;

        fChance = 0f;
        for (int j = 0; j < t.Count; j++)
        {
            float fs = t[j].Chance * factor;
            factors.Add(fs + fChance);
            fChance += fs;
        }

        for (int i = 0; i < count; i++)
        {
            float fEval = UnityEngine.Random.Range(0f, fChance);
            for (int j = 0; j < factors.Count; j++)
            {
                // The first slot also owns a roll of exactly zero.
                if (j == 0 && fEval <= factors[j] || (j > 0 && fEval > factors[j-1] && fEval <= factors[j]))
                {
                    float width = j == 0 ? factors[j] : factors[j] - factors[j-1];
                    result.Add(t[j]);
                    t.RemoveAt(j);
                    factors.RemoveAt(j);
                    for (int k = j; k < factors.Count; k++) factors[k] -= width;
                    fChance -= width;
                    break;
                }
            }
        }

        return result.ToArray();
    }

    public static bool AllActiveCards(TechCard card)
    {
        return card.IsActive;
    }

    public static bool AllActiveGoldCards(TechCard card)
    {
        return card.IsActive && card.IsGold;
    }

    public static bool AllActiveSimpleCards(TechCard card)
    {
        return card.IsActive && !card.IsGold;
    }

    /// <summary>
    /// From the first to the third restart, the matching resurrection card is excluded; otherwise
    /// only active non-gold cards qualify.
    /// </summary>
    public static bool CardsForResurrection(TechCard card)
    {
        switch (Game.Storage.SaveData.Statistics.GameRestartCount)
        {
            case 1:
                if (card.ID == CardResurrection1) return false;
                break;
            case 2:
                if (card.ID == CardResurrection2) return false;
                break;
            case 3:
                if (card.ID == CardResurrection3) return false;
                break;
        }
        return card.IsActive && !card.IsGold;
    }
}
