/*
 * Builds the build-modules submenu for the active unit. OnPress refills the submenu with one
 * enabled or disabled build button per buildable template. It then marks nearby eligible units and
 * adds a popup of their names, a popup of their module slots and an upgrade button. Popup changes
 * run UpdateTargetUnit, which refills the slot list and then calls UpdateTargetMSlot to refresh
 * the upgrade button. validUnits, buildableTemplates and the popups are shared between these
 * steps. Marks are cleared before each rebuild and on destroy.
 */
using UnityEngine;
using System.Collections.Generic;

public class Btn_SubMenu_BuildM : MonoBehaviour {
	
	/* references */
	public GameObject rootUIPanel;
	public GameObject subMenuUIPanel;
	public MBuildModules activeModule;
	public Material materialMark;
	public GameObject phantomPrefab;
	GameObject activeUnit;
	Unit activeUnitUnit;
	GUI_SubMenu subMenuGUI;
	
	/* subject selection elements */
	GameObject subjectUnitsUIPL;
	GameObject subjectMSlotUIPL;
	GameObject subjectMSlotUpgradeBtn;
	/// <summary>
	/// Refilled on each press in the same order as the unit popup's items; GetTargetUnit resolves
	/// the popup's selection against it.
	/// </summary>
	List<Unit> validUnits;
	
	/* build templates */
	GameObject[] buildableTemplates;

	// Use this for initialization
	void Start () {
		validUnits = new List<Unit>();
		subMenuGUI = subMenuUIPanel.GetComponent<GUI_SubMenu>();
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	// called when the button is pressed
	void OnPress(bool isPressed) {
		if (isPressed) {
			LevelEngine.IgnoreInputs();
			// Re-read on every press, so the menu always reflects the unit active at that moment.
			activeUnit = rootUIPanel.GetComponent<UnitGUI>().getActiveUnit();
			activeUnitUnit = activeUnit ? activeUnit.GetComponent<Unit>() : null;
			
			// open menu
			if (activeUnit) {
				// wipe previous menu buttons
				subMenuGUI.Wipe();
				
				// open menu
				subMenuGUI.Open();
				
				// show menu buttons
				buildableTemplates = activeModule.GetBuildableTemplates();
				foreach (GameObject mTemplate in buildableTemplates) {
					// Renames the template objects themselves, e.g. "X(Clone)" becomes "X", and
					// the cleaned name is used for the button and its tooltips.
					mTemplate.name = mTemplate.name.Replace("(Clone)", string.Empty);
					
					// create menu btns
					GameObject mOBtn = subMenuGUI.AddButton("btn_buildM"+ mTemplate.name, mTemplate.name, true);
					
					// create build btn
					Btn_BuildMHandler cmpBtnBuildM = mOBtn.AddComponent<Btn_BuildMHandler>();
					cmpBtnBuildM.activeModule = activeModule;
					cmpBtnBuildM.submenu = this;
					cmpBtnBuildM.phantomPrefab = phantomPrefab;
					cmpBtnBuildM.moduleToBuild = mTemplate;
					
					// build costs tooltip
					Module mTemplBCC = mTemplate.GetComponent<Module>();
					// Tooltip fields are pipe-separated: cost formatted against the active unit's
					// cargo, build time, then template name.
					mOBtn.GetComponent<ToolTip>().Text = "UUI-SM-BMTT|"
						+ MCargo.GoodsToString(mTemplBCC.BuildCost, activeUnitUnit, "\n  ")
						+ "|"+ mTemplBCC.BuildTime +"|"+ mTemplate.name;
					
					// naive check buildability (incl cargo) for validity of the build button
					bool buildable = mTemplBCC.IsBuildable(activeUnitUnit.getBuildConditionsMeet());
					UIButton mOBtnCompUIBtn = mOBtn.GetComponent<UIButton>();
					mOBtnCompUIBtn.isEnabled = buildable;
					
					// add tooltip describing unmet conditions
					if ( ! buildable) {
						GameObject tooltipBox = mOBtn.transform.FindChild("BG").gameObject;
						// A disabled button gets a separate 40 by 40 collider and ToolTip on its
						// BG child to carry the unmet-conditions text.
						tooltipBox.AddComponent<BoxCollider>().size = new Vector3(40, 40, 1);
						string conditionsLoc = string.Empty;
						BuildCondition[] conditions = mTemplBCC.GetUnmeetConditions(activeUnitUnit.getBuildConditionsMeet());
						for (int i=0; i < conditions.Length; ++i) {
							// Each unmet condition adds a line "- size ability", both parts
							// localized.
							conditionsLoc += "\n- " 
								+ Localization.instance.Get(conditions[i].size.ToString()) +" "
								+ Localization.instance.Get(conditions[i].ability.ToString());
						}
						ToolTip tooltip = tooltipBox.AddComponent<ToolTip>();
						tooltip.parseValues = true;
						tooltip.Text = "UUI-SM-BMNTT|" 
							+ MCargo.GoodsToString(mTemplBCC.BuildCost, "\n  ")
							+ "|"+ mTemplBCC.BuildTime +"|"+ mTemplate.name +"|"+ conditionsLoc;
					}
				}
				
				// mark valid units around
				UnmarkUnits();
				validUnits.Clear();
				// Search radius is the unit's radius plus the module's range, e.g. 5 + 20 = 25
				// around the active unit. The active unit itself can qualify and is the popup's
				// default selection.
				Collider[] nearbyPieces = Physics.OverlapSphere(activeUnit.transform.position, 
									activeUnitUnit.Radius + activeModule.Range);
				for (int i=0; i < nearbyPieces.Length; ++i) {
					// Keeps only local-player Unit-tagged pieces that are not phantoms, not
					// StaticModules and have at least one module slot.
					if (IsTransformValid(nearbyPieces[i].transform)) {
						validUnits.Add(nearbyPieces[i].transform.GetComponent<Unit>());
					}
				}
				
				// create PopupList selection gui for valid units
				if (validUnits.Count > 0) {
					List<string> validUnitNames = new List<string>();
					for (int i=0; i < validUnits.Count; ++i) {
						validUnitNames.Add(validUnits[i].unitName);
						validUnits[i].ShowMarkInd(materialMark);
					}
					subjectUnitsUIPL = subMenuGUI.AddPopupList("PopupL_validUnits", new Vector2(0, -85), 
										validUnitNames, activeUnitUnit.unitName);
					subjectUnitsUIPL.GetComponent<ToolTip>().Text = "UUI-SM-BMsuTT";
					EventDelegate.Add(subjectUnitsUIPL.GetComponent<UIPopupList>().onChange, new EventDelegate.Callback(UpdateTargetUnit));
					
					// create PopupList module slot selection for selected unit
					subjectMSlotUIPL = subMenuGUI.AddPopupList("PopupL_Moduleslots", new Vector2(185, -85), new List<string>(), string.Empty);
					subjectMSlotUIPL.GetComponent<ToolTip>().Text = "UUI-SM-BMsmsTT";
					EventDelegate.Add(subjectMSlotUIPL.GetComponent<UIPopupList>().onChange, new EventDelegate.Callback(UpdateTargetMSlot));
					
					// create button upgrade module on selected unit
					subjectMSlotUpgradeBtn = subMenuGUI.AddButton("btn_upgradeAUSM", "btn_Upgrade20", false);
					// Placed 200 units to the right of the slot popup at the same height.
					subjectMSlotUpgradeBtn.transform.localPosition = new Vector3(subjectMSlotUIPL.transform.localPosition.x + 200, 
													subjectMSlotUIPL.transform.localPosition.y,
													subjectMSlotUIPL.transform.localPosition.z);
					((BoxCollider) subjectMSlotUpgradeBtn.collider).size = new Vector3(20, 20, 0.1f);
					// This handler gets no moduleToBuild here; UpdateTargetMSlot assigns it when a
					// slot with an upgrade is selected.
					Btn_BuildMHandler cmpSubjMSlotUpgradBtn = subjectMSlotUpgradeBtn.AddComponent<Btn_BuildMHandler>();
					cmpSubjMSlotUpgradBtn.activeModule = activeModule;
					cmpSubjMSlotUpgradBtn.submenu = this;
					cmpSubjMSlotUpgradBtn.phantomPrefab = phantomPrefab;
					subjectMSlotUpgradeBtn.SetActive(false);
					// Fills the slot list and upgrade button for the default selection.
					UpdateTargetUnit();	// initialize
				}
			}
			
			// setup self upgrade section
			if (activeModule.SelfUpgradeable) {
				// Runs even when no active unit was found. The flag passed is whether the upgraded
				// module's size fits the slot the module sits in.
				Unit parent = activeModule.transform.parent.GetComponent<Unit>();
				GameObject upgradedMBlueprint = activeModule.UpgradeToPrefab();
				subMenuGUI.AddButtonModuleUpgrade(gameObject, "OnSelfUpgrade", upgradedMBlueprint.GetComponent<Module>(), parent, 
					  upgradedMBlueprint.GetComponent<Module>().GetSize() 
					<= Module.getSizeFromTag(parent.GetModuleSlots()[parent.GetModulSlotIndex(activeModule)].tag),
					Vector2.zero );
			}
		}
	}
	
	void OnDestroy() {
		StopItf();
	}
	
	/* callbacks */
	
	void OnSelfUpgrade() {
		// null check
		if (activeModule == null) { return; }
		
		// Reached by name through the "OnSelfUpgrade" string passed when the button is added.
		activeModule.Upgrade();
	}
	
	// getter for the current selected unit by the unit popuplist
	public Unit GetTargetUnit() {
		// Matches by display name, so with duplicate names the first unit in validUnits wins;
		// returns null if nothing matches.
		string unitName = subjectUnitsUIPL.GetComponent<UIPopupList>().value;
		for (int i=0; i < validUnits.Count; ++i) {
			if (validUnits[i].unitName == unitName) {
				return validUnits[i];
			}
		}
		return null;
	}
	// getter for the current selected module slot by the mslot popuplist
	public int GetTargetModuleSlotIndex() {
		UIPopupList UIPopupL = subjectMSlotUIPL.GetComponent<UIPopupList>();
		string slotName = UIPopupL.value;
		// Items are added one per slot in order, so the item index equals the slot index; -1 means
		// no match.
		for (int i=0; i < UIPopupL.items.Count; ++i) {
			if (UIPopupL.items[i] == slotName) {
				return i;
			}
		}
		return -1;
	}
	// update the target unit free mslot popuplist on mslot popuplist change
	public void UpdateTargetUnit() {
		LevelEngine.IgnoreInputs();
		
		UIPopupList UIPopupL = subjectMSlotUIPL.GetComponent<UIPopupList>();
		// Rebuilt from scratch on every unit change.
		UIPopupL.items.Clear();
		Unit tUnit = GetTargetUnit();
		if (tUnit) {
			Module[] tModules = tUnit.getModules();
			Transform[] tMSlots = tUnit.moduleSlots;
			for (int i=0; i < tMSlots.Length; ++i) {
				// Item format is slot number (one-based), localized slot tag, then the localized
				// module name or "-", e.g. "1 tag -" for an empty first slot.
				string item = (i+1) +" "+ Localization.instance.Get(tMSlots[i].tag) +" ";
				if (tModules[i] != null) {  item += Localization.instance.Get(tModules[i].gameObject.name.Replace("(Clone)", string.Empty));  }
				else {  item += "-";  }
				UIPopupL.items.Add(item);
			}
			// Selects the first slot, then refreshes the upgrade button explicitly.
			if (UIPopupL.items.Count > 0) {	UIPopupL.value = UIPopupL.items[0];	}
			UpdateTargetMSlot();
		}
	}
	
	// update the upgrade button in the case the target unit or target mslot change
	public void UpdateTargetMSlot() {
		// The upgrade button exists only after a press that found valid units.
		if ( ! subjectMSlotUpgradeBtn) { return; }
		LevelEngine.IgnoreInputs();
		
		Unit tUnit = GetTargetUnit();
		int tMIndx = GetTargetModuleSlotIndex();
		Module tModule = tUnit.getModules()[tMIndx];
		if ( ! tModule) {
			subjectMSlotUpgradeBtn.SetActive(false);
			return;
		}
		GameObject upgradeModuleBlueprint;
		if (tModule) {
			// A null upgrade prefab means the module has no upgrade, and the button is hidden.
			upgradeModuleBlueprint = tModule.UpgradeToPrefab();
			if (upgradeModuleBlueprint) {
				subjectMSlotUpgradeBtn.SetActive(true);
				Btn_BuildMHandler uBtnBuildM = subjectMSlotUpgradeBtn.GetComponent<Btn_BuildMHandler>();
				uBtnBuildM.moduleToBuild = upgradeModuleBlueprint;
				Module uModuleBlueprintM = uBtnBuildM.moduleToBuild.GetComponent<Module>();
				
				// update build costs
				subjectMSlotUpgradeBtn.GetComponent<ToolTip>().Text = "UUI-SM-UMTT|"
					+ MCargo.GoodsToString(uModuleBlueprintM.BuildCost, "\n  ")
					+"|"+ uModuleBlueprintM.BuildTime +"|"+ uBtnBuildM.moduleToBuild.name;
				
				// update enable state <! not shared activeUnitUnit.getBuildConditionsMeet() !>
				subjectMSlotUpgradeBtn.GetComponent<UIButton>().isEnabled = 
					uModuleBlueprintM.IsBuildable(activeUnitUnit.getBuildConditionsMeet())
					&& ModuleInBuildableList(uBtnBuildM.moduleToBuild)
					&& uModuleBlueprintM.GetSize().GetHashCode() <= 
					   Module.getSizeFromTag(tUnit.GetModuleSlots()[tMIndx].tag).GetHashCode();
			}
			else {
				subjectMSlotUpgradeBtn.SetActive(false);
				return;
			}
		}
	}
	
	bool ModuleInBuildableList(GameObject modulePrefab) {
		for (int i=0; i < buildableTemplates.Length; ++i) {
			// Compares object references, so only the exact template instances count.
			if (buildableTemplates[i] == modulePrefab) { return true; }
		}
		return false;
	}
	
	// unmark units
	void UnmarkUnits() {
		if (validUnits != null)	{  foreach (Unit un in validUnits) {  if (un != null)  {  un.HideMarkInd();  }  }  }
	}
	
	/* interface state */
	void StopItf() {
		UnmarkUnits();
	}
	
	bool IsTransformValid(Transform t) {
		// Checks run cheapest first; a piece fails at the first unmet rule.
		if (t.tag != "Unit") { return false; }
		Unit unitUnit = t.GetComponent<Unit>();
		if ( ! unitUnit.Owner.IsLocalPlayer()) {  return false;  }
		if (unitUnit.IsPhantom()) { return false; }
		if (unitUnit.StaticModules) { return false; }
		if (unitUnit.GetModuleSlots().Length > 0) {  return true;  }
		return false;
	}
	
}
