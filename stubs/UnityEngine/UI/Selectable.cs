// Stand-in for the Unity engine (UnityEngine.UI), written from the game's calls.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		[SerializeField] private Color m_DisabledColor;

		public Color disabledColor { get { return m_DisabledColor; } set { m_DisabledColor = value; } }
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		[SerializeField] private bool m_Interactable = true;
		[SerializeField] private Graphic m_TargetGraphic;
		[SerializeField] private ColorBlock m_Colors;

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; } }
		public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }
		public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }

		/// <summary>Interactable, and no enabled CanvasGroup above (or on) it turns interaction off.</summary>
		public virtual bool IsInteractable()
		{
			if (!m_Interactable) return false;
			for (var t = transform; t != null; t = t.parent)
			{
				var group = t.GetComponent<CanvasGroup>();
				if (group != null && group.enabled && !group.interactable) return false;
			}
			return true;
		}

		/// <summary>A press only changes how the element would be drawn; nothing is drawn here.</summary>
		public virtual void OnPointerDown(PointerEventData eventData) { }

		public virtual void OnPointerUp(PointerEventData eventData) { }
	}

	/// <summary>A click (OnPointerClick from the host) invokes onClick when the button is active and interactable.</summary>
	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return m_OnClick ?? (m_OnClick = new ButtonClickedEvent()); } set { m_OnClick = value; } }

		private void Press()
		{
			if (!IsActive() || !IsInteractable()) return;
			onClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			Press();
		}
	}
}
