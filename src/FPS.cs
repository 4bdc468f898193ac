/*
 * Shows frames per second on the attached Text, smoothing 1 / deltaTime with SmoothDamp over about
 * a second.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPS : MonoBehaviour
{
	private Text _txt;

	private float _smoothedFps;

	private float _smoothVelocity;

	private void Awake()
	{
		_txt = GetComponent<Text>();
	}

	private void LateUpdate()
	{
		_smoothedFps = Mathf.SmoothDamp(_smoothedFps, 1f / Time.deltaTime, ref _smoothVelocity, 1f);
		_txt.text = _smoothedFps.ToString("0");
	}
}
