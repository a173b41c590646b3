using UnityEngine;

public class Btn_RouteToggle : MonoBehaviour {
	
	/* local and remote references */
	public GameObject rootUIPanel;
	UISprite routeBG;
	
	// Use this for initialization
	void Start () {
		// A "BG" child with a UISprite is required.
		routeBG = gameObject.transform.FindChild("BG").GetComponent<UISprite>();
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	void OnPress(bool isPressed) {
		if (isPressed) {
			LevelEngine.IgnoreInputs();
			
			GameObject activeUnit = rootUIPanel.GetComponent<UnitGUI>().getActiveUnit();
			if (activeUnit) {
				// The sprite follows the value RouteToggleRepeating returns: true shows the
				// repeating route sprite.
				if (activeUnit.GetComponent<Unit>().RouteToggleRepeating()) {
					routeBG.spriteName = "btn_MoveRouteRep";
				}
				else {
					routeBG.spriteName = "btn_MoveRoute";
				}
			}
		}
	}
}
