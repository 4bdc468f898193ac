/*
 * Shows one boost for sale and buys it with crystals. Init parses the code into letter and power
 * and fills icon, price and localized texts. Buy asks the server when the player has enough
 * crystals, else it shows the missing amount. A successful callback spends the crystals and stores
 * the server's purchase list. It then refreshes the shop and flies an icon copy to the matching
 * battle slot, whose counts are refreshed on arrival.
 */
using System;
using System.Text.RegularExpressions;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

public class TournamentBoostShopItem : MonoBehaviour
{
  [SerializeField] private Text _priceText;
  [SerializeField] private Text _title;
  [SerializeField] private Text _description;
  [SerializeField] private Image _icon;
  [SerializeField] private Sprite _bomb;
  [SerializeField] private Sprite _autotap;
  [SerializeField] private Sprite _x2;
  
  [SerializeField] [Header("Animations")] private GameObject _animTemplate;

  private uint _cost;
  private string _boost;
  private int _boostPower;

  public void Init(int cost, string boost)
  {
    _cost = (uint)cost;
    // Cost is held unsigned so it can be compared with and subtracted from the crystal balance.
    _priceText.text = _cost.ToString("0");
    const string patternNumInEnd = "([a-zA-Z]+)(\\d+)";
    var regNumInEnd = new Regex(patternNumInEnd);
    var matchNumInEnd = regNumInEnd.Match(boost);
    _boost = matchNumInEnd.Groups[1].Value;
    _boostPower = Convert.ToInt32(matchNumInEnd.Groups[2].Value);
    string termTitle, termDescr;
    switch (_boost)
    {
      case "x":
        _icon.sprite = _x2;
        termTitle = LocalizationManager.GetTermTranslation("Map/Tournament/Boosts/X2");
        termDescr = LocalizationManager.GetTermTranslation("Map/Tournament/Boosts/X2Descr");
        break;
      case "a":
        _icon.sprite = _autotap;
        termTitle = LocalizationManager.GetTermTranslation("Map/Tournament/Boosts/AutoTap");
        termDescr = LocalizationManager.GetTermTranslation("Map/Tournament/Boosts/AutoTapDescr");
        break;
      case "b":
        _icon.sprite = _bomb;
        termTitle = LocalizationManager.GetTermTranslation("Map/Tournament/Boosts/Bomb");
        termDescr = LocalizationManager.GetTermTranslation("Map/Tournament/Boosts/BombDescr");
        break;
      default:
        throw new ArgumentOutOfRangeException();
    }

    // The translated texts take the power as their {0} argument, e.g. 2 for "x2".
    _title.text = string.Format(termTitle,_boostPower);
    _description.text = string.Format(termDescr, _boostPower);
  }

  [UsedImplicitly]
  public void Buy()
  {
    if (Game.Storage.Crystals < _cost)
    {
      // Passes the shortfall, e.g. cost 50 with 30 crystals gives 20.
      BuyTutor.ShowMissing(transform,BuyTutor.Currency.Crystalls,null, _cost - Game.Storage.Crystals);
      return;
    }
    ServerApi.TournamentBuyBoost(_boost+_boostPower,Callback);
  }

  /// <summary>
  /// Crystals are only deducted after the server confirms; a failed reply changes nothing.
  /// </summary>
  private void Callback(ServerResponseTournamentBuyBoostRaw response)
  {
    if (response.success)
    {
      Game.Storage.Crystals -= _cost;
      Game.Storage.Save(false);
      // The server's list replaces the local one, so the slot counts that Fill derives match the
      // server.
      PvpManager.Instance.PvpInfo.tournament.boosts = response.data.boosts;
      GetComponentInParent<TournamentBoostShop>().Fill();
      Animate();
    }
  }

  private void Animate()
  {
    // Slots are found by letter alone, so the icon flies to the slot for this boost type.
    var boostSlot = PvpManager.Instance.BoostManager.GetBoost(_boost);
    var go = Instantiate(_animTemplate);
    go.SetActive(true);
    var image = go.GetComponent<Image>();
    switch (_boost)
    {
      case "x":
        image.sprite = _x2;
        break;
      case "a":
        image.sprite = _autotap;
        break;
      case "b":
        image.sprite = _bomb;
        break;
      default:
        throw new ArgumentOutOfRangeException();
    }
        
    var flyingTransform = (RectTransform)go.transform;
    flyingTransform.SetParent(GetComponentInParent<Canvas>().transform);
    flyingTransform.localScale = Vector3.one;
    flyingTransform.position = _icon.transform.position;
    flyingTransform.sizeDelta = _icon.rectTransform.sizeDelta;
    flyingTransform.DOMove(boostSlot.transform.position, 1f)
      .OnComplete(() =>
      {
        // Slot counts refresh only when the flying icon lands.
        PvpManager.Instance.BoostManager.Fill();
        Destroy(go);
      });
    
    // Runs in parallel with the move so the icon reaches the slot's size over the same second.
    flyingTransform.DOSizeDelta(((RectTransform) boostSlot.transform).sizeDelta,1f);
  }
}
