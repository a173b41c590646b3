/*
 * Drives a weapon module's button. Start adds a UISelectTarget that accepts asteroids or enemy
 * units, depending on the weapon's targeting type. Update shows the cooldown while it runs and
 * disables target selection until it ends. OnTargetSelect fires the weapon at the chosen piece.
 */
using UnityEngine;

public class Btn_MWeapon : MonoBehaviour {
	
	// field referencing the module (the game logic part) itself
	public MWeapon activeModule;
	
	// ui parts
	UILabel cooldownUIL;
	UISelectTarget selectTarget;

	// Use this for initialization
	void Start () {
		
		// Without a module nothing is set up; cooldownUIL stays null, so Update returns at once.
		if (activeModule == null) {  return;  }
		
		// gain references
		cooldownUIL = transform.FindChild("Lab_Cooldown").GetComponent<UILabel>();
		
		// field
		selectTarget = gameObject.AddComponent<UISelectTarget>();
		UISelectTarget.ValidTarget validTgts;
		switch (activeModule.ModulWeapon.TargetingType) {
		case Projectile.TargetType.Asteroid:
			validTgts = UISelectTarget.ValidTarget.asteroid;
			break;
		default:
			validTgts = UISelectTarget.ValidTarget.enemyUnit;
			break;
		}
		// The callback is passed by name, so it must match OnTargetSelect below.
		selectTarget.Init(validTgts, gameObject, "OnTargetSelect");
	}
	
	// Update is called once per frame
	void Update () {
		
		if (cooldownUIL == null || cooldownUIL == null) {  return;  }
		
		// The label and selection are toggled only when activeSelf changes. The shown time rounds
		// up, e.g. 2.1 seconds displays "3".
		if (activeModule.ModulWeapon.CoolDownFactor != 0) {
			if ( ! cooldownUIL.gameObject.activeSelf) {
				cooldownUIL.gameObject.SetActive(true);
				selectTarget.Active = false;
			}
			cooldownUIL.text = Mathf.CeilToInt(activeModule.ModulWeapon.CoolDownTime).ToString();
		}
		else {
			if (cooldownUIL.gameObject.activeSelf) {
				cooldownUIL.gameObject.SetActive(false);
				selectTarget.Active = true;
			}
		}
	}
	
	void OnTargetSelect(GamePiece target) {
		if (activeModule == null) { return;}
		if (target == null) { return; }
		
		activeModule.ModulWeapon.Fire(target.transform);
	}
}
