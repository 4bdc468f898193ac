/*
 * Delays and merges money-changed notifications. Trigger arms a frame countdown, and LateUpdate
 * raises EventManager.OnMoneyChangedINTERNAL once it expires. Triggers that arrive while a
 * countdown is running are ignored.
 */
using UnityEngine;

public class DelayMoneyChangedEvent : MonoBehaviour
{
	private static DelayMoneyChangedEvent _instance;

	/// <summary>
	/// -1 means idle, with no pending notification.
	/// </summary>
	private int _skipFrames = -1;

	public int DelayFrames = 3;

	/// <summary>
	/// Created on first use on a new GameObject.
	/// </summary>
	public static DelayMoneyChangedEvent Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject host = new GameObject("DelayMoneyChangedEvent");
				_instance = host.AddComponent<DelayMoneyChangedEvent>();
			}
			return _instance;
		}
	}

	public void Trigger()
	{
		if (_skipFrames < 0)
		{
			_skipFrames = DelayFrames;
		}
	}

	/// <summary>
	/// With DelayFrames 3, successive LateUpdates step 3→2→1→0, and the fourth raises the event and
	/// returns to -1.
	/// </summary>
	private void LateUpdate()
	{
		if (_skipFrames > 0)
		{
			_skipFrames--;
			return;
		}
		if (_skipFrames >= 0)
		{
			EventManager.OnMoneyChangedINTERNAL();
			_skipFrames--;
		}
	}
}
