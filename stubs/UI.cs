// Stands in for Unity UI (namespace UnityEngine.UI: Graphic, Text, Image, RawImage, Selectable,
// Button, Toggle, Dropdown, InputField) and the UnityEngine types that belong to UI (RectTransform,
// Canvas, CanvasGroup, TextAnchor). Nothing is laid out or drawn: the components keep the values the
// scripts and the host give them and fire their events.
// - UI components are Behaviours of the stand-in engine (Unity derives them from UIBehaviour, a
//   MonoBehaviour; here they have no script lifecycle).
// - RectTransform is the GameObject's Transform. anchoredPosition is read and written as the local
//   x/y position (as if anchors and pivot meet at the parent's pivot); sizeDelta is kept as given
//   (the host sets the canvas's size); no layout is computed.
// - Clicking: the host "clicks" a Button with button.onClick.Invoke() (checking interactable if it
//   wants), and flips a Toggle with toggle.isOn = !toggle.isOn.
// - Toggle.isOn fires onValueChanged when the value changes. Dropdown.value clamps to the options,
//   does nothing when unchanged or when there are no options, refreshes the caption and fires
//   onValueChanged, as Unity does.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft = 0,
		MiddleLeft = 3,
		MiddleRight = 5,
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 anchoredPosition {
			get { Vector3 p = localPosition; return new Vector2(p.x, p.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
	}

	public sealed class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : Behaviour
	{
		public Color color { get; set; } = Color.white;
	}

	public class Text : Graphic
	{
		string m_Text = string.Empty;

		public string text {
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}

		public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
	}

	public class Image : Graphic
	{
		float m_FillAmount = 1f;

		// Clamped to 0..1, as Unity does.
		public float fillAmount {
			get { return m_FillAmount; }
			set { m_FillAmount = value < 0f ? 0f : value > 1f ? 1f : value; }
		}
	}

	public class RawImage : Graphic
	{
		public Texture texture { get; set; }
	}

	public class Selectable : Behaviour
	{
		public bool interactable { get; set; } = true;
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick {
			get { return m_OnClick; }
		}
	}

	public class Toggle : Selectable
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		public ToggleEvent onValueChanged = new ToggleEvent();

		bool m_IsOn;

		public bool isOn {
			get { return m_IsOn; }
			set {
				if (m_IsOn == value) return;
				m_IsOn = value;
				onValueChanged.Invoke(m_IsOn);
			}
		}
	}

	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			public OptionData(string text) { this.text = text; }
			public string text { get; set; }
		}

		[Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		List<OptionData> m_Options = new List<OptionData>();
		DropdownEvent m_OnValueChanged = new DropdownEvent();
		int m_Value;

		// The Text that shows the selected option (set by the host; may be null).
		public Text captionText { get; set; }

		public List<OptionData> options {
			get { return m_Options; }
		}

		public DropdownEvent onValueChanged {
			get { return m_OnValueChanged; }
		}

		public int value {
			get { return m_Value; }
			set {
				if (value == m_Value || m_Options.Count == 0) return;
				m_Value = value < 0 ? 0 : value > m_Options.Count - 1 ? m_Options.Count - 1 : value;
				RefreshShownValue();
				m_OnValueChanged.Invoke(m_Value);
			}
		}

		public void ClearOptions()
		{
			m_Options.Clear();
			m_Value = 0;
			RefreshShownValue();
		}

		public void AddOptions(List<string> options)
		{
			foreach (string s in options)
				m_Options.Add(new OptionData(s));
			RefreshShownValue();
		}

		public void RefreshShownValue()
		{
			if (captionText == null) return;
			captionText.text = m_Options.Count > 0 && m_Value >= 0 && m_Value < m_Options.Count
				? m_Options[m_Value].text ?? string.Empty
				: string.Empty;
		}
	}

	public class InputField : Selectable
	{
		string m_Text = string.Empty;

		public string text {
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}
	}
}
