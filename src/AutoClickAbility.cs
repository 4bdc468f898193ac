/*
 * Runs an auto-clicker while the ability is active. OnUse shows the clicker object and starts a
 * coroutine that taps random points inside a screen region at a steady rate. Start fills in that
 * region's world-space corners one frame after the object starts. Each tap goes to the boss when
 * it is active and to Game.Tap otherwise. OnEndUse hides the clicker and stops every coroutine on
 * this component, which ends the loop.
 */
using System.Collections;
using I2.Loc;
using UnityEngine;

public class AutoClickAbility : SuperAbility
{
    [SerializeField]
    private GameObject _clicker;
    [SerializeField]
    private RectTransform _autoclickRegion;

    /// <summary>
    /// World-space corners of _autoclickRegion, set by Start. Random tap positions are drawn
    /// between them.
    /// </summary>
    private Vector2 _min;
    private Vector2 _max;

    public override int AbilityId
    {
        get { return 2; }
    }

    protected override float CooldownTechBonus
    {
        get { return TechCardManager.CooldownAutoClickTimeBonus; }
    }

    public override string Profit(int level)
    {
        return string.Format(LocalizationManager.GetTermTranslation("SuperAbility/ClicksPerSec"),
            Provider.GetParameter(level) * TechCardManager.TapsAbilityAutoClickBonus);
    }

    protected override void Init()
    {
        Provider = new FileAbilityInfoProvider("Abilities/Auto click");
    }

    protected override void OnUse()
    {
        _clicker.SetActive(true);
        StartCoroutine(Clicker());
    }

    protected override void OnEndUse()
    {
        base.OnEndUse();
        _clicker.SetActive(false);
        // This also stops Clicker's endless loop, which has no exit of its own.
        StopAllCoroutines();
    }

    IEnumerator Clicker()
    {
        // When the level loaded less than 11 seconds ago, the first tap is delayed by one second.
        if (Time.timeSinceLevelLoad < 11f)
        {
            yield return new WaitForSeconds(1);
        }


        int cps = Provider.GetParameter(Level);
        // The rate is the level parameter times the tech bonus, truncated. For example, 5 × 1.5 =
        // 7.5 becomes 7 clicks per second, so delta is about 0.143 s.
        cps = (int)(cps*TechCardManager.TapsAbilityAutoClickBonus);
        float delta = 1 / (float)cps;
        while (true)
        {
            var locPos = Vector2.zero;
            locPos.x = Random.Range(_min.x, _max.x);
            locPos.y = Random.Range(_min.y, _max.y);
      

            // The boss check runs on every tap, so taps switch target as soon as a boss appears or
            // leaves.
            if (Game.Instance.Boss.Active)
            {
                Game.Instance.Boss.OnClick(locPos);
            }
            else
            {
                Game.Instance.Tap(locPos, true);
            }
            yield return new WaitForSeconds(delta);
        }
    }

	IEnumerator Start ()
	{
        // Waits one frame before reading the rect, so the corners come from the region after its
        // first frame of layout.
        yield return null;
        Vector2 corner = new Vector2(_autoclickRegion.rect.xMin, _autoclickRegion.rect.yMin);
        _min = _autoclickRegion.TransformPoint(corner);
        corner = new Vector2(_autoclickRegion.rect.xMax, _autoclickRegion.rect.yMax);
        _max = _autoclickRegion.TransformPoint(corner);
	}
}
