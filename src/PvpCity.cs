/*
 * Fills the city view with either the local player's city or a PvP rival's: power text, name,
 * flag, the HQ stage on PvpManager's clicker and one Spine animation per building. The static
 * IsoCode and IsLocal record which city is showing. SetToLocal reads building levels and fireman
 * timing from saved data and spawns fire effects. SetToRemote destroys those fires and gives every
 * building one level derived from the rival's power.
 */
using System.Collections.Generic;
using BigNumber;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class PvpCity : MonoBehaviour
{
    [SerializeField]
    private SkeletonAnimation[] _buildings;
    [SerializeField]
    private Text _power;
    [SerializeField]
    private Text _countryName;
    [SerializeField]
    private Image _flag;

    public static string IsoCode;
    public static bool IsLocal = true;

    /// <summary>
    /// Fire objects spawned by SetToLocal are kept here so SetToRemote can destroy them.
    /// </summary>
    private List<GameObject> _fires = new List<GameObject>(2);
    
    public void SetPower(int power)
    {
        _power.text = ((FastBigNumber)power).MoneyFormat();
    }
    
    public void SetToLocal()
    {
        _power.text = ((FastBigNumber)Game.Storage.SaveData.Power).MoneyFormat();
        var info = CountryInfoProvider.GetInfo(Game.Storage.SaveData.CountryCode);
        _countryName.text = Game.Storage.SaveData.PlayerName;
        _flag.sprite = info.Flag;
        
        IsLocal = true;
        IsoCode = Game.Storage.SaveData.CountryCode;
        PvpManager.Instance.Clicker.SetHQ( PvpManager.Instance.LastSelfHqDamage );
        
        Logger.Error("SetToLocal: {0}; {1}", Color.green, IsoCode, PvpManager.Instance.LastSelfHqDamage);
        
        var buildingStates = Game.Storage.SaveData.BuildingStates;
        // Keys are the 1-based index padded to two digits: i = 0 reads "01" and i = 9 reads "10".
        // _buildings needs at least as many entries as BuildingStates.
        for (var i = 0; i < buildingStates.Count; i++)
        {
            var curLevel = buildingStates[(i + 1).ToString("00")].BuildingLevel;
            
            if (curLevel > 0)
            {
                var lvl = BuildingInfo.GetBaseLevelFromLevel( curLevel );
                
                _buildings[i].state.ClearTracks();

                // Base levels above 5 play lvl5_idle, so a base level of 7 looks like level 5.
                if (lvl <= 5)
                {
                    _buildings[i].state.SetAnimation(0, $"lvl{lvl}_idle", true);

                }
                else
                {
                    _buildings[i].state.SetAnimation(0, "lvl5_idle", true);
                }

                _buildings[i].timeScale = 1f;
                BuildingView.SetColor(_buildings[i], false);

                var fireDuration = buildingStates[(i + 1).ToString("00")].FiremanDuration;
                // A fire shows while the fireman started recently. With Now at 1000 and a duration
                // of 60, the cutoff is 940: a start at 950 shows fire and a start at 930 does not.
                var fireBeginTime = CoreExtensions.Now - fireDuration;
                if (buildingStates[(i + 1).ToString("00")].FiremanBeginWork > fireBeginTime)
                {
                    var go = Instantiate( Resources.Load<GameObject>( "Fire" ) );
                    go.name = "Fire";
                    var tr = go.transform;
                    tr.SetParent(_buildings[i].transform, false);
                    tr.localPosition = Vector3.down * 0.16f;
                    tr.localScale = Vector3.one;
                    var skelAnim = go.GetComponent<SkeletonAnimation>();
                    var vfxRenderer = skelAnim.GetComponent<Renderer>();
                    vfxRenderer.sortingLayerName = "MapBuildings";
                    // The fire sorts one step above its building on MapBuildings, so it draws on
                    // top.
                    vfxRenderer.sortingOrder = _buildings[i].GetComponent<Renderer>().sortingOrder + 1;
                    // Fire animations stop at lvl3, so a base level of 5 plays lvl3.
                    skelAnim.state.SetAnimation(0, $"lvl{Mathf.Min(lvl, 3)}", true);
                    
                    _fires.Add( go );
                }
            }
            else
            {
                _buildings[i].state.ClearTracks();
                // Index 7 is the one building with an unlit idle animation.
                if (i == 7)
                {
                    _buildings[i].state.SetAnimation(0, $"lvl1_idle_noLight", true);
                }
                else
                {
                    _buildings[i].state.SetAnimation(0, $"lvl1_idle", true);
                }
                // A timeScale of 0 freezes unbuilt buildings on their first frame.
                _buildings[i].timeScale = 0f;

                BuildingView.SetColor(_buildings[i], true);
            }
        }
    }

    public void SetToRemote(ServerResponsePvpRivalsRaw.Rival rival)
    {
        for (var i = 0; i < _fires.Count; i++)
        {
            Destroy( _fires[i] );
        }
        _fires.Clear();
        
        _power.text = ((FastBigNumber)rival.power).MoneyFormat();
        var info = CountryInfoProvider.GetInfo(rival.country);
        _countryName.text = rival.name;
        _flag.sprite = info.Flag;
        
        IsLocal = false;
        IsoCode = rival.country;
        // Within this method, a remote city always starts at HqStages.HQ100 instead of the saved
        // damage stage.
        PvpManager.Instance.Clicker.SetHQ( PvpClicker.HqStages.HQ100 );
        
        Logger.Error("SetToRemote: {0}; {1}", Color.green, IsoCode, 0);
        
        for (var i = 0; i < _buildings.Length; i++)
        {
            // The same capped power is used for every building, so they all show one level. Power
            // 250 is treated as 100, and power of 0 or less leaves every building frozen.
            var power = Mathf.Min(100, rival.power);
            
            if (power > 0)
            {
                var lvl = BuildingInfo.GetBaseLevelFromLevel(power);
                
                _buildings[i].state.ClearTracks();

                if (lvl <= 5)
                {
                    _buildings[i].state.SetAnimation(0, $"lvl{lvl}_idle", true);

                }
                else
                {
                    _buildings[i].state.SetAnimation(0, "lvl5_idle", true);
                }

                _buildings[i].timeScale = 1f;
                BuildingView.SetColor(_buildings[i], false);
            }
            else
            {
                _buildings[i].state.ClearTracks();
                if (i == 7)
                {
                    _buildings[i].state.SetAnimation(0, $"lvl1_idle_noLight", true);
                }
                else
                {
                    _buildings[i].state.SetAnimation(0, $"lvl1_idle", true);
                }
                _buildings[i].timeScale = 0f;

                BuildingView.SetColor(_buildings[i], true);
            }
        }
    }
}
