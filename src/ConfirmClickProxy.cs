/*
 * Makes a button a two-step confirm. The first click swaps _step1 for _step2 for five seconds. A
 * second click within that window resets and fires _onClick, and Update reverts once the window
 * ends.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmClickProxy : MonoBehaviour
{
	[SerializeField]
	private GameObject _step1;

	[SerializeField]
	private GameObject _step2;

	[SerializeField]
	private Button.ButtonClickedEvent _onClick;

	private bool _firstClicked;

	private float _firstClickedTimer;

	/// <summary>
	/// The setter keeps both step objects in line with the flag and sets or clears the deadline.
	/// </summary>
	private bool FirstClicked
	{
		get
		{
			return _firstClicked;
		}
		set
		{
			_firstClicked = value;
			_step1.SetActive(!value);
			_step2.SetActive(value);
			if (value)
			{
				_firstClickedTimer = Time.realtimeSinceStartup + 5f;
			}
			else
			{
				_firstClickedTimer = 0f;
			}
		}
	}

	[UsedImplicitly]
	public void Click()
	{
		if (!FirstClicked)
		{
			FirstClicked = true;
			return;
		}
		FirstClicked = false;
		_onClick.Invoke();
	}

	private void Update()
	{
		// While unarmed the deadline is 0, so this resets every frame. realtimeSinceStartup keeps
		// the timeout independent of time scale.
		if (_firstClickedTimer < Time.realtimeSinceStartup)
		{
			FirstClicked = false;
		}
	}
}
