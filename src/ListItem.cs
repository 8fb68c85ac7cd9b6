/*
 * Shows one JSON entry's label and value text. The value turns highlightColor when a true
 * "highlight" key is present.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class ListItem : MonoBehaviour
{
	public Text txtLabel, txtValue;
	public JsonData itemData;
	public Color highlightColor;
	/// <summary>
	/// Stays null until the first render that has txtValue, then holds the colour that
	/// non-highlighted values use.
	/// </summary>
	private Color? normalColor;

	protected virtual void Start()
	{
		
	}
		
	protected virtual void Update()
	{
		
	}

	public virtual void RenderItem(JsonData _itemData)
	{
		itemData = _itemData;

		if (txtLabel != null) 
			txtLabel.text = (itemData == null) ? string.Empty : itemData["label"].ToString();
		
		if (txtValue != null) 
		{
			txtValue.text = (itemData == null) ? string.Empty : itemData["value"].ToString();
			// The first render keeps the text's own colour, so a reused item loses the highlight.
			if (normalColor == null) normalColor = txtValue.color;
			txtValue.color = (itemData != null && itemData.ContainsKey("highlight") && itemData["highlight"].ToBool()) ? highlightColor : normalColor.Value;
		}
	}
}
