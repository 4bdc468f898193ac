// Stand-in for the Unity engine (UnityEngine.UI), written from the game's calls.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>
	/// A click (OnPointerClick from the host) flips isOn when active and interactable. Setting isOn raises
	/// onValueChanged when the value changes; turning one on in an active group turns the others off,
	/// and the last one on stays on unless the group allows switching off.
	/// </summary>
	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] private ToggleGroup m_Group;
		[SerializeField] private bool m_IsOn;
		[SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();

		public ToggleEvent onValueChanged { get { return m_OnValueChanged ?? (m_OnValueChanged = new ToggleEvent()); } set { m_OnValueChanged = value; } }

		/// <summary>Joining a group while on turns the group's other toggles off.</summary>
		public ToggleGroup group
		{
			get { return m_Group; }
			set
			{
				m_Group = value;
				if (value != null && m_IsOn && IsActive()) value.NotifyToggleOn(this);
			}
		}

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				bool old = m_IsOn;
				if (old == value) return;
				m_IsOn = value;
				if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
				{
					if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
					{
						m_IsOn = true;
						m_Group.NotifyToggleOn(this);
					}
				}
				if (m_IsOn != old) onValueChanged.Invoke(m_IsOn);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Left) return;
			if (!IsActive() || !IsInteractable()) return;
			isOn = !isOn;
		}
	}

	/// <summary>Its toggles are the active, enabled ones whose group is this one (as Unity registers them on enable).</summary>
	public class ToggleGroup : UIBehaviour
	{
		[SerializeField] private bool m_AllowSwitchOff;

		public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

		private List<Toggle> Toggles()
		{
			var list = new List<Toggle>();
			foreach (var t in FindObjectsOfType<Toggle>())
				if (t.group == this && t.isActiveAndEnabled) list.Add(t);
			return list;
		}

		internal void NotifyToggleOn(Toggle toggle)
		{
			foreach (var t in Toggles())
				if (t != toggle) t.isOn = false;
		}

		public bool AnyTogglesOn()
		{
			foreach (var t in Toggles())
				if (t.isOn) return true;
			return false;
		}

		public void SetAllTogglesOff()
		{
			bool old = m_AllowSwitchOff;
			m_AllowSwitchOff = true;
			try
			{
				foreach (var t in Toggles()) t.isOn = false;
			}
			finally { m_AllowSwitchOff = old; }
		}
	}
}
