/*
 * Gathers the Button, Text and Image components on a set list of objects and switches them between
 * three looks. Enabled restores interactivity and the colors captured on wake, disabled greys them
 * out, and hidden turns the components off. Awake must run first, since it fills the component
 * lists and stores the original colors that Enable puts back.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UIDisableHelper : MonoBehaviour
{
	/// <summary>
	/// Only components sitting directly on these objects are collected, not those on their
	/// children.
	/// </summary>
	[SerializeField] private GameObject[] m_objects = new GameObject[0];
	[SerializeField] private Color m_disabledImageColor = Color.gray;
	[SerializeField] private Color m_disabledTextColor = Color.gray;
	private List<Button> m_buttons = new List<Button>();
	private List<Text> m_texts = new List<Text>();
	private List<Image> m_images = new List<Image>();

	/// <summary>
	/// Parallel to m_images and m_texts by index; each entry holds the color a component had on
	/// wake.
	/// </summary>
	private Color[] m_imageColors;
	private Color[] m_textColors;

	void Awake()
    {
        for (int t_index = 0; t_index < m_objects.Length; t_index++)
        {
		    m_buttons.AddRange(m_objects[t_index].GetComponents<Button>());
		    m_texts.AddRange(m_objects[t_index].GetComponents<Text>());
		    m_images.AddRange(m_objects[t_index].GetComponents<Image>());
        }

		m_imageColors = new Color[m_images.Count];
		for (int i = 0; i < m_images.Count; i++)
		{
			if (m_images[i].material != null && m_images[i].material.HasProperty("_GrayScale"))
			{
				// Images whose material has a _GrayScale property get their own material copy, so
				// setting grayscale on one image does not change other images that share the
				// material.
				m_images[i].material = new Material(m_images[i].material);
			}
			// The colors are read after any material copy, so Enable returns each image to the
			// exact color it had on wake.
			m_imageColors[i] = m_images[i].color;
		}
		
		m_textColors = new Color[m_texts.Count];
		for (int i = 0; i < m_texts.Count; i++)
		{
			m_textColors[i] = m_texts[i].color;
		}
	}

	void Disable()
    {
        for (int t_index = 0; t_index < m_buttons.Count; t_index++)
        {
            // Disabled buttons stay enabled but are not interactable, so they still draw; Hide
            // turns the components off completely.
            m_buttons[t_index].enabled = true;
            m_buttons[t_index].interactable = false;
        }
        for (int t_index = 0; t_index < m_images.Count; t_index++)
        {
            m_images[t_index].enabled = true;
            m_images[t_index].material.SetFloat("_GrayScale", 1f);
            m_images[t_index].color = m_disabledImageColor;
        }
        for (int t_index = 0; t_index < m_texts.Count; t_index++)
        {
            m_texts[t_index].enabled = true;
            m_texts[t_index].color = m_disabledTextColor;
        }
	}

	void Enable()
    {
        for (int t_index = 0; t_index < m_buttons.Count; t_index++)
        {
            m_buttons[t_index].enabled = true;
            m_buttons[t_index].interactable = true;
        }
        for (int t_index = 0; t_index < m_images.Count; t_index++)
        {
            m_images[t_index].enabled = true;
            // A grayscale value of 0 switches the effect off, while Disable sets it to 1.
            m_images[t_index].material.SetFloat("_GrayScale", 0f);
            m_images[t_index].color = m_imageColors[t_index];
         
        }
        for (int t_index = 0; t_index < m_texts.Count; t_index++)
        {
            m_texts[t_index].enabled = true;
            m_texts[t_index].color = m_textColors[t_index];
        }
	}

	void Hide() 
    {
        for (int t_index = 0; t_index < m_buttons.Count; t_index++)
        {
		    m_buttons[t_index].enabled = false;
        }
        for (int t_index = 0; t_index < m_images.Count; t_index++)
        {
            m_images[t_index].enabled = false;
        }
        for (int t_index = 0; t_index < m_texts.Count; t_index++)
        {
            m_texts[t_index].enabled = false;
        }
	}
}
