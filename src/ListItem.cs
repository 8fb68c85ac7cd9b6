using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class ListItem : MonoBehaviour
{
	public Text txtLabel, txtValue;
	public JsonData itemData;
	public Color highlightColor;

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
			// Highlight only ever sets the colour and never resets it, so reused items keep it.
			if (itemData.ContainsKey("highlight") && itemData["highlight"].ToBool()) txtValue.color = highlightColor;
		}
	}
}
