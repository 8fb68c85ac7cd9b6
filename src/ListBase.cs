/*
 * Builds a list of ListItem children from a JSON array. A full render destroys the old items and
 * creates one per element from itemPrefab. A refresh re-renders the existing items in place. With
 * autoWidth, the width becomes itemWidth times the item count.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using UnityEngine.UI;

public class ListBase : MonoBehaviour
{
	public bool autoWidth;
	public float itemWidth;
	public RectTransform rectT;
	public System.Type itemScript;
	public GameObject itemPrefab;
	public JsonData listData;
	public List<ListItem> items;

	void Start()
	{
		
	}
		
	void Update()
	{
		
	}

	public void RenderList(JsonData _listData, bool isRefresh = false)
	{
		listData = _listData;

		if (isRefresh)
		{
			if (items != null)
			{
				for (int i = 0; i < items.Count; i++)
				{
					// A refresh reads listData[i] for each existing item, so the new data needs at
					// least that many elements. Extra elements add no items.
					UpdateItemAt(i, listData[i]);
				}
			}
		}
		else
		{
			//destroy items first
			if (items != null) { for (int i = 0; i < items.Count; i++) Destroy(items[i].gameObject); items.Clear(); }

			//if data is empty
			if (listData == null) return;
			
			//init list with data
			items = new List<ListItem>();
			for (int i = 0; i < listData.Count; i++)
			{
				ListItem item = Instantiate(itemPrefab).GetComponent<ListItem>();
				item.transform.SetParent(transform);
				item.transform.localScale = Vector3.one;
				item.RenderItem(listData[i]);
				items.Add(item);
				GUIManager.AttachUIAudio(item.gameObject);
			}
		}

		if (autoWidth && itemWidth > 0)
		{
			if (rectT == null) rectT = GetComponent<RectTransform>();
			// For example, 4 items with itemWidth 120 give a width of 480.
			rectT.sizeDelta = new Vector2(itemWidth * items.Count, rectT.sizeDelta.y);
		}
	}
	
	public void UpdateItemAt(int index, JsonData itemData)
	{
		items[index].RenderItem(itemData);
	}
}
