/*
 * Paged help popup that shows the title and description of the current CONFIG_HELP entry. Next and
 * Back wrap around at either end, and the pageIndex setter keeps the "n/total" label in sync.
 * Opening always starts at the first page, and Show ignores its argument.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopUpHelp : PopUpBase {
	public Text txtTitle;
	public Text txtDesc;
	public Text txtPageNumber;
	int _pageIndex = 0;
	/// <summary>
	/// Setting the page also rewrites the page label, so 0 shows as "1/total".
	/// </summary>
	public int pageIndex { set{
			_pageIndex = value;

			txtPageNumber.text = (_pageIndex + 1) + "/" + ConfigManager.CONFIG_HELP.Count;
		} get{
			return _pageIndex;
		}}

	public void Show(int pId) {
		Open();
	}

	public override void Close ()
	{
		base.Close ();
	}

	public void OnClickNext() {
		// Next after the last page wraps to 0, and Back from 0 wraps to the last page.
		if (pageIndex < (ConfigManager.CONFIG_HELP.Count - 1)) {
			pageIndex++;
		} else {
			pageIndex = 0;
		}

		ShowPage(pageIndex);
	}

	public void OnClickBack() {
		if (pageIndex > 0) {
			pageIndex--;
		} else {
			pageIndex = ConfigManager.CONFIG_HELP.Count - 1;
		}

		ShowPage(pageIndex);
	}

	public void ShowPage(int index) {
		pageIndex = index;
		txtTitle.text = ConfigManager.CONFIG_HELP[index]["title"].ToString();
		txtDesc.text = ConfigManager.CONFIG_HELP[index]["desc"].ToString();
	}

	public override void Open ()
	{
		base.Open ();

		ShowPage(0);
	}
}
