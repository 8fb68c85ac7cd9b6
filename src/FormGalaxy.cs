using UnityEngine.UI;

/// <summary>
/// The galaxy form (issue 7 writes it). For now only what ListItemUpgrade's galaxy path names, so
/// that it compiles; in the menu it is never open, so stat rows take the single-hero path.
/// </summary>
public class FormGalaxy : FormBase {
	public int selectedHeroIndex;
	public Text txtPowerRating;
	public PopUpTeam popUpTeam;
}
