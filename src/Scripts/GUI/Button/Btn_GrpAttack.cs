using UnityEngine;

/// <summary>
/// Group attack button: keys or clicks toggle broadside and fire mode, or arm target selection; the
/// next click on a visible enemy orders the whole group to attack.
/// </summary>
public class Btn_GrpAttack : MonoBehaviour {
	
	/* local and remote references */
	[SerializeField] GroupGUI groupGUI;
	[SerializeField] UISprite ind_AttackMode;
	
	/* interface */
	bool waitForTarget;
	int localEscLevel;


	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
		// not in in uninteruptable interface update mode
		if ( ! waitForTarget) {
			// Hotkeys do nothing while no group is active.
			if (groupGUI.ActiveGroup == null) {  return;  }
			
			// full attack
			if (KeyCombinationsHandler.Check("UnitIAttack", KeyCombination.WhenEvent.OnPress)) {
				StartItf();
			}
			
			// broadside
			else if (KeyCombinationsHandler.Check("UnitISBroadside", KeyCombination.WhenEvent.OnPress)) {
				groupGUI.ActiveGroup.SwitchBroadside();
			}
			
			// fire mode cycle
			else if (KeyCombinationsHandler.Check("UnitISFireMode", KeyCombination.WhenEvent.OnPress)) {
				SwitchAttackMode();
			}
		}
		
		// in uninteruptable interface update mode
		else {
			
			// esc
			if (LevelEngine.EscLevelReached(localEscLevel)) {  StopItf();  return;  }
			
			// target selection
			if (KeyCombinationsHandler.Check("SelectTarget", KeyCombination.WhenEvent.OnPress)) {
				LevelEngine.IgnoreInputs();
				
				Ray ray = Camera.main.ScreenPointToRay( Input.mousePosition); 
				RaycastHit hitInfo;
	   			if (Physics.Raycast(ray, out hitInfo, 1000, -1025)) {
					GameObject target = hitInfo.collider.gameObject;	
					
					// only valid target
					if (target.tag == "Unit" || target.tag == "CaUnit") {
						// Both "Unit" and "CaUnit" objects are expected to carry a Unit component.
						Unit tUnit = target.GetComponent<Unit>();
						// Friendly or hidden units leave the selection open, so a wrong click does
						// not cancel the order.
						if (tUnit.Owner.IsEnemyOf(NetworkMaster.LocalPlayer) && tUnit.IsVisibleFor(NetworkMaster.LocalPlayer, true)) {
							groupGUI.ActiveGroup.AttackTarget(target);
							StopItf();
						}
					}
				}
			
			}
		}
		
	}
	
	// OnEnable is called each time the button is enabled, the first time it will be called right before Start()
	void OnEnable() {
		// The indicator follows the group's first member (index 0), if it exists.
		if (groupGUI.ActiveGroup != null && groupGUI.ActiveGroup.GetMUnit(0)) {
			UpdateIndAttackMode( groupGUI.ActiveGroup.GetMUnit(0).AttackMode );
		}
	}
	
	void OnPress(bool isPressed) {
		if (isPressed) {
			if (groupGUI.ActiveGroup == null) {  return;  }
			LevelEngine.IgnoreInputs();
			
			// activate attack via button
			if (KeyCombinationsHandler.Check("SelectTarget", KeyCombination.WhenEvent.OnPress)) {
				StartItf();
			}
			
			// fire mode cycle
			if (KeyCombinationsHandler.Check("UnitIToggleMode2", KeyCombination.WhenEvent.OnPress)) {
				// These checks are separate ifs, so one press can match several combinations.
				SwitchAttackMode();
			}
			
			// broadside
			if (KeyCombinationsHandler.Check("UnitIToggleMode", KeyCombination.WhenEvent.OnPress)) {
				groupGUI.ActiveGroup.SwitchBroadside();
			}
		}
	}
	
	void SwitchAttackMode() {
		Unit.AttackModes am = groupGUI.ActiveGroup.ToggleAttackMode();
		// A result of maxHashCode leaves the indicator unchanged.
		if (am != Unit.AttackModes.maxHashCode) {  UpdateIndAttackMode(am);  }
	}
	void StartItf() {
		waitForTarget = true;
		UIMouseCursor.Set(UIMouseCursor.Mode.selectEnemyUnit);
		
		// check for other engaged interface elements
		if (localEscLevel == 0) {  localEscLevel = LevelEngine.EscLevelUp();  }
	}
	/// <summary>
	/// Clearing the escape level lets the next StartItf raise a fresh one.
	/// </summary>
	void StopItf() {
		waitForTarget = false;
		UIMouseCursor.Set(UIMouseCursor.Mode.standart);
		localEscLevel = 0;
	}
	
	/// <summary>
	/// Modes without a case keep the current sprite.
	/// </summary>
	void UpdateIndAttackMode(Unit.AttackModes attackMode) {
		switch (attackMode) {
			case Unit.AttackModes.followTarget:
				ind_AttackMode.spriteName = "ind_Follow";
				break;
			case Unit.AttackModes.holdFire:
				ind_AttackMode.spriteName = "ind_HoldFire";
				break;
			case Unit.AttackModes.holdPosition:
				ind_AttackMode.spriteName = "ind_HoldPosition";
				break;
		}
	}
	
}
