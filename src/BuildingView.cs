/*
 * Shows the selected building in a render-texture area, slides buildings in and out when the
 * selection changes, and plays the upgrade effects. Game.Instance supplies the BuildingInfo
 * objects. CreateBuilding reuses each one's cached transform, sets its idle or greyed pose and
 * places it off to one side. AnimateBuildings then tweens the new and old transforms and swaps
 * _currentBuilding when the tweens finish. EventManager.BuildingUpgraded starts one of two upgrade
 * coroutines. The _animating flag is shared by the slide tweens, the button callbacks and
 * SelectNewBuilding, and it blocks new changes while a slide runs.
 */
using DG.Tweening;
using I2.Loc;
using JetBrains.Annotations;
using System.Collections;
using UnityEngine;
using Spine.Unity;
using UnityEngine.UI;

public class BuildingView : MonoBehaviour
{
    #region _SyncWithGame_

    // -1 prev
    // 0 active
    // 1 next

    public const float BaseBuildingChangeTime = 0.5f;

    /// <summary>
    /// The value is multiplied by the parent width to get a horizontal offset, so Prev and Next sit
    /// one scaled width either side of centre.
    /// </summary>
    public enum BuildingPosition
    {
        Prev = -1,
        Active = 0,
        Next = 1
    }

    #endregion

    #region _Variables_

    [SerializeField] private RectTransform _template;

    /// <summary>
    /// _parent's sizeDelta.x sets how far buildings are placed and slid.
    /// </summary>
    private RectTransform _transform;
    private RectTransform _parent;

    [SerializeField] private Transform _prefabParent;

    [SerializeField] private SkeletonAnimation _upgradeFlash;

    [SerializeField] private RawImage _renderImage;
    [SerializeField] private Camera _renderCamera;

    [SerializeField] private ParticleSystem _shards;
    /// <summary>
    /// The building at the Active slot; it is replaced only when a slide finishes or a forced
    /// change runs.
    /// </summary>
    private Transform _currentBuilding;

    /// <summary>
    /// Set by AnimateBuilding and cleared when its tween completes; while true, selection and
    /// button presses are ignored.
    /// </summary>
    private bool _animating;

    /// <summary>
    /// Kept so that a slide or a new CreateBuilding can stop an upgrade animation still in
    /// progress.
    /// </summary>
    private Coroutine _upgradeBuildingCoroutine;

    #endregion

    #region _Properties_

    public static bool LockBuildingChange;

    /// <summary>
    /// Pixel size measured between the BL and TR markers in Start; it stays zero until then.
    /// </summary>
    public Vector2 AreaSize { get; private set; }

    private Transform _renderCameraRoot;

    public Transform RenderCameraRoot
    {
        get
        {
            if (_renderCameraRoot == null)
                _renderCameraRoot = _renderCamera.transform.parent;
            return _renderCameraRoot;
        }
    }

    public RectTransform Parent
    {
        get
        {
            return _parent;
        }
    }

    public Canvas Canvas { get; private set; }

    public bool Animating
    {
        get
        {
            return _animating;
        }
    }

    public Transform CurrentBuilding
    {
        get
        {
            return _currentBuilding;
        }
    }

    private Transform[] _neighbors;

    #endregion

    #region Mono

    /// <summary>
    /// Current slide duration, lowered by RecalcTime for fast swipes.
    /// </summary>
    public float BuildingChangeTime = BaseBuildingChangeTime;

    public void Awake()
    {
        // A non-null _parent means setup already ran, so repeated calls do nothing and the event
        // is not subscribed twice.
        if (_parent != null)
            return;

        _transform = transform as RectTransform;
        _parent = _transform.parent as RectTransform;

        Canvas = _parent.GetComponentInParent<Canvas>();

        _template.gameObject.SetActive(false);
        // Unsubscribed in OnDestroy so a destroyed view does not receive upgrade events.
        EventManager.BuildingUpgraded += GameOnBuildingUpgraded;


    }

    private void OnDestroy()
    {
        EventManager.BuildingUpgraded -= GameOnBuildingUpgraded;
    }

    public void Shake()
    {
        // Horizontal-only shake for 2 seconds with strength 0.03, vibrato 20 and randomness 50.
        _currentBuilding.DOShakePosition(2f, new Vector3(0.03f, 0f), 20, 50f).SetEase(Ease.OutSine);
    }

    private void GameOnBuildingUpgraded(BuildingInfo buildingInfo, bool upgradedNow)
    {
        _animating = false;
        // upgradedNow chooses the full rebuild animation; otherwise only the flash overlay plays.
        if (upgradedNow)
            _upgradeBuildingCoroutine = StartCoroutine(UpgradeBuilding());
        else
            StartCoroutine(UpgradeBuildingInBase());
    }

    /// <summary>
    /// Shows the flash, plays its "lvl1" animation once and hides the flash after that animation's
    /// duration.
    /// </summary>
    private IEnumerator UpgradeBuildingInBase()
    {
        _upgradeFlash.gameObject.SetActive(true);

        _upgradeFlash.state.ClearTracks();
        _upgradeFlash.state.SetAnimation(0, "lvl" + 1, false);

        yield return new WaitForSeconds(_upgradeFlash.state.GetCurrent(0).Animation.Duration);

        _upgradeFlash.gameObject.SetActive(false);
    }

    private IEnumerator UpgradeBuilding()
    {
        Renderer ren = _currentBuilding.GetComponent<Renderer>();

        // A from value of -1 keeps the current alpha and fades to 0 over 0.5 s with no delay; the
        // wait below lets the fade finish before the swap.
        Fade(_currentBuilding.GetComponent<SkeletonAnimation>().skeletonDataAsset, -1f, 0f, 0.5f, 0f);

        yield return new WaitForSeconds(BaseBuildingChangeTime);


        BuildingInfo buildingInfo = Game.Instance.BuildingCurrent();
        if (_currentBuilding.GetComponent<SkeletonAnimation>() == null)
        {
            Destroy(_currentBuilding.gameObject);
            _currentBuilding = CreateBuilding(buildingInfo, BuildingPosition.Active);
        }
        int level = buildingInfo.BaseLevel;
        // Level 1 gives "to lvl1"; level 3 gives "lvl2 to lvl3", because {1} is level - 1 and {0}
        // is level.
        var animName = ((level == 1) ? string.Format("to lvl{0}", level) : string.Format("lvl{1} to lvl{0}", level, level - 1));

        ren = _currentBuilding.GetComponent<Renderer>();


        Shake();

        // The shard burst is placed at the origin of the render camera's root and destroyed after
        // 3 s.
        ParticleSystem shards = GameObject.Instantiate<ParticleSystem>(_shards);
        shards.transform.SetParent(_renderCamera.transform.root);
        shards.transform.localPosition = Vector3.zero;
        Destroy(shards.gameObject, 3f);

        SkeletonAnimation anim = _currentBuilding.GetComponent<SkeletonAnimation>();

        if (anim != null)
        {
            if (buildingInfo.Level == 1)
            {
                var lockTransform = buildingInfo.CachedLock.transform;
                var lockSprite = buildingInfo.CachedLock.GetComponent<SpriteRenderer>();
                // DOKill(true) completes earlier lock tweens first, so lockScale below is read at
                // their end value.
                lockSprite.DOKill(true);
                lockTransform.DOKill(true);
                var lockScale = buildingInfo.CachedLock.transform.localScale;
                // The lock grows to 3x over 1 s while its alpha falls to 0 over 0.8 s; on
                // completion it is hidden and its position, scale and colour are reset for reuse.
                lockTransform.DOScale(lockTransform.localScale * 3f, 1f).OnComplete(() =>
                {
                    buildingInfo.CachedLock.SetActive(false);
                    buildingInfo.CachedLock.transform.localPosition = Vector3.up;
                    buildingInfo.CachedLock.transform.localScale = lockScale;
                    lockSprite.color = Color.white;
                });
                DOTween.ToAlpha(() => lockSprite.color, c => lockSprite.color = c, 0f, 0.8f).SetEase(Ease.OutCubic);
            }
            else
            {
                // At other levels the lock is reset at once with unit scale instead of animating.
                buildingInfo.CachedLock.SetActive(false);
                buildingInfo.CachedLock.transform.localPosition = Vector3.up;
                buildingInfo.CachedLock.transform.localScale = Vector3.one;
                var lockSprite = buildingInfo.CachedLock.GetComponent<SpriteRenderer>();
                lockSprite.color = Color.white;
            }

            
            anim.timeScale = 1f;
            SetColor(anim, false);

            float duration = 0f;
            // Transition clips are played only up to level 5; above that, duration stays 0 and the
            // idle clip is not changed.
            if (level <= 5)
            {

                anim.state.ClearTracks();
                duration = anim.state.SetAnimation(0, animName, false).Animation.Duration;
            }


            // Sets alpha to 0 at once, then fades to 0.2 over 5 s after Fade's default 10 s delay.
            Fade(anim.skeletonDataAsset, 0f, 0.2f, 5f);

            // Waits one frame less than the clip, then switches to the looping idle clip.
            yield return new WaitForSeconds(duration - Time.deltaTime);


            animName = string.Format("lvl{0}_idle", level);

            if (level <= 5)
            {
                anim.state.ClearTracks();
                anim.state.SetAnimation(0, animName, true);
            }
        }
        yield return new WaitForSeconds(BaseBuildingChangeTime);

    }

    /// <summary>
    /// Runs after Awake, creates the active building and announces it. It then reads the marker
    /// positions one frame later and sizes the render texture from them. For example, markers at x
    /// 100 and 740 give a width of 640. The texture has a 16-bit depth buffer in ARGB32 format and
    /// is shared by the camera and the RawImage.
    /// </summary>
    IEnumerator Start()
    {
        _currentBuilding = CreateBuilding(Game.Instance.BuildingCurrent(), BuildingPosition.Active);
        EventManager.OnBuildingChanged();
        yield return null;

        RectTransform bl = _renderImage.transform.FindChild("BL").GetComponent<RectTransform>();
        RectTransform tr = _renderImage.transform.FindChild("TR").GetComponent<RectTransform>();
        var height = (int)Mathf.Abs(tr.position.y - bl.position.y);
        var width = (int)Mathf.Abs(tr.position.x - bl.position.x);

        RenderTexture renderTexture = new RenderTexture(width, height, 16, RenderTextureFormat.ARGB32);
        _renderImage.texture = renderTexture;
        _renderCamera.targetTexture = renderTexture;
        _renderImage.enabled = true;


        AreaSize = new Vector2(width, height);
    }

    #endregion

    #region _Methods_

    /// <summary>
    /// The array order is Next, Prev, then the current building; CreateBuilding has already placed
    /// the first two at their offsets.
    /// </summary>
    public Transform[] PrepareNeighbors()
    {
        _neighbors = new Transform[3];
        _neighbors[0] = CreateBuilding(Game.Instance.PickBuildingNext(), BuildingPosition.Next);
        _neighbors[1] = CreateBuilding(Game.Instance.PickBuildingPrev(), BuildingPosition.Prev);
        _neighbors[2] = _currentBuilding;
        return _neighbors;
    }

    /// <summary>
    /// Picks the side the new building enters from. A jump across the ends of the list counts as a
    /// wrap. With 5 buildings, going from last 4 to cur 0 gives a difference of 4 = Length - 1, so
    /// the result is Next. Otherwise a higher index means Next.
    /// </summary>
    public void SelectNewBuilding(int last)
    {
        if (Animating)
            return;

        BuildingPosition pos;
        int cur = Game.Instance.CurrentBuildingIndex;
        if (Mathf.Abs(cur - last) == Game.Instance.BuildingInfos.Length - 1)
        {
            pos = cur == 0 ? BuildingPosition.Next : BuildingPosition.Prev;
        }
        else
        {
            pos = cur > last ? BuildingPosition.Next : BuildingPosition.Prev;
        }
        Transform newBuilding = CreateBuilding(Game.Instance.BuildingCurrent(), pos);
        AnimateBuildings(newBuilding, pos);
    }

    public void ForceChangeBuilding()
    {
        if (Animating)
            return;

        StartCoroutine(ForceChange());
    }

    /// <summary>
    /// Swaps without a slide. It creates the building at Next, announces the change and waits a
    /// frame. Then it hides the old building and centres the new one.
    /// </summary>
    private IEnumerator ForceChange()
    {
        var pos = BuildingPosition.Next;
        Transform newBuilding = CreateBuilding(Game.Instance.BuildingCurrent(), pos);
        EventManager.OnBuildingChanged();
        yield return null;
        Game.Instance.Fireman.Hide(_currentBuilding);
        // CreateBuilding returns the BuildingInfo's cached transform, so re-selecting the same
        // building yields the same object, and that object must not be disabled.
        if (newBuilding != _currentBuilding)
        {
            _currentBuilding.gameObject.SetActive(false);
            _currentBuilding.SetParent(null);
            _currentBuilding = newBuilding;
        }
        newBuilding.localPosition = Vector3.zero;
        _animating = false;
    }

    /// <summary>
    /// Replaces the reference without animation, cleanup or parenting changes.
    /// </summary>
    public void SetCurrentNeighbor(Transform neighbor)
    {
        _currentBuilding = neighbor;
    }

    #endregion

    #region _ButtonCallbacks_

    [UsedImplicitly]
    public void OnNextBuildingPressed()
    {
        if (Animating)
            return;

        Game.Instance.BuildingNext();
    }

    [UsedImplicitly]
    public void OnPrevBuildingPressed()
    {
        if (Animating)
            return;
        Game.Instance.BuildingPrev();
    }

    #endregion

    /// <summary>
    /// Stops any upgrade animation and slides the new building to centre and the old one out.
    /// Because the sign is flipped in AnimateBuilding, a building entering from Next pushes the old
    /// one left. The old building is switched off and unparented only when its tween completes.
    /// </summary>
    private void AnimateBuildings(Transform newBuilding, BuildingPosition position)
    {
        if (_upgradeBuildingCoroutine != null)
            StopCoroutine(_upgradeBuildingCoroutine);

        EventManager.OnBuildingChanged();
        AnimateBuilding(newBuilding, BuildingPosition.Active);
        AnimateBuilding(_currentBuilding, position, delegate
        {
            Game.Instance.Fireman.Hide(_currentBuilding);
            _currentBuilding.GetComponent<SwitchoffDelayed>().SwitchOff();
            _currentBuilding.SetParent(null);
            _currentBuilding = newBuilding;
            _animating = false;
        });
    }

    /// <summary>
    /// marker is the speed that covers the parent width in the base time. With width 1000, marker
    /// is 2000; a speed of 4000 gives 0.5 / 2 = 0.25 s.
    /// </summary>
    public void RecalcTime(float speed, float elapsed)
    {
        float marker = _parent.sizeDelta.x / BuildingView.BaseBuildingChangeTime;
        if(speed>marker)
        {
            BuildingChangeTime = BaseBuildingChangeTime / (speed / marker);
        }
        else
        {
            BuildingChangeTime = BaseBuildingChangeTime;
        }
    }

    /// <summary>
    /// The target x is -(position * width) / 100 * 1.15, so with width 1000, Next moves to -11.5.
    /// DOKill stops any earlier move on the same transform first.
    /// </summary>
    public void AnimateBuilding(Transform building, BuildingPosition position, TweenCallback onComplete = null)
    {
        _animating = true;
        building.DOKill();
        building.DOLocalMove(Vector3.left * ((int)position * _parent.sizeDelta.x) / 100f * 1.15f, BuildingChangeTime).SetEase(Ease.InQuad)
        .OnComplete(() =>
        {
            _animating = false;
            if (onComplete != null)
                onComplete();
        });
    }

    private Transform CreateBuilding(BuildingInfo building, BuildingPosition position)
    {
        // Each BuildingInfo owns one cached transform, so this reuses and reparents that object
        // rather than instantiating a new one.
        Transform result = building.CachedLevelAnimationTransform;

        result.SetParent(_prefabParent);
        Game.Instance.Fireman.Init(building, result);
        SkeletonAnimation skeletonAnimation = result.GetComponent<SkeletonAnimation>();
        // Unlocked buildings loop their level's idle clip, capped at lvl5, in colour at normal
        // speed.
        if(building.Level > 0)
        {
            int level = building.BaseLevel;

            skeletonAnimation.state.ClearTracks();
            if (level <= 5)
            {
                skeletonAnimation.state.SetAnimation(0, string.Format("lvl{0}_idle", level), true);
            }
            else
            {
                skeletonAnimation.state.SetAnimation(0, string.Format("lvl{0}_idle", 5), true);
            }



            skeletonAnimation.timeScale = 1f;
            SetColor(skeletonAnimation, false);
        }
        else
        {
           

            // Locked buildings show a frozen lvl1 idle pose, greyed through the GRAY_ON keyword,
            // with the lock shown below.
            skeletonAnimation.state.ClearTracks();
            
            if(building.Idx == 8)
            {
                skeletonAnimation.state.SetAnimation(0, string.Format("lvl{0}_idle_noLight", 1), true);
            }
            else
            {
                skeletonAnimation.state.SetAnimation(0, string.Format("lvl{0}_idle", 1), true);
            }
            
            skeletonAnimation.timeScale = 0f;
            SetColor(skeletonAnimation, true);

        }

        // The start offset is (position * width) / 100 * 1.2 to the right, so Prev with width 1000
        // starts at -12.
        result.localPosition = Vector2.right * ((int)position * _parent.sizeDelta.x) / 100f * 1.2f;
        result.localScale = Vector3.one;
        result.name = LocalizationManager.GetTermTranslation(building.BuildingName);
        result.gameObject.SetActive(true);
        result.GetComponent<SwitchoffDelayed>().OnDisable();
        if(_upgradeBuildingCoroutine != null)
            StopCoroutine(_upgradeBuildingCoroutine);

        building.CachedLock.SetActive(building.Level == 0);

        // Sets alpha to 0, then fades to 0.2 over 3 s after the default 10 s delay.
        Fade(skeletonAnimation.skeletonDataAsset, 0f, 0.2f, 3f);



        return result;
    }

    /// <summary>
    /// Tweens the colour alpha of every material in the data asset's first atlas. Other tweens on
    /// those materials are killed first, and a negative from keeps the current alpha.
    /// </summary>
    private void Fade(SkeletonDataAsset dataAsset, float from, float to, float duration, float delay = 10f)
    {
        if (dataAsset == null)
            return;

        for(int i = 0; i < dataAsset.atlasAssets[0].materials.Length; i++)
        {
            Material material = dataAsset.atlasAssets[0].materials[i];

            material.DOKill();

            if (from >= 0f)
                material.color = new Color(1f, 1f, 1f, from);
            
            material.DOFade(to, duration).SetDelay(delay);
        }

    }

    // gray = true
    public static void SetColor(SkeletonAnimation renderer, bool gray)
    {
        if (renderer == null)
            return;

        // Toggles GRAY_ON on each material of the first atlas; a null renderer is ignored.
        for (int i = 0; i < renderer.skeletonDataAsset.atlasAssets[0].materials.Length; i++)
        {
            if (gray)
            {
                renderer.skeletonDataAsset.atlasAssets[0].materials[i].EnableKeyword("GRAY_ON");
            }
            else
            {
                renderer.skeletonDataAsset.atlasAssets[0].materials[i].DisableKeyword("GRAY_ON");
            }
        }

    }
}
