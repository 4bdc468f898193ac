/*
 * Drives the Spine animations of a moon base scene: base level transitions and idles, an upgrade
 * effect, and an endless ambient loop of a car and a spaceman crossing the view. SetState and
 * SetUpgrade play a one-shot transition, then loop an idle clip, unless forced straight to the
 * idle. CarAndSpaceman, started in Awake, waits while the level-0 base is still upgrading, then
 * picks random scenes. Whether the spaceman is out and where the car is parked live in static
 * fields, so a later instance resumes a half-finished scene.
 */
using System;
using System.Collections;
using DG.Tweening;
using Spine;
using Spine.Unity;
using UnityEngine;

public class MoonBaseAnimationController : MonoBehaviour
{
    [SerializeField]
    private SkeletonAnimation _skeletonUpgrade;
    [SerializeField]
    private MeshRenderer _rendererUpgrade;
    [Space]
    [SerializeField]
    private SkeletonAnimation _skeletonSpaceman;
    [SerializeField]
    private Transform _spaceman;
    [Space]
    [SerializeField]
    private SkeletonAnimation _skeletonCar;
    [SerializeField]
    private Transform _car;

    private RectTransform _transform;
    private SkeletonAnimation _skeleton;
    private MeshRenderer _renderer;

    private enum CarManType
    {
        CarOnly, SpaceManOnly, SpaceManExiting, SpaceManReturning
    }

    private static MoonBaseAnimationController _instance;
    public static MoonBaseAnimationController Instance
    {
        get { return _instance; }
    }

    private void Awake()
    {
        // Only the first instance initializes its fields and starts the ambient loop; later
        // instances return here untouched.
        if (_instance != null)
            return;

        _instance = this;
        _transform = GetComponent<RectTransform>();
        _skeleton = GetComponent<SkeletonAnimation>();
        _renderer = GetComponent<MeshRenderer>();
        // Kept hidden until SetState or a transition first chooses a clip.
        _renderer.enabled = false;

        StartCoroutine(CarAndSpaceman());
    }

    private Coroutine _upgradeBase;

    public void SetState(int lvl, bool force = false)
    {
        if (_upgradeBase != null)
            StopCoroutine(_upgradeBase);
        if (force)
        {
            var animationName = string.Format("lvl{0}_idle", lvl);
            _skeleton.state.ClearTracks();
            _skeleton.state.SetAnimation(0, animationName, true);
            _renderer.enabled = true;
            _skeleton.timeScale = 1f;
        }
        else
        {
            // A running routine is stopped above, so an older level does not set its idle later.
            _upgradeBase = StartCoroutine(UpgradeBase(lvl));
        }
    }

    private IEnumerator UpgradeBase(int lvl)
    {
        string animationName;
        if (lvl == 0)
        {
            animationName = string.Format("to_lvl{0}", lvl);
        }
        else
        {
            // The argument order is (lvl, lvl-1), so lvl 3 gives "lvl2_to_lvl3". Level 0 has no
            // predecessor and uses "to_lvl0".
            animationName = string.Format("lvl{1}_to_lvl{0}", lvl, lvl-1);
        }
        _skeleton.state.ClearTracks();
        var duration = _skeleton.state.SetAnimation(0, animationName, false).Animation.Duration;
        _renderer.enabled = true;
        _skeleton.timeScale = 1f;
        // Waits one frame less than the clip, so the idle starts about when the transition ends.
        yield return new WaitForSeconds(duration - Time.deltaTime);

        animationName = string.Format("lvl{0}_idle", lvl);
        _skeleton.state.ClearTracks();
        _skeleton.state.SetAnimation(0, animationName, true);
    }

    public void SetUpgrade(int lvl, bool force = false)
    {
        // -1 hides the effect and sets timeScale to 0 to pause it.
        if (lvl == -1)
        {
            _rendererUpgrade.enabled = false;
            _skeletonUpgrade.timeScale = 0f;
            return;
        }

        if (force)
        {
            var animationName = string.Format("Upgrade_lvl{0}_upgrade", UpgradeAnimIndex(lvl));
            _skeletonUpgrade.state.ClearTracks();
            _skeletonUpgrade.state.SetAnimation(0, animationName, true);
            _rendererUpgrade.enabled = true;
            _skeletonUpgrade.timeScale = 1f;
        }
        else
        {
            // Unlike SetState, this routine is not kept, so a later call does not stop one that is
            // already waiting.
            StartCoroutine(SetUpgradeRoutine(lvl));
        }
    }

    private IEnumerator SetUpgradeRoutine(int lvl)
    {
        var animationName = string.Format("Upgrade_lvl{0}_start", UpgradeAnimIndex(lvl));
        _skeletonUpgrade.state.ClearTracks();
        var duration = _skeletonUpgrade.state.SetAnimation(0, animationName, false).Animation.Duration;
        _rendererUpgrade.enabled = true;
        _skeletonUpgrade.timeScale = 1f;
        yield return new WaitForSeconds(duration - Time.deltaTime);

        animationName = string.Format("Upgrade_lvl{0}_upgrade", UpgradeAnimIndex(lvl));
        _skeletonUpgrade.state.ClearTracks();
        _skeletonUpgrade.state.SetAnimation(0, animationName, true);
    }

    /// <summary>
    /// Groups levels into three clip sets: 1 or below gives "01", 2 gives "2", and 3 and above give
    /// "345". For example, lvl 4 plays Upgrade_lvl345_start, then Upgrade_lvl345_upgrade.
    /// </summary>
    private static string UpgradeAnimIndex(int lvl)
    {
        if (lvl <= 1)
        {
            return "01";
        }
        else if (lvl == 2)
        {
            return "2";
        }
        return "345";
    }

    /// <summary>
    /// Static so they outlive this instance. A new controller that finds the spaceman out puts the
    /// parked car back and makes its first scene the return.
    /// </summary>
    private static bool _isSpacemanOut;
    private static float _carPosX;
    private static bool _carDir;
    private static bool _carType;
    private IEnumerator CarAndSpaceman()
    {
        yield return null;
        if (_isSpacemanOut)
        {
            SetCar();
        }
        do
        {
            yield return new WaitForSeconds(2f);
        } while (!string.IsNullOrEmpty(ServerApi.MoonInfo.@base.upgrading_until) && ServerApi.MoonInfo.@base.level == 0);
        while (true)
        {
            CarManType nextAnim;
            if (_isSpacemanOut)
            {
                nextAnim = CarManType.SpaceManReturning;
            }
            else
            {
                // Random.Range(0, 3) with ints excludes 3, so random picks are CarOnly,
                // SpaceManOnly or SpaceManExiting; SpaceManReturning only follows an exit.
                nextAnim = (CarManType) UnityEngine.Random.Range(0, 3);
            }
            switch (nextAnim)
            {
                case CarManType.CarOnly:
                    yield return StartCoroutine(Car(UnityEngine.Random.value >= 0.5f));
                    break;
                case CarManType.SpaceManOnly:
                    yield return StartCoroutine(Spaceman(UnityEngine.Random.value >= 0.5f));
                    break;
                case CarManType.SpaceManExiting:
                    _carDir = UnityEngine.Random.value >= 0.5f;
                    _carType = UnityEngine.Random.value >= 0.5f;
                    // The car stops at a random x within ±400 and stays parked there. Its
                    // direction and skin are kept for its later departure.
                    _carPosX = UnityEngine.Random.Range(-400f, 400f);
                    yield return StartCoroutine(CarFromTo(_carDir, _carType, _carDir? -1000f : 1000f, _carPosX));
                    _isSpacemanOut = true;
                    yield return new WaitForSeconds(0.5f);
                    var isFromLeft = UnityEngine.Random.value >= 0.5f;
                    // The spaceman walks from the car to ±800. For example, isFromLeft true walks
                    // from the car's x toward 800.
                    yield return StartCoroutine(SpacemanFromTo(isFromLeft, _carPosX, isFromLeft ? 800f : -800f));
                    break;
                case CarManType.SpaceManReturning:
                    var isFromLeftR = UnityEngine.Random.value >= 0.5f;
                    yield return StartCoroutine(SpacemanFromTo(isFromLeftR, isFromLeftR ? -800f : 800f, _carPosX));
                    // Moves the spaceman back to -800 once he reaches the car.
                    _spaceman.localPosition = new Vector3(-800f, _spaceman.localPosition.y);
                    _isSpacemanOut = false;
                    yield return new WaitForSeconds(0.5f);
                    // The car finishes its trip toward the side it was heading: one that came from
                    // -1000 continues to 1000.
                    yield return StartCoroutine(CarFromTo(_carDir, _carType, _carPosX, _carDir ? 1000f : -1000f));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Random pause of 2 to 15 seconds between scenes.
            yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 15f));
        }
    }

    private void SetCar()
    {
        var car = _carType ? "Car1" : "Car2";
        if (_carDir)
        {
            // A negative x scale mirrors the car for the left-to-right direction. SetCar repeats
            // CarFromTo's setup without starting a tween.
            _car.localScale = new Vector3(-87, 87, 87);
        }
        else
        {
            _car.localScale = new Vector3(87, 87, 87);
        }
        _car.localPosition = new Vector3(_carPosX, _car.localPosition.y);
        _skeletonCar.state.SetAnimation(0, car, true);
    }

    private IEnumerator CarFromTo(bool fromLeft, bool carType, float from, float to)
    {
        string car = carType ? "Car1" : "Car2";
        if (fromLeft)
        {
            _car.localScale = new Vector3(-87, 87, 87);
        }
        else
        {
            _car.localScale = new Vector3(87, 87, 87);
        }
        _car.localPosition = new Vector3(from, _car.localPosition.y);
        _skeletonCar.state.SetAnimation(0, car, true);
        // Speed-based tween at 150 units per second. Example: -1000 to 200 is 1200 units, taking 8
        // seconds.
        var tweener = _car.DOLocalMoveX(to, 150f).SetEase(Ease.Linear).SetSpeedBased();
        // Checked every half second, so the coroutine can end up to 0.5 s after the car arrives.
        while (tweener.IsPlaying())
        {
            yield return new WaitForSeconds(0.5f);
        }
    }

    private IEnumerator SpacemanFromTo(bool fromLeft, float from, float to)
    {
        // Direction picks the walk clip instead of mirroring the scale as the car does.
        string walk = fromLeft ? "Walk1" : "Walk2";
        _spaceman.localPosition = new Vector3(from, _spaceman.localPosition.y);
        _skeletonSpaceman.state.SetAnimation(0, walk, true);
        // At 64 units per second, a full -800 to 800 crossing takes 25 seconds.
        var tweener = _spaceman.DOLocalMoveX(to, 64f).SetEase(Ease.Linear).SetSpeedBased();
        while (tweener.IsPlaying())
        {
            yield return new WaitForSeconds(0.5f);
        }
    }

    private IEnumerator Car(bool fromLeft)
    {
        // The skin is chosen independently of the direction.
        var car = UnityEngine.Random.value >= 0.5f ? "Car1" : "Car2";
        Tweener tweener;
        if (fromLeft)
        {
            _car.localPosition = new Vector3(-1000f, _car.localPosition.y);
            _car.localScale = new Vector3(-87, 87, 87);
            _skeletonCar.state.SetAnimation(0, car, true);
            tweener = _car.DOLocalMoveX(1000f, 150f).SetEase(Ease.Linear).SetSpeedBased();
        }
        else
        {
            _car.localPosition = new Vector3(1000f, _car.localPosition.y);
            _car.localScale = new Vector3(87, 87, 87);
            _skeletonCar.state.SetAnimation(0, car, true);
            tweener = _car.DOLocalMoveX(-1000f, 150f).SetEase(Ease.Linear).SetSpeedBased();
        }
        while (tweener.IsPlaying())
        {
            yield return new WaitForSeconds(0.5f);
        }
    }

    private IEnumerator Spaceman(bool fromLeft)
    {
        string walk = fromLeft ? "Walk1" : "Walk2";
        Tweener tweener;
        if (fromLeft)
        {
            _spaceman.localPosition = new Vector3(-800f, _spaceman.localPosition.y);
            _skeletonSpaceman.state.SetAnimation(0, walk, true);
            tweener = _spaceman.DOLocalMoveX(800f, 64f).SetEase(Ease.Linear).SetSpeedBased();
        }
        else
        {
            _spaceman.localPosition = new Vector3(800f, _spaceman.localPosition.y);
            _skeletonSpaceman.state.SetAnimation(0, walk, true);
            tweener = _spaceman.DOLocalMoveX(-800f, 64f).SetEase(Ease.Linear).SetSpeedBased();
        }
        while (tweener.IsPlaying())
        {
            yield return new WaitForSeconds(0.5f);
        }
    }
}
