using UnityEngine;

/// <summary>
/// Group move button: the next click sends the active group to a unit, asteroid or mission object,
/// or onto a repeating patrol route.
/// </summary>
public class Btn_GrpMove : MonoBehaviour {
	
	/* local and remote references */
	[SerializeField] GroupGUI groupGUI;
	
	/* interface */
	bool itfWaitForTarget;
	int localEscLevel;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
		// in uninteruptable interface update mode
		if (itfWaitForTarget) {
			
			// esc
			if (LevelEngine.EscLevelReached(localEscLevel)) {  StopItf();  }
			
			// target selection
			if (KeyCombinationsHandler.Check("SelectTarget", KeyCombination.WhenEvent.OnPress)) {
				LevelEngine.IgnoreInputs();
				
				Ray ray = Camera.main.ScreenPointToRay( Input.mousePosition); 
				RaycastHit hitInfo;
	   			if (Physics.Raycast(ray, out hitInfo, 1000, -1025)) {
					GameObject target = hitInfo.collider.gameObject;
					
					// move to valid targets
					if (target.tag == "Unit" || target.tag == "Asteroid" || target.tag == "MissionObject") {
						// Targets with a disabled renderer are not moved to and fall through to
						// the patrol check.
						if (target.renderer.enabled) {
							// Without the append modifier the group's current orders are stopped
							// first.
							if ( ! KeyCombinationsHandler.Check("AppendOrderMod")) {
								groupGUI.ActiveGroup.StopAll();
							}
							
							groupGUI.ActiveGroup.PositionHandler.MoveTo(target.transform);
							groupGUI.ActiveGroup.AddRoutetarget(new RouteItem(RouteItem.RouteItemType.movement, target));
							groupGUI.ActiveGroup.StartRoute();
							
							StopItf();
							
							// Leaves before the patrol check so one hit is not handled twice.
							return; // avoid additinal processing
						}
					}
					
					// special case, patrol
					if (target.tag == "PatrolTarget" && target.transform.parent != null && target.transform.parent.name.StartsWith("Patrol")) {
						// A patrol always replaces current orders; the append modifier is not
						// checked.
						groupGUI.ActiveGroup.StopAll();
						
						// move to first target
						groupGUI.ActiveGroup.PositionHandler.MoveTo(target.transform);
						
						// add all route items
						for (int i=1; i < target.transform.parent.childCount; ++i) {
							// The loop starts at child 1, so child 0 is never queued; e.g. a
							// patrol with 4 children queues children 1 to 3 after moving to the
							// clicked point.
							groupGUI.ActiveGroup.AddRoutetarget(new RouteItem(RouteItem.RouteItemType.movement, target.transform.parent.GetChild(i).gameObject));
						}
						
						// set repeating
						groupGUI.ActiveGroup.SetRouteRepeating(true);
						
						// start route
						groupGUI.ActiveGroup.StartRoute();
						
						StopItf();
					}
				}
			}
		}
	}
	
	void OnPress(bool isPressed) {
		if (isPressed) {
			LevelEngine.IgnoreInputs();
			
			UIMouseCursor.Set(UIMouseCursor.Mode.selectUnitAsteroidPatrole);
			itfWaitForTarget = true;
			
			// check for other engaged interface elements
			if (localEscLevel == 0) {  localEscLevel = LevelEngine.EscLevelUp();  }
		}
	}
	
	// stop interface update mode
	void StopItf() {
		// Clearing the escape level lets the next press raise a fresh one.
		UIMouseCursor.Set(UIMouseCursor.Mode.standart);
		itfWaitForTarget = false;
		localEscLevel = 0;
	}

}
