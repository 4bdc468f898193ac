/*
 * Slides three cloud images and fades a background in to cover the map, and moves them back out to
 * uncover it. Awake saves each cloud's design position as the covering position, then pushes
 * clouds 1 and 3 by 2000 units to the right and cloud 2 by 2000 units to the left, and saves those
 * as the off-screen positions. The MapHidden flag changes only when a full one-second tween
 * finishes, or right away on a forced hide.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PvpCloudController : MonoBehaviour
{
	public const float Duration = 1f;

	[SerializeField] private Image _bkg;

	[SerializeField] private RectTransform _cloud1Rect;
	[SerializeField] private RectTransform _cloud2Rect;
	[SerializeField] private RectTransform _cloud3Rect;

	private Vector2 _cloud1Pos;
	private Vector2 _cloud2Pos;
	private Vector2 _cloud3Pos;

	private Vector2 _cloud1PosEnd;
	private Vector2 _cloud2PosEnd;
	private Vector2 _cloud3PosEnd;

	private bool _mapHidden;
	public bool MapHidden { get { return _mapHidden; }}

	private void Awake()
	{
		_cloud1Pos = _cloud1Rect.anchoredPosition;
		_cloud2Pos = _cloud2Rect.anchoredPosition;
		_cloud3Pos = _cloud3Rect.anchoredPosition;

		// These offsets must run before the end positions are read, since the end positions are
		// taken from the moved rects.
		_cloud1Rect.anchoredPosition += Vector2.right * 2000;
		_cloud2Rect.anchoredPosition -= Vector2.right * 2000;
		_cloud3Rect.anchoredPosition += Vector2.right * 2000;

		_cloud1PosEnd = _cloud1Rect.anchoredPosition;
		_cloud2PosEnd = _cloud2Rect.anchoredPosition;
		_cloud3PosEnd = _cloud3Rect.anchoredPosition;
	}

	[ContextMenu("Hide")]
	public void HideMap(bool force = false)
	{
		if (_mapHidden) return;
		_bkg.SetAlpha(0);
		_bkg.gameObject.SetActive(true);
		_cloud1Rect.gameObject.SetActive(true);
		_cloud2Rect.gameObject.SetActive(true);
		_cloud3Rect.gameObject.SetActive(true);

		if (force)
		{
			_bkg.SetAlpha(1);
			_cloud1Rect.anchoredPosition = _cloud1Pos;
			_cloud2Rect.anchoredPosition = _cloud2Pos;
			_cloud3Rect.anchoredPosition = _cloud3Pos;
			_mapHidden = true;
			return;
		}

		_bkg.DOFade(1, Duration).SetEase(Ease.OutQuad);
		_cloud1Rect.DOMoveAnchoredX(_cloud1Pos.x, Duration).SetEase(Ease.OutQuad);
		_cloud2Rect.DOMoveAnchoredX(_cloud2Pos.x, Duration).SetEase(Ease.OutQuad);
		_cloud3Rect.DOMoveAnchoredX(_cloud3Pos.x, Duration).SetEase(Ease.OutQuad).OnComplete(
		() =>
		{
			_mapHidden = true;
		});
	}

	[ContextMenu("Show")]
	public void ShowMap()
	{
		if (!_mapHidden) return;
		_bkg.DOFade(0, Duration).SetEase(Ease.InQuad);
		_cloud1Rect.DOMoveAnchoredX(_cloud1PosEnd.x, Duration).SetEase(Ease.InQuad);
		_cloud2Rect.DOMoveAnchoredX(_cloud2PosEnd.x, Duration).SetEase(Ease.InQuad);
		_cloud3Rect.DOMoveAnchoredX(_cloud3PosEnd.x, Duration).SetEase(Ease.InQuad).OnComplete(()=>
		{
			// Objects are turned off only after the slide-out, so the clouds stay visible while
			// they move away.
			_bkg.gameObject.SetActive(false);
			_cloud1Rect.gameObject.SetActive(false);
			_cloud2Rect.gameObject.SetActive(false);
			_cloud3Rect.gameObject.SetActive(false);
			_mapHidden = false;
		});
	}
}
