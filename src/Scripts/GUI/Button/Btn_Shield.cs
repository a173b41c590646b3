using UnityEngine;

public class Btn_Shield : MonoBehaviour {
	
	// local and remote references
	public UnitGUI rootUIPanel;
	public Unit activeUnitUnit;
	public MShield activeModule;
	UISprite uiSpriteBG;

	// Use this for initialization
	void Start () {
		uiSpriteBG = transform.FindChild("BG").GetComponent<UISprite>();
		// Sets the sprite before the first press; activeModule must be assigned before Start.
		UpdateBtnBG();
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	void OnPress(bool isPressed) {
		if (isPressed) {
			LevelEngine.IgnoreInputs();
			
			// toggle shield
			activeModule.ShallBeActive = !activeModule.ShallBeActive;
			// The sprite reflects ShallBeActive, the requested shield state.
			UpdateBtnBG();
		}
	}
	
	void UpdateBtnBG() {
		if (activeModule.ShallBeActive) {
			uiSpriteBG.spriteName = "btn_Shield";
		} else {
			uiSpriteBG.spriteName = "btn_ShieldOff";
		}
		
	}

}
