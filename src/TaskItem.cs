/*
 * Shows one task row, selected by its index into TasksManager, with its localized text, icon,
 * reward, and a claim button or completed mark. The row redraws on every CheckTasks event while
 * enabled. Take starts the reward flight, slides the row out to the left, and lifts the rows below
 * it into the gap.
 */
using JetBrains.Annotations;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TaskItem : MonoBehaviour
{
	[SerializeField] private Text _info;
	[SerializeField] private Text _revard;
	[SerializeField] private Text _completed;
	[SerializeField] private Button _button;
	[SerializeField] private Image _icon;

	/// <summary>
	/// Stays 0 until Init runs, and OnEnable reads it, so Init must come before activation, as
	/// TasksManager does.
	/// </summary>
	private int _taskIdx;
	/// <summary>
	/// Set only by Take and never cleared, so after a claim the button stays non-interactable.
	/// </summary>
	private bool _claimed;

	public void Init(int taskIdx)
	{
		_taskIdx = taskIdx;
		var task = ReferencesHolder.Instance.TasksManager[_taskIdx];
		var id = task.ID;
		_info.text = I2.Loc.LocalizationManager.GetTermTranslation("Tasks/Task/" + id);
	}

	private void OnEnable()
	{
		var task = ReferencesHolder.Instance.TasksManager[_taskIdx];
		var id = task.ID;
		_icon.sprite = IconHolder.Instance.Dictionary["Task" + id];
		_info.text = I2.Loc.LocalizationManager.GetTermTranslation("Tasks/Task/" + id);
		EventManager.CheckTasks += Redraw;
		Redraw();
	}

	private void OnDisable()
	{
		EventManager.CheckTasks -= Redraw;
	}

	private void Redraw()
	{
		var task = ReferencesHolder.Instance.TasksManager[_taskIdx];
		_completed.enabled = task.Completed;
		// The button is shown only while the task is not completed.
		_button.gameObject.SetActive(!_completed.enabled);
		if (_button.gameObject.activeSelf)
		{
			_button.interactable = task.Achieved && !_claimed;
		}
		_revard.text = task.Revard.ToString();
		// Achieved but unclaimed rows move to the top, completed rows move to the bottom, and
		// unachieved rows keep their place.
		if (task.Achieved && !task.Completed)
		{
			transform.SetAsFirstSibling();
		}
		else if (task.Achieved)
		{
			transform.SetAsLastSibling();
		}
	}

	[UsedImplicitly]
	public void Take()
	{
		var task = ReferencesHolder.Instance.TasksManager[_taskIdx];
		if (task.Achieved && !task.Completed)
		{
			// The reward is granted only when the crystal animation ends, and until then Achieved
			// && !Completed still holds. Disabling at once, and keeping it off on a redraw, stops a
			// second tap from claiming again.
			_claimed = true;
			_button.interactable = false;
			ReferencesHolder.Instance.Crystalls.Animate((int) task.Revard, _button.transform.position, AnimateCrystalls.Type.Crystalls, () =>
			{
				task.GetRevardAndComplete();
				EventManager.OnMoneyChanged();
				EventManager.OnCrystalsChanged();
			});
			var vert = GetComponentInParent<VerticalLayoutGroup>();
			// ScrolItem is this row's own object, so this height plus spacing is how far each
			// later row moves up.
			var height = task.ScrolItem.GetComponent<LayoutElement>().preferredHeight;
			// The layout group is turned off so it does not override the tweened positions, and it
			// is turned back on once the slide ends.
			vert.enabled = false;
			var trans = (RectTransform) task.ScrolItem.transform;
			// Moves the row to local X of minus (half its width + 20); for a width of 600, that is
			// −320.
			trans.DOLocalMoveX(-trans.rect.width / 2 - 20, .5f).OnComplete(() =>
			{
				transform.SetAsLastSibling();
				vert.enabled = true;
			});
			for (var i = trans.GetSiblingIndex() + 1; i < vert.transform.childCount; i++)
			{
				var child = vert.transform.GetChild(i);
				child.DOLocalMoveY(child.localPosition.y + height + vert.spacing, .5f);
			}
		}
	}
}
