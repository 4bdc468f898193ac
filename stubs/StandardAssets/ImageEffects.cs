// Stand-in for Unity Standard Assets image effects (UnityStandardAssets.ImageEffects), written from the game's calls.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	/// <summary>A screen blur: visual only, so it does nothing here.</summary>
	public class BlurOptimized : MonoBehaviour
	{
		public int downsample = 1;
		public float blurSize = 3f;
		public int blurIterations = 2;
	}
}
