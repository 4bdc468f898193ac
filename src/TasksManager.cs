/*
 * Creates the task list, clones one TaskItem row per task in array order, and chains each task to
 * the next. It tracks whether any task is achieved but not completed. That drives two indicator
 * objects and a looping shake of the notification star. AnimateTaskMark flies a copy of the star
 * to it, then re-runs the check, which also runs on every CheckTasks event and once shortly after
 * Start.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TasksManager : MonoBehaviour
{
	[SerializeField] private Image _notifStar;
	[SerializeField] private TaskItem _template;
	[SerializeField] private GameObject _taskAvailableP1;
	[SerializeField] private GameObject _taskAvailableP2;
	public VerticalLayoutGroup LayoutGroup;

	private RectTransform _notifFlying;

	private TaskBase[] _tasks;
	private Sequence _sequence;
	private bool _hasNotif;
	public bool HasNotif
	{
		get { return _hasNotif; }
		// Setting the value switches both indicator objects together.
		private set
		{
			_taskAvailableP1.SetActive(value);
			_taskAvailableP2.SetActive(value);
			_hasNotif = value;
		}
	}

	public TaskBase this[int index]
	{
		get { return _tasks[index]; }
	}

	private void Awake()
	{
		// This order sets the row order and the NextTask chain.
		_tasks = new TaskBase[]
		{
			new TaskFirstTapUpgrade(),
			new TaskFirstBuilding(),
			new TaskTutorTapUpgrade(),
			new TaskFirstMafia(),
			new TaskFirstAutocollect(),
			new TaskFirstSuperability(),
			new TaskFirstResurrection(),
			new TaskVote(),
		};
		EventManager.CheckTasks += EventManagerOnCheckTasks;
		HasNotif = false;
		for (var i = 0; i < _tasks.Length; i++)
		{
			var go = Instantiate(_template.gameObject);
			go.transform.SetParent(_template.transform.parent);
			go.transform.localScale = Vector3.one;
			go.transform.SetAsLastSibling();
			// Init runs before SetActive so the row's OnEnable sees the right index.
			go.GetComponent<TaskItem>().Init(i);
			go.SetActive(true);
			_tasks[i].ScrolItem = go;

			// The last task keeps NextTask unset.
			if (_tasks.Length > i + 1)
			{
				_tasks[i].NextTask = _tasks[i + 1];
			}
		}
		var notif = Instantiate(_notifStar.gameObject);
		_notifFlying = notif.GetComponent<RectTransform>();
		var root = transform.root;
		// The flying star is placed under the root's last child so it renders above the panels
		// drawn before it.
		_notifFlying.SetParent(root.GetChild(root.childCount - 1));
		_notifFlying.localScale = Vector3.one;
		_notifFlying.GetComponent<Image>().enabled = true;
		notif.SetActive(false);
	}

	private void OnDestroy()
	{
		EventManager.CheckTasks -= EventManagerOnCheckTasks;
	}

	private IEnumerator Start()
	{
		// The first check waits half a second after Start.
		yield return new WaitForSeconds(.5f);
		EventManagerOnCheckTasks();
	}

	private void EventManagerOnCheckTasks()
	{
		bool hasNotif = false;
		{
			foreach (var task in _tasks)
			{
				if (!task.Completed && task.Achieved)
				{
					hasNotif = true;
				}
			}
		}
		HasNotif = hasNotif;
		if (_sequence != null)
		{
			// The old loop is killed first so shakes do not stack, and it is left stopped when
			// nothing is pending.
			_sequence.Kill();
		}
		if (hasNotif)
		{
			_sequence = DOTween.Sequence();
			// Shakes for 0.5 s, pauses for 5 s, and repeats without end (-1 loops).
			_sequence.Append(_notifStar.transform.DOShakePosition(.5f, 9, 10, 90, false));
			_sequence.AppendInterval(5);
			_sequence.SetLoops(-1);
			_sequence.Play();
		}
		AchievementsManager.Instance.CheckAvailability();
	}

	public void AnimateTaskMark(Vector3 pos)
	{
		// The task whose mark is flying is not counted yet. With one pending task, the indicators
		// stay off until the star lands and the check turns them on.
		HasNotif = AchivedCount() > 1;
		_notifStar.transform.DOKill();
		_notifFlying.gameObject.SetActive(true);
		_notifFlying.position = pos;
		_notifFlying.SetAsLastSibling();
		_notifFlying.transform.DOMove(_notifStar.transform.position, 1.5f).SetEase(Ease.InOutExpo).OnComplete(() =>
		{
			_notifFlying.gameObject.SetActive(false);
			EventManagerOnCheckTasks();
		});
	}

	private int AchivedCount()
	{
		var notifCount = 0;
		foreach (var task in _tasks)
		{
			if (task.Achieved && !task.Completed)
			{
				notifCount++;
			}
		}
		return notifCount;
	}
}
