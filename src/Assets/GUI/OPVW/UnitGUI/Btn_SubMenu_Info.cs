/*
 * On a press, fills the shared sub-menu panel with the stats of the unit that UnitGUI reports as
 * active. Health, armour, energy and energy use are shown for every unit, range, speed and
 * acceleration only for units that can move, and weapons appear as a table grouped by name. Every
 * label and sprite is added to GUI_SubMenu by name and position after the panel is wiped and
 * opened, so it holds only this unit's data. Start destroys the component if either serialized
 * reference is missing, so OnPress uses both without checks.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Btn sub. menu_ info.
/// </summary>
public class Btn_SubMenu_Info : MonoBehaviour {

	[SerializeField] private UnitGUI unitGUI;
	[SerializeField] private GUI_SubMenu subMenuGUI;
	/// <summary>
	/// Left-aligns a value in a five-character field, so 42 becomes "42   " and columns line up.
	/// </summary>
	[SerializeField] private string intFormat = "{0,-5}";
	/// <summary>
	/// Same width with two decimals: 1.5 becomes "1.50 ".
	/// </summary>
	[SerializeField] private string floatFormat = "{0,-5:f2}";
	/// <summary>
	/// One decimal in four characters, then a percent sign: 12.34 becomes "12.3%".
	/// </summary>
	[SerializeField] private string protzFormat = "{0,-4:f1}%";
	[SerializeField] private Color followTargetColor = Color.green;
	[SerializeField] private Color straightTargetColor = Color.blue;

	private void Start () {
		if(unitGUI == null)
			Destroy(this);
		if(subMenuGUI == null)
			Destroy(this);
	}
	
	private void Update () {
	
	}

	private void OnPress(bool isPressed){
		// Only the press-down edge acts; the release call returns at once.
		if(!isPressed) return;
		LevelEngine.IgnoreInputs();

		unitGUI.getActiveUnit();
		if(unitGUI.ActiveUnit != null){
			// Wipe runs before Open so that labels from an earlier menu or an earlier unit do not
			// stay on the panel.
			subMenuGUI.Wipe();
			subMenuGUI.Open();

			Unit activeUnit = unitGUI.ActiveUnit;

			// Health
			subMenuGUI.AddLable("lab_HP", 			new Vector2( 18, 22), "UUI-SM-IHP");
			// Each stat is a pair on one row, with the text key at x=18 and the value at x=-18;
			// rows step down by 17 (22, 5, -12, -29, ...).
			subMenuGUI.AddLable("lab_HPV", 			new Vector2(-18, 22), string.Format(intFormat, activeUnit.MaxHealth));
			
			// Armour
			subMenuGUI.AddLable("lab_AP", 			new Vector2( 18,  5), "UUI-SM-IAP");
			subMenuGUI.AddLable("lab_APV", 			new Vector2(-18,  5), string.Format(intFormat, activeUnit.Armour));
			
			// Energy
			subMenuGUI.AddLable("lab_En", 			new Vector2( 18,-12), "UUI-SM-IEn");
			subMenuGUI.AddLable("lab_EnV", 			new Vector2(-18,-12), string.Format(intFormat, activeUnit.MaxEnergy));
			
			// Energy usage		
			subMenuGUI.AddLable("lab_EnU", 			new Vector2( 18,-29), "UUI-SM-IEnU");
			subMenuGUI.AddLable("lab_EnUV", 		new Vector2(-18,-29), string.Format(intFormat, activeUnit.EnergyUsagePerSecound));

			// Units without Thrusters have zero Range, Speed and Acceleriation
			if(activeUnit.CanMove()){
				// Range
				subMenuGUI.AddLable("lab_Ra", 		new Vector2( 18,-46), "UUI-SM-IRa");
				subMenuGUI.AddLable("lab_RaV", 		new Vector2(-18,-46), string.Format(intFormat, activeUnit.MaxRange));

				// Speed			
				subMenuGUI.AddLable("lab_Sp", 		new Vector2( 18,-63), "UUI-SM-ISp");
				subMenuGUI.AddLable("lab_SpV", 		new Vector2(-18,-63), string.Format(intFormat, activeUnit.MaxSpeed));

				// Acceleration			
				subMenuGUI.AddLable("lab_Ac", 		new Vector2( 18,-80), "UUI-SM-IAc");
				subMenuGUI.AddLable("lab_AcV", 		new Vector2(-18,-80), string.Format(floatFormat, activeUnit.Acceleration));
			}

			// Weapons
			if(activeUnit.HasWeapons()){
				Weapon[] weapons = activeUnit.getWeapons();

				// create lists of unique weapons and their count
				Dictionary<string, Weapon> uniqueWeapons = new Dictionary<string, Weapon>();
				// Both maps are keyed by the object name with "(Clone)" removed, so instances of
				// the same prefab share one row. Three "Laser(Clone)" give the entry "Laser" with
				// count 3. The first instance found supplies the stats shown, and null slots are
				// skipped.
				Dictionary<string, int> uniqueWeaponsCount = new Dictionary<string, int>();
				for(int i=0; i<weapons.Length; i++){
					if(weapons[i] != null){
						string curWName = weapons[i].name.Replace("(Clone)", string.Empty);
						if(!uniqueWeapons.ContainsKey(curWName)){
							uniqueWeapons.Add(curWName, weapons[i]);
							uniqueWeaponsCount.Add(curWName, 1);
						}else{
							uniqueWeaponsCount[curWName]++;
						}
					}
				}

				// Header
				subMenuGUI.AddSprite("sprite_WRange",	new Vector2(179, 128), "ind_WRange", 	"UUI-SM-IWRangeTT");
				subMenuGUI.AddSprite("sprite_WAmmo",	new Vector2(209, 128), "ind_WAmmo", 	"UUI-SM-IWAmmoTT");
				subMenuGUI.AddSprite("sprite_WDmg",		new Vector2(289, 128), "ind_WRoE", 		"UUI-SM-IWRoETT");
				subMenuGUI.AddSprite("sprite_WAP",		new Vector2(314, 128), "ind_WAP", 		"UUI-SM-IWAPTT");
				subMenuGUI.AddSprite("sprite_WSP",		new Vector2(344, 128), "ind_WSP", 		"UUI-SM-IWSPTT");

				// countI goes up by two per weapon: one row for count and name, then a stats row
				// below it. The first weapon puts its name at y=19-1*17=2 and its stats at y=-15.
				// The second starts at countI=3, so y=-32, with stats at -49.
				int countI=1;
				foreach(KeyValuePair<string, Weapon> kVP in uniqueWeapons){
					float y = 19 - countI * 17;
					subMenuGUI.AddLable("lab_WCount"+(countI), 	new Vector2(130, y), uniqueWeaponsCount[kVP.Key].ToString());
					subMenuGUI.AddLable("lab_WName"+(countI), 	new Vector2(145, y), kVP.Key);

					countI++;
					y = 19 - countI * 17;

					bool followsTarget = kVP.Value.FollowTarget;
					string targetTypeTT = "TarType_"+kVP.Value.TargetingType.ToString();
					// The tooltip key joins the targeting-type tooltip and a follow flag with '|'.
					// The sprite is tinted followTargetColor when the weapon follows its target
					// and straightTargetColor otherwise. Sprites sit at y+108, on a different
					// vertical origin from the labels.
					subMenuGUI.AddSprite("sprite_WTarget"+(countI), 	new Vector2(158, y+108),	"TarType_"+kVP.Value.TargetingType.ToString(), targetTypeTT+"TT|"+(followsTarget? "TarFollow_Yes" : "TarFollow_No"))
						.color = followsTarget? followTargetColor : straightTargetColor;
					subMenuGUI.AddLable("lab_WRange"+(countI), 	new Vector2(155, y), 						string.Format(intFormat, kVP.Value.Range));
					subMenuGUI.AddLable("lab_WAmmo"+(countI), 	new Vector2(185, y), 						string.Format(intFormat, kVP.Value.MaxAmmunition));

					// Main Dmg-Type
					switch(kVP.Value.Effect){
					case Projectile.Effect.damage:
						subMenuGUI.AddSprite("sprite_WDmg", 		new Vector2(239, y+108), 				"ind_WDmg", 	"UUI-SM-IWDmgTT");
						subMenuGUI.AddLable("lab_WDmg"+(countI), 	new Vector2(237, y), 					string.Format(intFormat, kVP.Value.Damage));
						break;
					case Projectile.Effect.slowdown:
						subMenuGUI.AddSprite("sprite_WSlow", 		new Vector2(239, y+108), 				"ind_WSlow",	"UUI-SM-IWSlowTT");
						subMenuGUI.AddLable("lab_WSlow"+(countI), 	new Vector2(237, y), 					string.Format(protzFormat, kVP.Value.Damage));
						break;
					case Projectile.Effect.disable:
						subMenuGUI.AddSprite("sprite_WDisable", 	new Vector2(239, y+108), 				"ind_WDisable",	"UUI-SM-IWDisableTT");
						subMenuGUI.AddLable("lab_WDisable"+(countI),new Vector2(237, y), 					string.Format(intFormat, kVP.Value.Damage));
						break;
					}
					
					// The next three columns, at x=265, 290 and 320, show explosion radius, armour
					// penetration and shield penetration on the same stats row.
					subMenuGUI.AddLable("lab_WDmg"+(countI), 	new Vector2(265, y), 						string.Format(intFormat, kVP.Value.ExplosionRadius));
					subMenuGUI.AddLable("lab_WAP"+(countI), 	new Vector2(290, y), 						string.Format(intFormat, kVP.Value.ArmourPenetration));
					subMenuGUI.AddLable("lab_WSP"+(countI), 	new Vector2(320, y), 						string.Format(intFormat, kVP.Value.ShieldPenetration));
					countI++;
				}
			}//if(activeUnit.HasWeapons()){
		}//if(unitGUI.ActiveUnit != null){
	}// OnPress()
}
