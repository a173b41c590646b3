/*
 * Shows one unit of the active group as a button. SetUnit binds the unit, picks the sprite and
 * sets the tooltip. Update destroys the button once that unit is gone. OnPress tests center,
 * delete and select key combinations independently, so one press can trigger more than one action.
 */
using UnityEngine;

public class Btn_GroupUnitSelect : MonoBehaviour {
	
	/* local and remote references */
	[SerializeField] GroupGUI groupGUI;
	[SerializeField] CamMovement camMovement;
	GameObject targetUnit;
	bool initialized;

	// Use this for initialization
	void Start () {
		
	}
	
	public void SetUnit(GameObject unit) {
		targetUnit = unit;
		
		UISprite spr = transform.FindChild("BG").GetComponent<UISprite>();
		// The sprite name is the unit object's name minus its first five characters, so the name
		// must be at least five characters long.
		spr.spriteName = unit.name.Substring(5);
		spr.MakePixelPerfect();
		transform.GetComponent<ToolTip>().Text = "GUI-UBtn|"+ targetUnit.GetComponent<Unit>().unitName;
		initialized = true;
	}
	
	// Update is called once per frame
	void Update () {
		// The initialized flag keeps a button that has not been through SetUnit yet from
		// destroying itself.
		if (targetUnit == null && initialized) {  Object.Destroy(gameObject);  }
	}
	
	void OnPress(bool isPressed) {
		if (isPressed) {
			LevelEngine.IgnoreInputs();
			
			if (targetUnit == null) {  return;  }
			
			// center on target
			if (KeyCombinationsHandler.Check("CenterOnTarget", KeyCombination.WhenEvent.OnPress)) {
				camMovement.setCenterHard(targetUnit.transform.position);
			}
			
			// delete target from group
			if (KeyCombinationsHandler.Check("DeleteTarget", KeyCombination.WhenEvent.OnPress)) {
				groupGUI.ActiveGroup.Remove(targetUnit);
				gameObject.SetActive(false);
			}
			
			// select target/group
			if (KeyCombinationsHandler.Check("SelectTarget", KeyCombination.WhenEvent.OnPress)) {
				groupGUI.SetActiveUnit(targetUnit);
			}
		}
	}
	
}
