/*
 * Queues texts for the law voting popup and shows them one at a time: Add displays at once only
 * while the popup is inactive, and ShowNext shows the next text or closes the popup once the queue
 * is empty.
 */
using System.Collections.Generic;

public class ConcilPopupQueue
{
	private static Queue<string> _queue = new Queue<string>(2);

	public static void Add(string item)
	{
		_queue.Enqueue(item);
		if (!Game.Instance.LawVotingPopup.Active)
		{
			ShowNext();
		}
	}

	public static void ShowNext()
	{
		if (_queue.Count == 0)
		{
			if (Game.Instance.LawVotingPopup.Active)
			{
				Game.Instance.LawVotingPopup.Close();
			}
			return;
		}
		Game.Instance.LawVotingPopupText.text = _queue.Dequeue();
		Game.Instance.LawVotingPopup.Show();
	}
}
