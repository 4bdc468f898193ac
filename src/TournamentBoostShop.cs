/*
 * Lists the tournament boost shop from PvpManager's tournament info. It creates item clones on the
 * first Fill and reuses them afterwards. Each item is re-initialised with its price and boost
 * code. Fill runs on enable and again from a shop item after a successful purchase.
 */
using UnityEngine;

public class TournamentBoostShop : MonoBehaviour
{
  [SerializeField] private TournamentBoostShopItem _template;
  
  private TournamentBoostShopItem[] _items;

  private void OnEnable()
  {
    Fill();
  }

  public void Fill()
  {
    if(PvpManager.Instance == null || PvpManager.Instance.PvpInfo == null || PvpManager.Instance.PvpInfo.tournament==null) return;
    
    var boostsInStore = PvpManager.Instance.PvpInfo.tournament.boosts_shop;
    
    // Clones are created only on the first fill; later calls only re-initialise them.
    if (_items == null)
      FillGameObjects(boostsInStore.Length);
    
    for (var i = 0; i < boostsInStore.Length; i++)
    {
      _items[i].Init(boostsInStore[i].crystals,boostsInStore[i].boost);
    }
  }
	
  private void FillGameObjects(int count)
  {
    var parent = _template.transform.parent;
    _items = new TournamentBoostShopItem[count];
    for (var i = 0; i < count; i++)
    {
      var go = Instantiate(_template.gameObject);
      _items[i] = go.GetComponent<TournamentBoostShopItem>();
      var goTransform = go.transform;
      goTransform.SetParent(parent);
      goTransform.localScale = Vector3.one;
      goTransform.SetAsFirstSibling();
      go.SetActive(true);
    }
  }
}
