/*
 * Drives a Spine character on a UI canvas that runs along the bottom of the screen and catches
 * falling drops. Drops are registered in a static queue. The idle loop polls that queue and hands
 * over to the catch routine, which picks a drop, steps toward it if needed, then plays a jump
 * whose Spine events collect nearby drops around a chosen anchor. When 45 or more drops pile up
 * and the cooldown has passed, the character walks off-screen while a sweeping object gathers the
 * drops, then walks back. Most entry points stop every coroutine on this component before starting
 * their own, so state moves between routines through the shared flags. Resurrection plays a
 * special animation and later offers a Facebook or VK share dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static com.playGenesis.VkUnityPlugin.VkApi;
using DG.Tweening;
using EZ_Pooling;
using Facebook.Unity;
using I2.Loc;
using JetBrains.Annotations;
using Spine.Unity;
using UnityEngine;
using Random = UnityEngine.Random;

public class MainCharacterAnimationController : MonoBehaviour
{
    /// <summary>
    /// Pairs a queued drop's RectTransform with its DropItem, which is looked up once when the drop
    /// is queued.
    /// </summary>
    private class QueueItem
    {
        public RectTransform Rect;
        public DropItem DropItem;
    }

    /// <summary>
    /// Distance in anchored units around the current catch anchor within which the event handler
    /// collects drops.
    /// </summary>
    private const float Radius = 120f;
    /// <summary>
    /// Horizontal offset beyond which a left or right animation variant is chosen instead of the
    /// centered one.
    /// </summary>
    private const float xMin = 80f;
    /// <summary>
    /// The smallest horizontal offset at which a middle-height drop gets a middle animation; closer
    /// middle-height drops are not jumped for.
    /// </summary>
    private const float xMinMiddle = 65;
    /// <summary>
    /// A horizontal gap larger than this makes the character step toward the drop before jumping.
    /// </summary>
    private const float xMax = 250;
    /// <summary>
    /// yDown, yMin and yMax split heights into bands: below yDown is a low catch, yDown to yMin is
    /// middle, above yMin is high, and yMax and above is out of reach.
    /// </summary>
    private const float yDown = 118f;
    private const float yMin = 268f;
    private const float yMax = 478;
    /// <summary>
    /// The sweeping object used by the massive collection; its first child is the point that drops
    /// are pulled toward.
    /// </summary>
    [SerializeField] private RectTransform _massiveRect;
    private RectTransform _massiveRectTarget;

    private GameObject _massiveObject;

    [SerializeField]
    [SpineAnimation("", dataField = "_skeletonData")]
    private string[] _animsIdle;

    [SerializeField]
    [SpineAnimation("", dataField = "_skeletonData")]
    private string _animJump;

    [SerializeField]
    [SpineAnimation("", dataField = "_skeletonData")]
    private string _animMoneyDown;

    [SerializeField]
    [SpineAnimation("", dataField = "_skeletonData")]
    private string _animMoneyDownLeft;

    [SerializeField]
    [SpineAnimation("", dataField = "_skeletonData")]
    private string _animMoneyDownRight;

    [SerializeField]
    [SpineAnimation("", dataField = "_skeletonData")]
    private string _animMoneyMiddle;

    [SerializeField]
    [SpineAnimation("", dataField = "_skeletonData")]
    private string _animMoneyMiddleRight;

    [SerializeField]
    [SpineAnimation("", dataField = "_skeletonData")]
    private string _animMoneyMiddleNet;

    [SerializeField]
    [SpineAnimation("", dataField = "_skeletonData")]
    private string _animMoneyMiddleNetRight;

    [SerializeField]
    [SpineAnimation("", dataField = "_skeletonData")]
    private string _animMoneyUp;

    [SerializeField]
    [SpineAnimation("", dataField = "_skeletonData")]
    private string _animMoneyUpNet;

    [SerializeField]
    [SpineAnimation("", dataField = "_skeletonData")]
    private string _animMoneyDiagNet;

    [SerializeField]
    [SpineAnimation("", dataField = "_skeletonData")]
    private string _animMoneyDiagNetRight;

    [SerializeField]
    [SpineAnimation("", dataField = "_skeletonData")]
    private string _animStepStartLeft;

    [SerializeField]
    [SpineAnimation("", dataField = "_skeletonData")]
    private string _animStepEndLeft;

    [SerializeField]
    [SpineAnimation("", dataField = "_skeletonData")]
    private string _animStepEndLeftHarvestJump;

    [SerializeField]
    [SpineAnimation("", dataField = "_skeletonData")]
    private string _animStepEndLeftHarvestMiddle;

    [SerializeField]
    [SpineAnimation("", dataField = "_skeletonData")]
    private string _animStepStartRight;

    [SerializeField]
    [SpineAnimation("", dataField = "_skeletonData")]
    private string _animStepEndRight;

    [SerializeField]
    [SpineAnimation("", dataField = "_skeletonData")]
    private string _animStepEndRightHarvestJump;

    [SerializeField]
    [SpineAnimation("", dataField = "_skeletonData")]
    private string _animStepEndRightHarvestMiddle;

    [SerializeField]
    [SpineAnimation("", dataField = "_skeletonData")]
    private string[] _animGold;

    [SerializeField]
    private RectTransform _anchorUpLeft;

    [SerializeField]
    private RectTransform _anchorUpCenter;

    [SerializeField]
    private RectTransform _anchorUpRight;

    [SerializeField]
    private RectTransform _anchorMiddleLeft;

    [SerializeField]
    private RectTransform _anchorMiddleCenter;

    [SerializeField]
    private RectTransform _anchorMiddleRight;

    [SerializeField]
    private RectTransform _anchorMiddleLeft2;

    [SerializeField]
    private RectTransform _anchorMiddleRight2;

    [SerializeField]
    private RectTransform _anchorDownLeft;

    [SerializeField]
    private RectTransform _anchorDownRight;

    // Inspector
    [SerializeField]
    private SkeletonDataAsset _skeletonData;

    /// <summary>
    /// Set by the first Awake only. Every static member reaches the scene object through it, so
    /// they need that Awake to have run.
    /// </summary>
    private static MainCharacterAnimationController _instance;
    private SkeletonGraphic _skeleton;
    private RectTransform _transform;
    /// <summary>
    /// These flags let AddBucksToQueue and PlayWorkaholic know which routine owns the character
    /// without inspecting coroutines.
    /// </summary>
    private bool _catchIsRunning;
    private bool _workaholicIsRunning;
    private bool _massiveIsRunning;
    /// <summary>
    /// Realtime before which a massive sweep may not start; MassiveRoutine sets it to 20 s after it
    /// finishes.
    /// </summary>
    private float _massiveTimeout;
    /// <summary>
    /// Static, so queued drops are shared by all callers; OnDestroy empties it.
    /// </summary>
    private static List<QueueItem> _buks = new List<QueueItem>(20);
    private bool _outside;

    public static bool Outside
    {
        get { return _instance._outside; }
    }

    /// <summary>
    /// Anchor chosen by the latest catch animation; the Spine event handler measures catch distance
    /// from it.
    /// </summary>
    private RectTransform _srcPos;

    public static void AddBucksToQueue(RectTransform rect)
    {
        // While a boss is active drops are not queued at all.
        if (Game.Instance.Boss.Active)
        {
            return;
        }
        _buks.Add(new QueueItem() {Rect = rect, DropItem = rect.GetComponent<DropItem>()});

        // During the workaholic or massive routines drops only accumulate, and the massive sweep
        // or the next catch picks them up.
        if (_instance._workaholicIsRunning)
        {
            return;
        }

        if (_instance._massiveIsRunning)
        {
            return;
        }

        // For example, when the 45th drop arrives after the cooldown, with no boss and no fireman,
        // the massive sweep starts instead of a normal catch.
        if (_buks.Count >= 45)
        {
            if (_instance._massiveTimeout < Time.realtimeSinceStartup)
            {
                if (!Game.Instance.Boss.Active && !Game.Instance.Fireman.isActiveAndEnabled)
                {
                    _instance.PlayMassive();
                    return;
                }

            }

        }

        // A running catch loop picks up new drops by itself when it restarts, so nothing more is
        // started here.
        if (_instance._catchIsRunning)
        {
            return;
        }

        _instance._massiveIsRunning = false;
        _instance.StopAllCoroutines();
        _instance.StartCoroutine(_instance.CatchMoney());
    }

    /// <summary>
    /// Does nothing unless a boss is active or force is set. It despawns every pooled rect that
    /// still exists, then empties the queue.
    /// </summary>
    public static void CleanBuks(bool force = false)
    {
        if (!Game.Instance.Boss.Active && !force)
        {
            return;
        }
        for (int i = 0; i < _buks.Count; i++) {
            RectTransform rect = _buks[i].Rect;

            if (rect != null)
            {
                EZ_PoolManager.Despawn(rect);
            }
        }

        _buks.Clear();

    }
    /// <summary>
    /// Walks the character to x = Screen.width + 300 (1380 on a 1080-wide screen) or back to 0.
    /// Clearing the catch flag on return lets later drops start a catch again.
    /// </summary>
    public static void MoveOutsideScreen(bool outside)
    {
        if (!outside) {
            _instance._catchIsRunning = false;
        }
        _instance._outside = outside;
        _instance.StopAllCoroutines();
        _instance.StartCoroutine(_instance.CatchMoney(outside ? (Screen.width+300) : 0f));
    }

    public void Awake()
    {
        if (_instance != null)
        {
            return;
        }

        _instance = this;
        // These components must be cached before SetCharacter, which uses _skeleton.
        _transform = GetComponent<RectTransform>();
        _skeleton = GetComponent<SkeletonGraphic>();
        _massiveObject = _massiveRect.gameObject;
        _massiveRectTarget = _massiveRect.transform.GetChild(0) as RectTransform;
        SetCharacter(Game.Storage.SaveData.PlayerType);
        // SetCharacter has started one already; it is stopped so that only one runs.
        StopAllCoroutines();
        StartCoroutine(IdleAnimations());
    }

    private void OnDestroy()
    {
        _buks.Clear();
    }

    /// <summary>
    /// Loads the CharacterPrefab at "Chars/" plus the enum name, swaps skeleton data and material,
    /// and rebuilds the skeleton. It then restarts idle and attaches the event handler to the
    /// AnimationState the skeleton has after Initialize.
    /// </summary>
    public static void SetCharacter(Storage.Data.PlayerGenderAndRace resName)
    {
        var resItem = Resources.Load<CharacterPrefab>("Chars/" + resName.ToString());
        _instance._skeletonData = resItem.SkeletonData;
        _instance._skeleton.skeletonDataAsset = resItem.SkeletonData;
        _instance._skeleton.material = resItem.Material;
        _instance._skeleton.Initialize(true);
        _instance.StopAllCoroutines();
        _instance.StartCoroutine(_instance.IdleAnimations());

        _instance._skeleton.AnimationState.Event += _instance.AnimationStateOnEvent;
    }

    /// <summary>
    /// Ignored while a massive sweep runs. The flag keeps AddBucksToQueue from starting a catch
    /// over this animation.
    /// </summary>
    public static void PlayWorkaholic()
    {
        if (_instance._massiveIsRunning)
        {
            return;
        }

        _instance._workaholicIsRunning = true;
        _instance.StopAllCoroutines();
        _instance.StartCoroutine(_instance.PlayworkaholicRoutine());
    }

    /// <summary>
    /// Plays "workaholic" once, waits its length plus 1 s, then clears the flag and resumes
    /// catching.
    /// </summary>
    private IEnumerator PlayworkaholicRoutine()
    {
        _skeleton.AnimationState.ClearTracks();
        var duration = _skeleton.AnimationState.SetAnimation(0, "workaholic", false).Animation.Duration;
        yield return new WaitForSeconds(duration + 1f);
        _workaholicIsRunning = false;
        StartCoroutine(CatchMoney());
    }

    /// <summary>
    /// Any Spine event on the skeleton triggers collection, because the event name is not checked.
    /// The catch point is the anchor's position with the character's x added, and up to 25 drops
    /// within Radius of it are tweened there and despawned after 0.1 s. For example, an anchor at
    /// (40, 300) with the character at x 500 gives (540, 300). A drop at (600, 380) is then 100
    /// away and is caught.
    /// </summary>
    private void AnimationStateOnEvent(Spine.AnimationState state, int trackIndex, Spine.Event @event)
    {
        int maxCount = 25;
        var pos = _srcPos.anchoredPosition;
        pos.x += _transform.anchoredPosition.x;
        var caught = new List<QueueItem>(maxCount);
        for (int i = 0; i < _buks.Count; i++)
        {
            if (maxCount == 0)
            {
                break;
            }

            if (Vector2.Distance(pos, _buks[i].Rect.anchoredPosition) <= Radius)
            {
                caught.Add(_buks[i]);
                maxCount--;
                var drop = _buks[i];
                drop.DropItem.DespawnAfter(0.1f);
                drop.Rect.DOAnchorPos(pos, 0.1f);
            }
        }

        // Caught drops are removed in a second pass so the index loop above is not disturbed.
        for (int i = caught.Count - 1; i >= 0; i--) {
            _buks.Remove(caught[i]);
        }

        if (caught.Count > 0)
        {
            // The effect appears at the first caught drop's world position.
            Game.Instance.ShowExplodeSmall(caught[0].Rect.transform.position);
        }
    }

    /// <summary>
    /// If an idle animation is already playing, the loop first lets it finish. Each cycle plays the
    /// jump once, then loops a random idle for 5 × 0.65 = 3.25 s. It checks for a catchable drop
    /// about every 0.65 s and hands over to CatchMoney as soon as one exists.
    /// </summary>
    private IEnumerator IdleAnimations()
    {
        var current = _skeleton.AnimationState.GetCurrent(0);
        if (current != null && current.Animation.Name.ToLowerInvariant().Contains("idle"))
        {
            var leftTime = current.Animation.Duration - current.Time;
            yield return new WaitForSeconds(leftTime);
        }
        while (true)
        {
            _skeleton.AnimationState.ClearTracks();
            var duration = _skeleton.AnimationState.SetAnimation(0, _animJump, false).Animation.Duration;
            var jumpEnd = Time.realtimeSinceStartup + duration;

            while (Time.realtimeSinceStartup < jumpEnd)
            {
                if (NeedCatchMoney() != null)
                {
                    StopAllCoroutines();
                    StartCoroutine(CatchMoney());
                    yield break;
                }

                // The last wait is shortened to the remaining jump time. A 1.5 s jump, for
                // example, waits 0.65, 0.65, then 0.2 s.
                var left = jumpEnd - Time.realtimeSinceStartup;
                if (left < 0.65f)
                {
                    yield return new WaitForSeconds(left);
                }
                else
                {
                    yield return new WaitForSeconds(0.65f);
                }
            }

            _skeleton.AnimationState.ClearTracks();
            _skeleton.AnimationState.SetAnimation(0, _animsIdle[Random.Range(0, _animsIdle.Length)], true);
            for (int i = 0; i < 5; i++)
            {
                yield return new WaitForSeconds(0.65f);
                if (NeedCatchMoney() != null)
                {
                    StopAllCoroutines();
                    StartCoroutine(CatchMoney());
                    yield break;
                }
            }
        }
    }

    /// <summary>
    /// Scans the queue from the end and returns a random drop whose height above the character is
    /// below yMax, or null if there is none. For example, with the character at y 0, a drop at y
    /// 500 is skipped and one at y 300 is a candidate. A destroyed rect makes the whole queue be
    /// cleared.
    /// </summary>
    private QueueItem NeedCatchMoney()
    {
        QueueItem item = null;
        bool needCatch = false;
        var catchList = new List<QueueItem>(_buks.Count / 2);
        for (int i = _buks.Count - 1; i >= 0; i--)
        {
            item = _buks[i];
            if (item.Rect == null)
            {
                CleanBuks(true);
                return null;
            }
            try {
                float y = item.Rect.anchoredPosition.y-_transform.anchoredPosition.y;

                if (y >= yMax) {
                    continue;
                }
            } catch (NullReferenceException e) {
                Logger.Info("<color=yellow>!!! BUKS NULL REFERENCE !!!</color>");
                try {
                    Logger.Info("<color=yellow>!!! BUKS NULL REFERENCE buks {0} !!!</color>", item);
                    Logger.Info("<color=yellow>!!! BUKS NULL REFERENCE buks.Rect {0} !!!</color>", item.Rect);
                    Logger.Info("<color=yellow>!!! BUKS NULL REFERENCE _transform {0} !!!</color>", _transform);
                } catch {
                    
                }
                string allLogs = FindObjectOfType<DraggableConsoleController>().GetAllLogs();
                ServerApi.DebugLogBug("!!! BUKS NULL REFERENCE !!!", allLogs, false);
            }
            needCatch = true;
            catchList.Add(item);
        }

        return needCatch ? catchList[Random.Range(0,catchList.Count)] : null;
    }

    /// <summary>
    /// float.MinValue marks that no target x was given. In that case the routine picks a drop
    /// itself; otherwise it only walks to targetX.
    /// </summary>
    private IEnumerator CatchMoney(float targetX = float.MinValue)
    {
        // No buks !
        if (_buks.Count == 0 && Math.Abs(targetX - float.MinValue) < Single.Epsilon)
        {
            StopCoroutine(IdleAnimations());
            StartCoroutine(IdleAnimations());
            yield break;
        }
        _catchIsRunning = true;
        // Step to buk ?
        QueueItem buks = null;
        float buksX;
        if (targetX > float.MinValue)
        {
            buksX = targetX;
        }
        else
        {
            buks = NeedCatchMoney();
            if (buks != null)
            {
                buksX = buks.Rect.anchoredPosition.x;
            }
            else
            {
                // Every queued drop is out of reach, so the character goes back to idle.
                _catchIsRunning = false;
                StopCoroutine(IdleAnimations());
                StartCoroutine(IdleAnimations());
                yield break;
            }
        }

        var charX = _transform.anchoredPosition.x;

        // Stops any running tween on the character so a new move does not compete with an old one.
        _transform.DOKill();
        bool needCatchImmediate = false;
        float stepHarvestDuration = 0.0f;

        // For a non-gold drop, predictY is the value PredictY gives for 1.288, less 92. For gold
        // or missing drops it stays at float.MinValue, so the plain step end is used and the
        // immediate catch is cancelled.
        if (Math.Abs(buksX - charX) > xMax)
        {
            needCatchImmediate = true;
            var predictY = float.MinValue;
            if (buks != null && buks.DropItem != null && !buks.DropItem.IsGold) {
                predictY = buks.DropItem.PredictY(1.288f) - 28-64;
            }

            if (charX > buksX)
            {
                // A drop predicted above yDown moves the target 160 back toward the character, and
                // the harvest end animation then does the catching. For example, with predictY
                // 300, which is above yMin 268, the harvest jump is used. With 200 the harvest
                // middle is used, and with 100 the plain end is used.
                if (predictY > yDown) {
                    buksX += 160f;
                }

                _skeleton.AnimationState.ClearTracks();

                var duration = _skeleton.AnimationState.SetAnimation(0, _animStepStartLeft, false).Animation.Duration;
                // The move tween starts 0.095 s before the start animation ends and takes 0.2 s.
                yield return new WaitForSeconds(duration - 0.095f);
                _transform.DOMoveAnchoredX(buksX, 0.2f);
                yield return new WaitForSeconds(0.2f);
                var endAnim = _animStepEndLeft;
                if (predictY > yMin)
                {
                    endAnim = _animStepEndLeftHarvestJump;
                }
                else if (predictY > yDown)
                {
                    endAnim = _animStepEndLeftHarvestMiddle;
                }
                else
                {
                    needCatchImmediate = false;
                }

                _skeleton.AnimationState.ClearTracks();
                duration = _skeleton.AnimationState.SetAnimation(0, endAnim, false).Animation.Duration;

                // A harvest end animation is not waited for here; its length is waited for later
                // in place of the jump.
                if (!needCatchImmediate)
                {
                    yield return new WaitForSeconds(duration);
                }
                else
                {
                    stepHarvestDuration = duration;
                }
            }
            else
            {
                if (predictY > yDown) {
                    buksX -= 160f;
                }

                _skeleton.AnimationState.ClearTracks();

                var duration = _skeleton.AnimationState.SetAnimation(0, _animStepStartRight, false).Animation.Duration;
                yield return new WaitForSeconds(duration - 0.095f);
                _transform.DOMoveAnchoredX(buksX, 0.2f);
                yield return new WaitForSeconds(0.2f);

                var endAnim = _animStepEndRight;
                if (predictY > yMin)
                {
                    endAnim = _animStepEndRightHarvestJump;
                }
                else if (predictY > yDown)
                {
                    endAnim = _animStepEndRightHarvestMiddle;
                }
                else
                {
                    needCatchImmediate = false;
                }

                _skeleton.AnimationState.ClearTracks();
                duration = _skeleton.AnimationState.SetAnimation(0, endAnim, false).Animation.Duration;
                if (!needCatchImmediate)
                {
                    yield return new WaitForSeconds(duration);
                }
                else
                {
                    stepHarvestDuration = duration;
                }
            }
        }

        // Jump to buk
        if (buks != null)
        {
            // For gold, random idles are played until the drop is less than 100 world units above
            // the character. If reading the positions throws, height keeps its initial 100 and the
            // loop goes on.
            if(buks.DropItem.IsGold)
            {

                while (true)
                {
                    float height = 100;
                    try {
                        var buksY  = buks.Rect.transform.position.y;
                        var charY = _transform.transform.position.y;
                        height = buksY - charY;  
                    } catch (NullReferenceException e) {
                        Logger.Info("<color=yellow>!!! BUKS NULL REFERENCE (IEnumerator CatchMoney) !!!</color>");
                        try {
                            Logger.Info("<color=yellow>!!! BUKS NULL REFERENCE buks {0} !!!</color>", buks);
                            Logger.Info("<color=yellow>!!! BUKS NULL REFERENCE buks.Rect {0} !!!</color>", buks.Rect);
                            Logger.Info("<color=yellow>!!! BUKS NULL REFERENCE _transform {0} !!!</color>", _transform);
                        } catch {
                    
                        }
                        string allLogs = FindObjectOfType<DraggableConsoleController>().GetAllLogs();
                        ServerApi.DebugLogBug("!!! BUKS NULL REFERENCE !!!", allLogs, false);
                    }
                    if (height < 100) break;
                    _skeleton.AnimationState.ClearTracks();
                    var duration = _skeleton.AnimationState.SetAnimation(0, _animsIdle[Random.Range(0, _animsIdle.Length)], false).Animation.Duration;
                    yield return new WaitForSeconds(duration);
                }

                _skeleton.AnimationState.ClearTracks();
                _srcPos = _anchorMiddleCenter;

                string catchGoldAnim = _animGold[Random.Range(0, _animGold.Length)];
                var goldDuration = _skeleton.AnimationState.SetAnimation(0, catchGoldAnim, false).Animation.Duration;
                yield return new WaitForSeconds(goldDuration);

                _skeleton.AnimationState.ClearTracks();
                _skeleton.AnimationState.SetAnimation(0, _animsIdle[Random.Range(0, _animsIdle.Length)], true);

                yield return null;
            }
            else
            {
                // The horizontal test uses the drop's offset from the character, but delta.y is
                // replaced by the drop's own anchored y.
                var buksPos = buks.Rect.anchoredPosition;
                var charPos = _transform.anchoredPosition;
                var delta = buksPos - charPos;
                delta.y = buksPos.y;

                if (delta.y < yMax) {
                    // Middle-band drops within 65 horizontally are not jumped for and lead to
                    // idle. For example, y 200 with dx 30 goes idle, while y 200 with dx 90 picks
                    // a middle-right animation.
                    if (delta.y > yMin || (delta.y > yDown && Mathf.Abs(delta.x) > xMinMiddle) || delta.y < yDown) {
                        // Play jump
                        string jumpAnim;
                        if (delta.y > yMin)
                        {
                            if (delta.x > xMin)
                            {
                                jumpAnim = _animMoneyDiagNetRight;
                                _srcPos = _anchorUpRight;
                            }
                            else if (delta.x < -xMin)
                            {
                                jumpAnim = _animMoneyDiagNet;
                                _srcPos = _anchorUpLeft;
                            }
                            else
                            {
                                jumpAnim = Random.value > 0.5 ? _animMoneyUp : _animMoneyUpNet;
                                _srcPos = _anchorUpCenter;
                            }
                        }
                        else if (delta.y > yDown && Mathf.Abs(delta.x) > xMinMiddle)
                        {
                            // Any middle-band dx that is not above 80 takes the left pair,
                            // including dx 70. Each side picks randomly between two animations
                            // with matching anchors.
                            if (delta.x > xMin)
                            {
                                var rightAnim = Random.value > 0.5;
                                jumpAnim = rightAnim ? _animMoneyMiddleRight : _animMoneyMiddleNetRight;
                                _srcPos = rightAnim ? _anchorMiddleRight : _anchorMiddleRight2;
                            }
                            else
                            {
                                var leftAnim = Random.value > 0.5;
                                jumpAnim = leftAnim ? _animMoneyMiddle : _animMoneyMiddleNet;
                                _srcPos = leftAnim ? _anchorMiddleLeft : _anchorMiddleLeft2;
                            }
                        }
                        else if (delta.x > xMin)
                        {
                            jumpAnim = _animMoneyDownRight;
                            _srcPos = _anchorDownRight;
                        }
                        else if (delta.x < -xMin)
                        {
                            jumpAnim = _animMoneyDownLeft;
                            _srcPos = _anchorDownLeft;
                        }
                        else
                        {
                            jumpAnim = _animMoneyDown;
                            _srcPos = _anchorMiddleCenter;
                        }

                        // Without a harvest step, the jump plays one frame after the tracks are
                        // cleared, and its Spine events do the collecting.
                        if (!needCatchImmediate)
                        {
                            _skeleton.AnimationState.ClearTracks();

                            yield return null;
                            var duration = _skeleton.AnimationState.SetAnimation(0, jumpAnim, false).Animation.Duration;
                            yield return new WaitForSeconds(duration);

                            _skeleton.AnimationState.ClearTracks();
                            _skeleton.AnimationState.SetAnimation(0, _animsIdle[Random.Range(0, _animsIdle.Length)], true);

                            yield return null;
                        }
                        else
                        {
                            // The harvest end animation is already playing, so only its remaining
                            // length is waited for before idle.
                            yield return new WaitForSeconds(stepHarvestDuration);
                            _skeleton.AnimationState.ClearTracks();
                            _skeleton.AnimationState.SetAnimation(0, _animsIdle[Random.Range(0, _animsIdle.Length)], true);
                            yield return null;
                        }
                    }
                    else
                    {
                        _catchIsRunning = false;
                        StopCoroutine(IdleAnimations());
                        StartCoroutine(IdleAnimations());
                        yield break;
                    }
                }
                else
                {
                    _catchIsRunning = false;
                    StopCoroutine(IdleAnimations());
                    StartCoroutine(IdleAnimations());
                    yield break;
                }
            }
        }

        // When sent off-screen the routine stops here, and the character stays there until
        // MoveOutsideScreen(false).
        if (_outside)
        {
            yield break;
        }

        _catchIsRunning = false;
        // Each finished catch starts a fresh CatchMoney, which picks the next drop or falls back
        // to idle.
        StartCoroutine(CatchMoney());
    }

    /// <summary>
    /// Editor context menu entry that skips the cooldown, boss and workaholic checks.
    /// </summary>
    [ContextMenu("Massive")]
    [UsedImplicitly]
    private void PlayMassiveForce()
    {
        _massiveIsRunning = true;
        MoveOutsideScreen(true);
        StartCoroutine(MassiveRoutine());
    }

    private void PlayMassive()
    {
        // During the cooldown only idle is restarted.
        if (_massiveTimeout > Time.realtimeSinceStartup)
        {
            StartCoroutine(IdleAnimations());
            return;
        }

        _workaholicIsRunning = false;
        _massiveIsRunning = true;
        // MoveOutsideScreen stops all coroutines, so the sweep has to start after it.
        MoveOutsideScreen(true);
        StartCoroutine(MassiveRoutine());
    }

    /// <summary>
    /// Waits 1 s for the character to walk off, then runs the "Massive" clip from x -1500. The
    /// initial 4 s is replaced by the clip length. It ends early once the queue is empty, waits out
    /// any clip time left, then starts the 20 s cooldown and walks the character back.
    /// </summary>
    private IEnumerator MassiveRoutine()
    {
        yield return new WaitForSeconds(1);
        _massiveRect.anchoredPosition = new Vector2(-1500, 30);
        _massiveObject.SetActive(true);
        var anim = _massiveObject.GetComponent<Animation>();
        var duration = 4f;
        anim.Play("Massive");
        duration = anim.clip.length;
        var lastX = _massiveRect.anchoredPosition.x;
        while (_buks.Count > 0 && duration > 0)
        {
            // Horizontal speed of the sweeper in units per second, clamped to 0..500. It is 0 on
            // the first frame because lastX was just read.
            var speed = Mathf.Clamp(
                ((_massiveRect.anchoredPosition.x - lastX) / Time.deltaTime),
                0, 500);

            lastX = _massiveRect.anchoredPosition.x;
            // Backward iteration keeps indices valid across RemoveAt.
            for (int i = _buks.Count - 1; i >= 0; i--)
            {
                try {
                    if (Vector3.Distance(_massiveRectTarget.position, _buks[i].Rect.position) > 300)
                        continue;

                    var drop = _buks[i];
                    _buks.RemoveAt(i);
                    drop.DropItem.DespawnAfter(0.45f);
                    // Drops within 300 world units are sent 0.45 s ahead of the target's motion.
                    // At speed 400, for example, they land 180 to its right.
                    drop.Rect.DOMove(_massiveRectTarget.position + Vector3.right * (speed * 0.45f), 0.45f);
                } catch (NullReferenceException e) {
                    Logger.Info("<color=yellow>!!! BUKS NULL REFERENCE (IEnumerator MassiveRoutine) !!!</color>");
                    try {
                        Logger.Info("<color=yellow>!!! BUKS NULL REFERENCE buks {0} !!!</color>", _buks[i]);
                        Logger.Info("<color=yellow>!!! BUKS NULL REFERENCE buks.Rect {0} !!!</color>", _buks[i].Rect);
                        Logger.Info("<color=yellow>!!! BUKS NULL REFERENCE _massiveRectTarget {0} !!!</color>", _massiveRectTarget);
                    } catch {
                    
                    }
                    string allLogs = FindObjectOfType<DraggableConsoleController>().GetAllLogs();
                    ServerApi.DebugLogBug("!!! BUKS NULL REFERENCE !!!", allLogs, false);
                }
            }

            yield return null;

            duration -= Time.deltaTime;
        }

        if (duration > 0)
        {
            yield return new WaitForSeconds(duration);
        }

        _massiveRect.DOKill();
        _massiveObject.SetActive(false);
        _massiveIsRunning = false;
        _massiveTimeout = Time.realtimeSinceStartup + 20f;
        MoveOutsideScreen(false);
    }

    public static void ResurrectionAnim()
    {
        _instance.StopAllCoroutines();
        _instance._workaholicIsRunning = true;
        _instance.StartCoroutine(_instance.PlayworkaholicRoutine());
        // Hosted on Game.Instance, so the StopAllCoroutines calls on this component do not cancel
        // the share offer.
        Game.Instance.StartCoroutine(OfferShare());
    }

    /// <summary>
    /// Offers the share once the resurrection is over: its chest has come and gone and no box is open. The
    /// resurrection polls its chest every 2 s before it starts a tutorial, so that comes first.
    /// </summary>
    private static IEnumerator OfferShare()
    {
        while (!ChestController.Instance.isActiveAndEnabled)
            yield return new WaitForSeconds(0.5f);
        while (ChestController.Instance.isActiveAndEnabled)
            yield return new WaitForSeconds(0.5f);
        // At least one 2.5 s wait happens even when no message box is open.
        do
        {
            yield return new WaitForSeconds(2.5f);
        } while (MessageBox.AnyMessageActive);

        MessageBox.Show(MessageBox.ViewType.Secretary, "Concil/Ressurection/Title", GetShareDescription(), "Facebook", "VK", "Msg/Cheating/Close", OnShareClosed);
    }
    
    /// <summary>
    /// Fills the share URL with the last resurrection power and the country code. Button 1 shares
    /// to Facebook, 2 to VK, and any other value does nothing.
    /// </summary>
    public static void OnShareClosed(int btn)
    {
        var url = "http://sharegame.example/{0}/{1}";
        url = string.Format(url, ConcilRessurection.LastPower, Game.Storage.SaveData.CountryCode);
        switch (btn) {
            case 1:
                ShareFb(url);
                break;
            case 2:
                ShareVk(url);
                break;
            case 3:
                break;

        }
    }

    /// <summary>
    /// When not logged in, a one-shot callback is stored in LoginController.OnVkLogin and the VK
    /// login is started; ShareVkNow clears that callback.
    /// </summary>
    static void ShareVk(string url)
    {
        Logger.Info("VK: isLoggedIn: {0}", VkApiInstance.IsUserLoggedIn);
        if (VkApiInstance.IsUserLoggedIn) {
            ShareVkNow(url);
        } else {
            LoginController.OnVkLogin = () => {
                ShareVkNow(url);
            };
            FindObjectOfType<LoginController>().LoginToVK();
        }
    }

    static void ShareVkNow(string url)
    {
        Logger.Info("VK: ShareVkNow");
        LoginController.OnVkLogin = null;
        // The game URL is escaped because it is passed as a query parameter.
        Application.OpenURL(string.Format("https://vk.com/share.php?url={0}", WWW.EscapeURL(url)));
    }

    static void CallbackFunction(com.playGenesis.VkUnityPlugin.VKRequest vkRequest)
    {
        Logger.Info("VK share: {0}", vkRequest.response);
        Logger.Info("VK share: {0}. {1}", vkRequest.error.error_msg, vkRequest.error.fullJson);
    }

    /// <summary>
    /// Shares the link with empty title and description and no image, and only logs the result.
    /// </summary>
    static void ShareFb(string url)
    {

        FacebookDelegate<IShareResult> callback = LogCallback;
        FB.ShareLink(new Uri(url), string.Empty, string.Empty, null, callback);
    }

    static void LogCallback(IShareResult result)
    {
        Logger.Info("FB: {0}", result.RawResult);

    }

    /// <summary>
    /// The localized template receives the country's localized name as {0} and the last
    /// resurrection power as {1}.
    /// </summary>
    static string GetShareDescription()
    {
        var template = LocalizationManager.GetTermTranslation("Msg/Share/Message");
        var name = CountryInfoProvider.GetInfo(Game.Storage.SaveData.CountryCode).LocalizedName;
        return string.Format(template, name, ConcilRessurection.LastPower);
    }
}
