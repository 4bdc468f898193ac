// Stand-in for the Unity engine (UnityEngine), written from the game's calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Renders nothing. Once a frame (after Update, LateUpdate and coroutines, where Unity renders) each
	/// enabled camera on an active object sends OnPostRender to the enabled scripts on its object.
	/// </summary>
	public class Camera : Behaviour
	{
		[SerializeField] private RenderTexture m_TargetTexture;

		public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }

		private static readonly Dictionary<Type, MethodInfo> PostRenderMethods = new Dictionary<Type, MethodInfo>();

#pragma warning disable CA2255 // the stand-in's cameras join the frame loop as soon as the assembly loads
		[System.Runtime.CompilerServices.ModuleInitializer]
#pragma warning restore CA2255
		internal static void HookFrames() { EngineLoop.OnFrame += PostRenderAll; }

		private static void PostRenderAll()
		{
			foreach (var cam in FindObjectsOfType<Camera>())
			{
				if (cam == null || !cam.isActiveAndEnabled) continue;
				foreach (var script in cam.GetComponents<MonoBehaviour>())
				{
					if (script == null || !script.isActiveAndEnabled) continue;
					var type = script.GetType();
					MethodInfo m;
					if (!PostRenderMethods.TryGetValue(type, out m))
						PostRenderMethods[type] = m = type.GetMethod("OnPostRender", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
					if (m == null) continue;
					try { m.Invoke(script, null); }
					catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
				}
			}
		}
	}

	public class Material : Object
	{
		[SerializeField] private Color m_Color = Color.white;
		private readonly HashSet<string> _keywords = new HashSet<string>();

		public Color color { get { return m_Color; } set { m_Color = value; } }
		/// <summary>
		/// Keywords are only recorded in this stub and change nothing; in Unity, enabling a keyword
		/// selects the matching shader variant for this material.
		/// </summary>
		public void EnableKeyword(string keyword) { _keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { _keywords.Remove(keyword); }
	}

	public class Sprite : Object { }

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public enum RenderTextureFormat { ARGB32 = 0 }

	public class RenderTexture : Texture
	{
		/// <summary>
		/// The depth and format arguments are ignored in this stub and only the size is kept; Unity
		/// uses them to set the texture's depth buffer and color format.
		/// </summary>
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Renderer : Component
	{
		[SerializeField] private bool m_Enabled = true;
		[SerializeField] private string m_SortingLayerName = "Default";
		[SerializeField] private int m_SortingOrder;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public string sortingLayerName { get { return m_SortingLayerName; } set { m_SortingLayerName = value; } }
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
	}

	public class SpriteRenderer : Renderer
	{
		[SerializeField] private Color m_Color = Color.white;
		[SerializeField] private bool m_FlipX;
		[SerializeField] private Sprite m_Sprite;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
		public bool flipX { get { return m_FlipX; } set { m_FlipX = value; } }
	}

	public class MeshRenderer : Renderer { }

	/// <summary>No glyphs are rendered, so requests for characters have nothing to fill and the texture is never rebuilt.</summary>
	public class Font : Object
	{
#pragma warning disable 67
		public static event Action<Font> textureRebuilt;
#pragma warning restore 67

		public void RequestCharactersInTexture(string characters, int size) { }
	}
}
