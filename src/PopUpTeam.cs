using LitJson;

/// <summary>
/// The galaxy team pop-up (issue 7 writes it). For now only what ListItemUpgrade's galaxy path
/// names, so that it compiles.
/// </summary>
public class PopUpTeam : PopUpBase {
	public int heroLevel;
	public int selectedUpgradeIndex = -1;

	public JsonData GetItemDataAt(int index) {
		throw new System.NotImplementedException("the galaxy team's upgrade rows: issue 7");
	}
}
