/*
 * Keeps a static handle to itself, set in Awake, and hands out shared UI components and canvas
 * metrics. Each component getter takes Game.Instance's reference on every call while Game.Instance
 * exists. Otherwise it looks the component up once and keeps it in its field.
 */
using UnityEngine;

public class ReferencesHolder : MonoBehaviour
{
	private static ReferencesHolder _instance;
	private AnimateCrystalls _animateCrystalls;
	private TasksManager _tasksManager;
	private BuyTutor _buyTutor;
	private TechCardManager _techCardManager;
	private AchievementsView _achievementsView;
	private Canvas _canvas;

	public static ReferencesHolder Instance
	{
		get { return _instance; }
		private set { _instance = value; }
	}

	private void Awake()
	{
		// Instance stays null for callers that run before this Awake, and a second holder replaces
		// the first.
		Instance = this;
	}

	public AnimateCrystalls Crystalls
	{
		get
		{
			if (Game.Instance != null)
			{
				_animateCrystalls = Game.Instance.AnimateCrystalls;
			}
			else if (_animateCrystalls == null)
			{
				// A failed scene search is not cached, so it is repeated on the next call.
				_animateCrystalls = FindObjectOfType<AnimateCrystalls>();
			}

			return _animateCrystalls;
		}
	}

	public TasksManager TasksManager
	{
		get
		{
			if (Game.Instance != null)
			{
				_tasksManager = Game.Instance.TasksManager;
			}
			else if (_tasksManager == null)
			{
				_tasksManager = FindObjectOfType<TasksManager>();
			}

			return _tasksManager;
		}
	}

	public BuyTutor BuyTutor
	{
		get
		{
			if (Game.Instance != null)
			{
				_buyTutor = Game.Instance.BuyTutor;
			}
			else if (_buyTutor == null)
			{
				_buyTutor = FindObjectOfType<BuyTutor>();
			}

			return _buyTutor;
		}
	}

	public TechCardManager TechCardManager
	{
		get
		{
			if (Game.Instance != null)
			{
				_techCardManager = Game.Instance.TechCardManager;
			}
			else if (_techCardManager == null)
			{
				// The true argument lets the search include inactive children.
				_techCardManager = GetComponentInChildren<TechCardManager>(true);
			}

			return _techCardManager;
		}
	}

	public AchievementsView AchievementsView
	{
		get
		{
			if (Game.Instance != null)
			{
				_achievementsView = Game.Instance.AchievementsView;
			}
			else if (_achievementsView == null)
			{
				_achievementsView = GetComponentInChildren<AchievementsView>(true);
			}

			return _achievementsView;
		}
	}

	public Vector3 ScreenCenter
	{
		get
		{
			if (_canvas == null)
			{
				// The canvas is fetched once, from this object's children, and is shared with
				// ScreenScale.
				_canvas = GetComponentInChildren<Canvas>();
			}


			// An overlay canvas works in screen pixels, so the center is half the screen size,
			// e.g. (960, 540) for 1920x1080.
			if (_canvas.renderMode == RenderMode.ScreenSpaceOverlay)
			{
				return new Vector3(Screen.width / 2f, Screen.height / 2f);
			}

			return new Vector3(Screen.width / 2f, Screen.height / 2f) * 0
				* _canvas.transform.localScale.x + _canvas.transform.localPosition;
		}
	}

	public float ScreenScale
	{
		get
		{
			if (_canvas == null)
			{
				_canvas = GetComponentInChildren<Canvas>();
			}

			return _canvas.transform.localScale.x;
		}
	}
}
