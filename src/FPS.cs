using UnityEngine;
using UnityEngine.UI;

public class FPS : MonoBehaviour
{
	private Text _txt;

	private float _c;

	private float _cv;

	private void Awake()
	{
		_txt = GetComponent<Text>();
	}

	private void LateUpdate()
	{
		// Smooths the instant frame rate over about 1 second, so the text does not flicker every
		// frame.
		_c = Mathf.SmoothDamp(_c, 1f / Time.deltaTime, ref _cv, 1f);
		_txt.text = _c.ToString("0");
	}
}
