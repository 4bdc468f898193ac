/*
 * Plays one of two popup sounds on each enable, chosen by _useSecond.
 */
using UnityEngine;

public class PopupSound : MonoBehaviour
{
    [SerializeField]
    private bool _useSecond;

	private void OnEnable()
	{
	    if (_useSecond)
	        SoundManager.PlayPopup2();
	    else
            SoundManager.PlayPopup();
	}
}
