/*
 * Versus confirmation popup: accepting it closes it through the base class, saves the game and
 * then opens the versus form.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopUpVersus:PopUpBase {
	public Text txtDesc;
	
	public override void Close() {
		base.Close();
	}
	
	public override void Open() {
		base.Open();
	}
	
	public override void OnClickYes() {
		base.OnClickYes();
		
		ConfigManager.SaveGame();
		
		GUIManager.instance.OpenFormVersus();
	}
	
	public override void OnClickNo() {
		base.OnClickNo();
	}
	
	void OnDisable() {
	}
}
