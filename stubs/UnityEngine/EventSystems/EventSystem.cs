// Stand-in for the Unity engine (UnityEngine.EventSystems), written from the game's calls.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		/// <summary>True while the component is enabled on an active object.</summary>
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	/// <summary>
	/// The host plays the input module: it builds the pointer events and sends them to the handlers
	/// while an enabled EventSystem is on an active object. Disabling it blocks input, as in Unity.
	/// </summary>
	public class EventSystem : UIBehaviour
	{
		[SerializeField] private int m_DragThreshold = 10;

		/// <summary>Pixels a pointer must move before a press becomes a drag (and no longer a click).</summary>
		public int pixelDragThreshold { get { return m_DragThreshold; } set { m_DragThreshold = value; } }
	}
}
