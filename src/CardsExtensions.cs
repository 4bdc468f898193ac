/*
 * Weighted random selection of tech cards without repetition, plus filter predicates that decide
 * which cards may be drawn. GetRandomCards keeps the cards that pass the predicate, rescales their
 * Chance values so they sum to 100, and lays them out as cumulative upper bounds on that range.
 * Each draw takes a uniform roll, removes the card whose interval holds it and shifts later bounds
 * down so the rest stay contiguous.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class CardsExtensions
{
    /// <summary>
    /// Card IDs that CardsForResurrection rejects after the first, second and third game restart
    /// respectively.
    /// </summary>
    public const string CardResurrection1 = "tech1";
    public const string CardResurrection2 = "tech2";
    public const string CardResurrection3 = "tech3";

    public static TechCard[] GetRandomCards(this IEnumerable<TechCard> cards, int count, Func<TechCard, bool> predicate = null)
    {
        List<TechCard> result = new List<TechCard>(count);

        List<TechCard> candidates = new List<TechCard>(25);
        List<float> bounds = new List<float>(25);

        float totalChance = 0f;
        foreach (TechCard card in cards)
        {
            if(predicate != null && !predicate(card)) continue;
            totalChance += card.Chance;
            candidates.Add(card);
        }

        // Scaling normalizes the weights: chances 1 and 3 give factor 25, so scaled chances 25 and
        // 75.
        float factor = 100f/totalChance;

        totalChance = 0f;
        for (int j = 0; j < candidates.Count; j++)
        {
            float scaledChance = candidates[j].Chance * factor;
            // Bounds hold cumulative sums; for the example above they are 25 and 100.
            bounds.Add(scaledChance + totalChance);
            totalChance += scaledChance;
        }

        for (int i = 0; i < count; i++)
        {
            // totalChance shrinks as cards are removed, so the roll range matches the remaining
            // bounds.
            float roll = UnityEngine.Random.Range(0f, totalChance);
            for (int j = 0; j < bounds.Count; j++)
            {
                // The first interval starts at zero, later ones are (previous, own]; with bounds
                // 25 and 100 a roll of 40 selects the second card.
                if (j == 0 && roll <= bounds[j] || (j > 0 && roll > bounds[j-1] && roll <= bounds[j]))
                {
                    float width = j == 0 ? bounds[j] : bounds[j] - bounds[j-1];
                    result.Add(candidates[j]);
                    candidates.RemoveAt(j);
                    bounds.RemoveAt(j);
                    // Pulling later bounds down by the removed width keeps them contiguous: taking
                    // the 25-wide first card leaves bounds [75] and a total of 75.
                    for (int k = j; k < bounds.Count; k++) bounds[k] -= width;
                    totalChance -= width;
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

    public static bool CardsForResurrection(TechCard card)
    {
        // With restart count 1, 2 or 3 the matching constant's card is rejected outright; any
        // other count goes straight to the active simple-card rule.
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
