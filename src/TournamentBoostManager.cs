/*
 * Keeps one TournamentBoostBase slot per shop entry and sets each slot's count to how many copies
 * of that code the player has bought. Fill runs on enable and again after each purchase animation,
 * reading PvpManager's tournament info. It gives up quietly until that info exists. GetBoost looks
 * slots up by their letter so a purchase animation knows where to fly.
 */
using System.Collections.Generic;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class TournamentBoostManager: MonoBehaviour
{
  [SerializeField] TournamentBoostBase _template;
  [SerializeField] GameObject _shop;
  [SerializeField] VerticalLayoutGroup _layoutGroup;
  
  private TournamentBoostBase[] _items;
  private Dictionary<string,TournamentBoostBase> _boostsByType = new Dictionary<string,TournamentBoostBase>();

  public TournamentBoostBase[] Boosts { get { return _items; } }

  /// <summary>
  /// Returns null when no slot has that letter.
  /// </summary>
  public TournamentBoostBase GetBoost(string boostType)
  {
    TournamentBoostBase result;
    if (_boostsByType.TryGetValue(boostType, out result))
    {
      return result;
    }

    return null;
  }

  private void OnEnable()
  {
    Fill();
  }

  public void ShowShop(bool visible)
  {
    _shop.SetActive(visible);
    var padding = _layoutGroup.padding;
    // Bottom padding of 34 with the shop shown, 60 without.
    padding.bottom = visible ? 34 : 60;
    _layoutGroup.padding = padding;
  }

  public void Fill()
  {
    if(PvpManager.Instance == null || PvpManager.Instance.PvpInfo == null || PvpManager.Instance.PvpInfo.tournament==null) return;
    
    var boostsInStore = PvpManager.Instance.PvpInfo.tournament.boosts_shop;
    var purchasedBoosts = PvpManager.Instance.PvpInfo.tournament.boosts;
    
    // Slots are created once; later calls reuse them until the shop list changes its length.
    if (_items == null || _items.Length != boostsInStore.Length)
       FillGameObjects(boostsInStore.Length);
    
    // Rebuilt on each fill; of two shop entries with the same letter, the later one is found.
    _boostsByType = new Dictionary<string, TournamentBoostBase>(boostsInStore.Length);
    
    for (var i = 0; i < boostsInStore.Length; i++)
    {
      var count = 0;
      // Counts exact code matches, e.g. purchases ["x2","x2","b3"] give 2 for a shop entry "x2".
      for (int j = 0; j < purchasedBoosts.Length; j++)
      {
        if(purchasedBoosts[j]!=boostsInStore[i].boost)
          continue;
        count++;
      }
      
      _items[i].Init(boostsInStore[i].boost,count);
      _boostsByType[_items[i].Boost] = _items[i];
    }
  }
	
  /// <summary>
  /// Destroys any old slots, then creates count active clones; each is put first, so the hierarchy
  /// shows them in reverse shop order.
  /// </summary>
  private void FillGameObjects(int count)
  {
    var parent = _template.transform.parent;
    if (_items != null)
      for (var i = 0; i < _items.Length; i++) Destroy(_items[i].gameObject);
    _items = new TournamentBoostBase[count];
    for (var i = 0; i < count; i++)
    {
      var go = Instantiate(_template.gameObject);
      _items[i] = go.GetComponent<TournamentBoostBase>();
      var goTransform = go.transform;
      goTransform.SetParent(parent);
      goTransform.localScale = Vector3.one;
      goTransform.SetAsFirstSibling();
      go.SetActive(true);
    }
  }

}
