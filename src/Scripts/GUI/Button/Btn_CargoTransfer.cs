/*
 * Runs a cargo-transfer command as a two-step interaction. OnPress enters target mode: it sets the
 * cursor, tells the UnitGUI it is waiting for a target and takes an escape level. Update then
 * checks each frame for escape or a select key, raycasts from the mouse and accepts only Unit or
 * Asteroid hits. On a valid hit it queues a load or unload route item on whichever side is a
 * station. StopCargoTrItf undoes the target-mode state after escape, after a valid hit and on
 * destroy.
 */
using UnityEngine;

public class Btn_CargoTransfer : MonoBehaviour {
	
	/* local and managed references */
	public GameObject rootUIPanel;
	public BtnSubMenu_Cargo parent;
	GameObject activeUnit;
	Unit activeUnitUnit;
	
	/* interface state */
	bool waitingForTarget;
	int localEscLevel;
	
	/* settings */
	public bool transferTo = true;
	public string amount = "All";
	public MCargo.CargoType cargoType = MCargo.CargoType.Mass;

	// Use this for initialization
	void Start () {
		// The active unit is read only here, so transfers use the unit that was active when the
		// button started, and activeUnitUnit stays null if there was none.
		activeUnit = rootUIPanel.GetComponent<UnitGUI>().getActiveUnit();
		if (activeUnit) {  activeUnitUnit = activeUnit.GetComponent<Unit>();  }
	}
	
	// Update is called once per frame
	void Update () {
		if (waitingForTarget) {
			
			// esc
			if (LevelEngine.EscLevelReached(localEscLevel)) {  StopCargoTrItf();  return;  }
			
			// target selection
			if (KeyCombinationsHandler.Check("SelectTarget", KeyCombination.WhenEvent.OnPress)
				|| KeyCombinationsHandler.Check("SelectTargetQueue", KeyCombination.WhenEvent.OnPress) ) {
				LevelEngine.IgnoreInputs();
				
				Ray ray = Camera.main.ScreenPointToRay( Input.mousePosition); 
				RaycastHit hitInfo;
	   			if (Physics.Raycast(ray, out hitInfo, 1000, -1025)) {
					GameObject target = hitInfo.collider.gameObject;
					
					// handle only valid targets
					if (target.tag == "Unit" || target.tag == "Asteroid") {
						// Fields are pipe-joined: amount, the cargo type's integer value, and L or
						// A from the parent's TrLimit; e.g. amount "All" with TrLimit set gives
						// "All|n|L", n being the enum value.
						string transferDetails = amount +"|"+ (int) cargoType +"|"+ (parent.TrLimit ? "L" : "A");
						
						// if activeUnit is a static base
						if ((int) activeUnitUnit.GetUnitCategory() == (int) Unit.UnitCategorys.Station) {
						
							// Without the append modifier the station's existing route is cleared
							// first, so the new item replaces it instead of queuing behind it.
							if ( ! KeyCombinationsHandler.Check("AppendOrderMod")) {
								activeUnitUnit.clearRoute();
							}
							
							if (transferTo) {  activeUnitUnit.addRoutetarget(new RouteItem(RouteItem.RouteItemType.unload, target, transferDetails));  }
							else	   	    {  activeUnitUnit.addRoutetarget(new RouteItem(RouteItem.RouteItemType.load, target, transferDetails));  }
							
							activeUnitUnit.startRoute();
						}
						// in all other cases
						else {
							Unit targetUnit = target.GetComponent<Unit>();
							// A non-station active unit hands the order to the target station with
							// the direction flipped, so transferTo makes the station load from the
							// active unit. A non-station target queues nothing but still ends
							// selection below.
							if (targetUnit && (int) targetUnit.GetUnitCategory() == (int) Unit.UnitCategorys.Station) {
								if ( ! KeyCombinationsHandler.Check("AppendOrderMod")) {
									targetUnit.clearRoute();
								}
								
								if (transferTo) {  targetUnit.addRoutetarget(new RouteItem(RouteItem.RouteItemType.load, activeUnit, transferDetails));  }
								else 		    {  targetUnit.addRoutetarget(new RouteItem(RouteItem.RouteItemType.unload, activeUnit, transferDetails));  }
								
								targetUnit.startRoute();
							}
						}
						
						StopCargoTrItf();
					}
				}
			}
		}
	}
	
	void OnPress(bool isPressed) {
		if (isPressed) {
			LevelEngine.IgnoreInputs();
			
			rootUIPanel.GetComponent<UnitGUI>().waitForActionTarget(true);
			waitingForTarget = true;
			UIMouseCursor.Set(UIMouseCursor.Mode.selectUnitAsteroid);
			
			// check for other engaged interface elements
			if (localEscLevel == 0) {  localEscLevel = LevelEngine.EscLevelUp();  }
		}
	}
	
	void OnDestroy() {
		StopCargoTrItf();
	}
	
	/// <summary>
	/// Zeroing localEscLevel lets the next OnPress request a fresh escape level.
	/// </summary>
	void StopCargoTrItf() {
		localEscLevel = 0;
		waitingForTarget = false;
		UIMouseCursor.Set(UIMouseCursor.Mode.standart);
		rootUIPanel.GetComponent<UnitGUI>().waitForActionTarget(false);
	}
}
