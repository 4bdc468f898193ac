using UnityEngine;

public class AutoPerformance : MonoBehaviour
{
    private float _smoothedFps;
    private float _fpsVelocity;

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        if(SystemInfo.processorCount < 4 || SystemInfo.processorFrequency < 1700 || SystemInfo.systemMemorySize < 1500 || !SystemInfo.graphicsMultiThreaded)
        {
            DecreaseResolution();
        }
    }

    private void LateUpdate()
    {
        _smoothedFps = Mathf.SmoothDamp(_smoothedFps, 1f / Time.deltaTime, ref _fpsVelocity, 0.5f);

        // Smoothing runs from the first frame, but the check waits 25 s after each scene load
        // while _smoothedFps warms up from 0.
        if(Time.timeSinceLevelLoad < 25)
            return;

        if(_smoothedFps < 12)
        {
            DecreaseResolution();
        }
    }

    private void DecreaseResolution()
    {
        // Scales 75% per side, e.g. 1920×1080 to 1440×810. Removing the component makes this
        // happen once per run.
        Screen.SetResolution((int) (Screen.width * 0.75f), (int) (Screen.height * 0.75f), true);
        Destroy(this);
    }
}
