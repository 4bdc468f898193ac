/*
 * Turns pointer input on a tap area into game taps. A click goes to the boss when it is active and
 * to Game.Tap otherwise, unless the static swipe flag is set. Pressing enables the drag threshold
 * everywhere except on the info panel. Releasing schedules the threshold to be turned off three
 * frames later.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class TapReciever : MonoBehaviour, IPointerDownHandler, IPointerClickHandler, IDragHandler, IPointerUpHandler, IEndDragHandler, IBeginDragHandler
{
    [SerializeField]
    private bool IsOnInfoPanel;

    private BuildingView _buildingView;
    private RectTransform _parent;
    private Transform[] _buildings;


    /// <summary>
    /// Static, so a swipe on any receiver blocks clicks on all of them until ResetFlag clears it.
    /// </summary>
    private static bool _isSwiping;
    private Vector2 _startPos;
    private Vector2 _startScreenPos;
    private float _t;
    private Coroutine _coroutine;

    void Awake()
    {
        // The building view and its transform are looked up only when not on the info panel.
        if (!IsOnInfoPanel)
        {
            _buildingView = GetComponentInChildren<BuildingView>();
            _parent = _buildingView.transform as RectTransform;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {

        if (_isSwiping)
            return;
        if (Game.Instance.Boss.Active)
        {
            Game.Instance.Boss.OnClick(eventData.position);
        }
        else
        {
            Game.Instance.Tap(eventData.position);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {

    }

    public void OnDrag(PointerEventData eventData)
    {}

    public void OnEndDrag(PointerEventData eventData)
    {}

    /// <summary>
    /// Hides, deactivates and unparents every building except the one at nearestIdx, then clears
    /// the swipe flag.
    /// </summary>
    void ResetFlag(int nearestIdx)
    {
        for (int i = 0; i < _buildings.Length; i++)
        {
            if (i != nearestIdx)
            {
                Game.Instance.Fireman.Hide(_buildings[i]);
                _buildings[i].gameObject.SetActive(false);
                _buildings[i].SetParent(null);
            }
        }
        _isSwiping = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        Game.Instance.SetDragThreshold(!IsOnInfoPanel);   

    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // Stopping the pending delay first means only the latest release's three-frame wait turns
        // the threshold off.
        if (_coroutine != null)
            StopCoroutine(_coroutine);
        _coroutine = StartCoroutine(Delay());
    }

    IEnumerator Delay()
    {
        yield return null;
        yield return null;
        yield return null;

        Game.Instance.SetDragThreshold(false);
    }
}
