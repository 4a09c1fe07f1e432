using UnityEngine;

/// <summary>
/// Row layout for the SDK test screens' immediate-mode GUI: controls are placed left to right,
/// each as wide as the given percent of the screen width, and NextRow starts a new row below.
/// </summary>
public class TutorialGUIUtil
{
	const int m_defaultWidthPercent = 25;

	public float buttonHeight;

	float m_spacing;
	float m_x;
	float m_y;

	public TutorialGUIUtil()
	{
		buttonHeight = Screen.height * 0.07f;
		m_spacing = Screen.width * 0.02f;
		Reset();
	}

	/// <summary>Back to the top left corner, once per drawn frame.</summary>
	public void Reset()
	{
		m_x = m_spacing;
		m_y = m_spacing;
	}

	public void NextRow()
	{
		m_x = m_spacing;
		m_y += buttonHeight + m_spacing;
	}

	/// <summary>The next place in the row; the row moves on past it.</summary>
	public Rect GetRect(int widthPercent)
	{
		Rect rect = new Rect(m_x, m_y, Screen.width * widthPercent / 100f, buttonHeight);
		m_x += rect.width + m_spacing;
		return rect;
	}

	public void Label(int widthPercent, string text)
	{
		GUI.Label(GetRect(widthPercent), text);
	}

	public void Label(Rect rect, string text)
	{
		GUI.Label(rect, text);
	}

	public bool Button(string text)
	{
		return GUI.Button(GetRect(m_defaultWidthPercent), text);
	}

	public bool Button(Rect rect, string text)
	{
		return GUI.Button(rect, text);
	}

	public string Textfield(int widthPercent, string text)
	{
		return GUI.TextField(GetRect(widthPercent), text);
	}

	public string Textfield(string text)
	{
		return Textfield(m_defaultWidthPercent, text);
	}
}
