/*
 * Slides a panel along one axis between a closed position, its anchored position at Awake, and an
 * open position offset by _moveDistance. BeginDrag, Drag and EndDrag rely on being called in that
 * order for one drag: BeginDrag sets the pointer offset that Drag uses, and Drag sums the time
 * that EndDrag uses. During the drag the panel follows the pointer, clamped between the two
 * positions, and on release it snaps toward one end at a speed taken from the swipe. Update
 * animates the snap, and IsOpen takes its new value only when that animation ends.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SnapSidePanel : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the last panel to wake is the one stored.
    /// </summary>
    public static SnapSidePanel Instance;
    public string Type;

    public enum Side
    {
        Left = 0,
        Right = 1,
        Up = 2,
        Down = 3,
    }

    public Side SnapSide;
    public float DragDistance;
    private float LabelSize;

    public Vector2 StartPosition;
    private float _offset;
    public bool IsOpen;

    private float _veloCoef;
    private Vector2 _moveDistance;
    private Vector2 _startPos;
    private Vector2 _newPos;
    private float _lerp = 1;
    private bool _isMoving;
    private bool _isLastToEnd;
    private RectTransform _rect;
    private Vector2 _startTouch;
    private Vector2 _endTouch;
    private float _touchTime;
    private float _swipeVelocity;
    public float MinVelocity;
    public float MoveRatio;
    float _startMoveRatio;

    void Awake()
    {
        _startMoveRatio = MoveRatio;
        Instance = this;
        _rect = GetComponent<RectTransform>();
        LabelSize =
            transform.FindChild("DraggableLabel").GetComponent<RectTransform>().sizeDelta.y;
        StartPosition = _rect.anchoredPosition;

        // The open offset points into the screen from the snapped side. Left and right panels keep
        // LabelSize visible, taken from the height of the DraggableLabel child, while up and down
        // panels move by their full height. Example: a Left panel 500 wide with a 60 high label
        // opens by 440 to the right.
        switch (SnapSide)
        {
            case Side.Left:
                _moveDistance = (_rect.sizeDelta.x - LabelSize) * Vector2.right;
                break;
            case Side.Right:
                _moveDistance = (_rect.sizeDelta.x - LabelSize) * Vector2.right * -1;
                break;
            case Side.Up:
                _moveDistance = (_rect.sizeDelta.y) * Vector2.up * -1;
                break;
            case Side.Down:
                _moveDistance = (_rect.sizeDelta.y) * Vector2.up * 1;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }


    #region Account

    public void Drag()
    {
        // Accumulates drag time for the swipe speed in EndDrag, even while a running animation
        // blocks movement.
        _touchTime += Time.deltaTime;

        if (_isMoving)
            return;

        switch (SnapSide)
        {
            case Side.Left:
            case Side.Right:
                // Pointer position plus the offset from BeginDrag, so the panel keeps its distance
                // to the pointer instead of jumping to it.
                _rect.anchoredPosition = new Vector2(Input.mousePosition.x + _offset, _rect.anchoredPosition.y);
                break;
            case Side.Up:
            case Side.Down:
                _rect.anchoredPosition = new Vector2(_rect.anchoredPosition.x, Input.mousePosition.y + _offset);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Min and max allow for a negative _moveDistance. On the axis the panel does not slide
        // along, min equals max, which pins that coordinate to StartPosition.
        float minY = Mathf.Min(StartPosition.y + _moveDistance.y, StartPosition.y);
        float maxY = Mathf.Max(StartPosition.y + _moveDistance.y, StartPosition.y);
        float minX = Mathf.Min(StartPosition.x + _moveDistance.x, StartPosition.x);
        float maxX = Mathf.Max(StartPosition.x + _moveDistance.x, StartPosition.x);
        _rect.anchoredPosition = new Vector2(Mathf.Clamp(_rect.anchoredPosition.x, minX, maxX),
            Mathf.Clamp(_rect.anchoredPosition.y, minY, maxY));
    }

    public void BeginDrag()
    {
        _startTouch = Input.mousePosition;
        if (_isMoving)
            return;
        switch (SnapSide)
        {
            case Side.Left:
            case Side.Right:
                _offset = _rect.anchoredPosition.x - Input.mousePosition.x;
                break;
            case Side.Up:
            case Side.Down:
                _offset = _rect.anchoredPosition.y - Input.mousePosition.y;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public void EndDrag()
    {
        _endTouch = Input.mousePosition;
        // Swipe speed is pointer travel over the summed drag time, floored at MinVelocity so
        // MoveRatio is at least 1. Example: 600 units in 0.2 s with MinVelocity 1000 gives 3000
        // and a MoveRatio of 3.
        _swipeVelocity = (_startTouch - _endTouch).magnitude / _touchTime;
        if (_swipeVelocity < MinVelocity)
        {
            _swipeVelocity = MinVelocity;
        }
        MoveRatio = _swipeVelocity / MinVelocity;
        _touchTime = 0;
        if (_isMoving)
            return;
        // A closed panel dragged beyond DragDistance from its start, or an open one still within
        // DragDistance of its end, snaps open. The opposite cases snap closed, so each release
        // with no animation running starts one.
        if (((_rect.anchoredPosition - StartPosition).magnitude > DragDistance && !Isopen) || ((_rect.anchoredPosition - StartPosition - _moveDistance).magnitude <= DragDistance && Isopen))
        {
            MoveToEnd();
        }
        else if (((_rect.anchoredPosition - StartPosition).magnitude <= DragDistance && !Isopen) || ((_rect.anchoredPosition - StartPosition - _moveDistance).magnitude > DragDistance && Isopen))
        {
            MoveToStart();
        }

    }

    [ContextMenu("To END")]
    private void MoveToEnd()
    {
        MoveTo((StartPosition + _moveDistance));
        _isLastToEnd = true;

    }

    [ContextMenu("To Start")]
    private void MoveToStart()
    {
        MoveTo(StartPosition);
        _isLastToEnd = false;
    }

    private void MoveTo(Vector3 pos)
    {
        _startPos = _rect.anchoredPosition;
        _newPos = pos;
        // This is the fraction of full travel still to go, from 0 to 1; Update divides by it so
        // the panel moves at the same speed wherever it starts.
        _veloCoef = Mathf.Clamp01((_rect.anchoredPosition - _newPos).magnitude / _moveDistance.magnitude);
        _isMoving = true;
        _lerp = 0;
    }


    #endregion

    public bool Isopen
    {
        get { return IsOpen; }
        set { IsOpen = value; }
    }

    void Update()
    {
        if (_isMoving)
        {
            // The position is set before the end check, so the last frame lands exactly on the
            // target. Example: with MoveRatio 1 and half the travel left, _lerp rises by 2 per
            // second and the move takes 0.5 s. With a positive MoveRatio and no distance left, the
            // step is infinite and the clamp ends the move on the next frame.
            _rect.anchoredPosition = Vector3.Lerp(_startPos, _newPos, _lerp);
            if (_lerp >= 1)
            {
                _isMoving = false;
                Isopen = _isLastToEnd;
            }
            if (_isMoving)
            {
                _lerp += MoveRatio / _veloCoef * Time.deltaTime;
            }
            _lerp = Mathf.Clamp01(_lerp);
        }
    }

    /// <summary>
    /// Ignored while a move runs. It restores the MoveRatio saved in Awake, which EndDrag
    /// overwrites, so a tap does not reuse the last swipe's speed.
    /// </summary>
    public void DraggableBtn()
    {
        if (_isMoving)
            return;
        MoveRatio = _startMoveRatio;
        if (!Isopen)
        {
            MoveToEnd();
        }
        else
        {
            MoveToStart();
        }
    }
}
