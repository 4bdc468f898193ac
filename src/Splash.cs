/*
 * Runs the startup screen: it shows a hint and a splash image matched to the screen shape, waits
 * for remote parameters, then loads scene 1 in the background and switches to it once at least
 * five seconds have passed since start. The object survives the scene switch so this coroutine can
 * finish the hand-off, then destroys itself and frees the splash sprites.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

// ReSharper disable once CheckNamespace
public class Splash : MonoBehaviour {
	[SerializeField] RectTransform _spinner;
	[SerializeField] GameObject _logo;
	[SerializeField] Image _splashWide;
	[SerializeField] Image _splashSquare;
	[SerializeField] string _splashWideResource;
	[SerializeField] string _splashSquareResource;
	public Text DebugText;
	public Text HintsText;

	public static BigNumber.FastBigNumber[] RpcCostCache;
	public static BigNumber.FastBigNumber[] RpcCostCacheSum;

	AsyncOperation _sceneAsyncOperation;

	IEnumerator Start()
	{
		float logoEnd = Time.realtimeSinceStartup + 5f;
		DontDestroyOnLoad(gameObject);
		Application.backgroundLoadingPriority = ThreadPriority.High;

		StartCoroutine(Hints());
		
		// Show splash
		float aspect = Screen.width/(float)Screen.height;
		Sprite loadedSprite;
		// A 1080x1920 screen gives 0.5625 and uses the wide image; 1536x2048 gives 0.75 and uses
		// the square one.
		if (aspect >= 0.7f)
		{
			loadedSprite = Resources.Load<Sprite>("Splash/"+_splashSquareResource);
			_splashSquare.sprite = loadedSprite;
		}
		else
		{
			loadedSprite = Resources.Load<Sprite>("Splash/"+_splashWideResource);
			_splashWide.sprite = loadedSprite;
		}
		
		
		bool loadedJson = false;
		RemoteParametersOverride.DownloadParameters(b =>
		{
			loadedJson = true;
			// A failed download falls back to default values; loading goes on either way.
			if (!b)
			{
				RemoteParametersOverride.RestoreDefaultMath();
			}
		});
		while (!loadedJson)
		{
			yield return null;
		}

		StartCoroutine(LoadScene());

		yield return new WaitForSeconds(Mathf.Max(0, logoEnd - Time.realtimeSinceStartup));

		_logo.SetActive(false);

		if (aspect >= 0.7f)
		{
			_splashSquare.enabled = true;
		}
		else
		{
			_splashWide.enabled = true;
		}

		yield return null;

		_spinner.Spin(1, 2f);
		
		yield return new WaitForSeconds(.5f);

		RpcCostCache = null;
		
		yield return new WaitForSeconds(.5f);

		// Unity holds an async load just under 0.9 progress while activation is disallowed, so
		// this waits until only activation remains.
		while (_sceneAsyncOperation.progress < 0.89f)
		{
			yield return null;
		}

		// Game time is frozen during activation, so the half-second wait uses real time.
		Time.timeScale = 0;
		_sceneAsyncOperation.allowSceneActivation = true;

		float activationEnd = Time.realtimeSinceStartup + .5f;
		while (activationEnd >= Time.realtimeSinceStartup)
		{
			yield return null;
		}

		Time.timeScale = 1;

		Destroy(gameObject);

		_splashSquare.sprite = null;
		_splashWide.sprite = null;
		loadedSprite = null;

		// Destroy takes effect at the end of the frame, so the coroutine still runs here to drop
		// sprite references before unused assets are unloaded.
		Resources.UnloadUnusedAssets();
		GC.Collect();
		yield return null;

		yield return new WaitForSeconds(.5f);
	}

	IEnumerator LoadScene()
	{
		_sceneAsyncOperation = SceneManager.LoadSceneAsync(1);
		_sceneAsyncOperation.allowSceneActivation = false;

		yield return _sceneAsyncOperation;
	}

	IEnumerator Hints()
	{
		// Collects every localization term under Hints/ and shows one translation picked at
		// random.
		var hintTerms = LocalizationManager.GetTermsList().FindAll(s => s.StartsWith("Hints/"));
		var hints = new List<string>(hintTerms.Count);
		var idxs = new List<int>(hintTerms.Count);
		for (int i = 0; i < hintTerms.Count; i++)
		{
			hints.Add(LocalizationManager.GetTermTranslation(hintTerms[i]));
			idxs.Add(i);
		}

		float t = 0;
		int pick = Random.Range(0, idxs.Count);

		HintsText.text = hints[idxs[pick]];
		idxs.RemoveAt(pick);

		yield break;
	}
}
