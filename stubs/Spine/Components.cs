// Stand-in for the Spine runtime for Unity (Spine.Unity), written from the game's calls.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
	/// <summary>Names an animation of the skeleton data in the field <see cref="dataField"/> (inspector only).</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class SpineAnimation : PropertyAttribute
	{
		public string startsWith, dataField;
		public SpineAnimation(string startsWith = "", string dataField = "") { this.startsWith = startsWith; this.dataField = dataField; }
	}

	public class AtlasAsset : ScriptableObject
	{
		public Material[] materials = { new Material() };
	}

	/// <summary>A skeleton's data; nothing is drawn, so it holds only its atlas materials.</summary>
	public class SkeletonDataAsset : ScriptableObject
	{
		public AtlasAsset[] atlasAssets = { CreateInstance<AtlasAsset>() };
	}

	/// <summary>A skeleton on a mesh (not drawn here).</summary>
	[RequireComponent(typeof(MeshRenderer)), PlaceholderType(typeof(SkeletonAnimation))]
	public class SkeletonRenderer : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
	}

	/// <summary>A skeleton whose animation state runs on the frame loop, scaled by <see cref="timeScale"/>.</summary>
	[RequireComponent(typeof(MeshRenderer))]
	public class SkeletonAnimation : SkeletonRenderer
	{
		public float timeScale = 1f;
		[NonSerialized] private Spine.AnimationState _state;

		public Spine.AnimationState state => _state ?? (_state = new Spine.AnimationState(this, () => timeScale));
	}

	/// <summary>A skeleton drawn in the UI (not drawn here); its state runs on the frame loop unless frozen.</summary>
	public class SkeletonGraphic : MaskableGraphic
	{
		public SkeletonDataAsset skeletonDataAsset;
		public float timeScale = 1f;
		public bool freeze;
		[NonSerialized] private Spine.AnimationState _state;

		public Spine.AnimationState AnimationState => _state ?? (_state = new Spine.AnimationState(this, () => freeze ? 0f : timeScale));

		public void Initialize(bool overwrite)
		{
			if (!overwrite && _state != null) return;
			_state?.Stop();
			_state = null;
		}
	}
}
