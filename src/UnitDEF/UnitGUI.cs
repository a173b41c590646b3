/*
 * Runs the NGUI panel for the currently selected unit: it shows the unit's labels, status bars and
 * one button or marker per module ability, and clears everything again on deselection. Other code
 * calls setActiveUnit when a unit is picked; that method either rebuilds the panel or, while
 * waitForActionTarget(true) is in effect, only records the picked unit as an action target. While
 * the panel is active and a unit is selected, Update refreshes bars, route indicators and the
 * movement line every frame, and deselects on the claimed ESC level or a lost unit. The selected
 * GameObject and the redraw flag are static, so ForceRedrawFor can ask for a rebuild, which the
 * next Update performs.
 */
using UnityEngine;
using System.Collections;

public class UnitGUI : MonoBehaviour {
	public GameObject cammera;
	public GUI_FindUnits gui_findUnits;
	/// <summary>
	/// Set only in setActiveUnit and cleared in deselectUnit; ForceRedrawFor compares its target
	/// against it.
	/// </summary>
	static GameObject activeUnit = null; // Just for externel acces and to destroy by shortcut
	/// <summary>
	/// Raised by ForceRedrawFor and consumed by the next Update, which re-runs setActiveUnit with
	/// the same unit and then clears it.
	/// </summary>
	static bool forceRedraw;
	/// <summary>
	/// Receives the unit passed to setActiveUnit while waiting for an action target;
	/// waitForActionTarget resets it to null.
	/// </summary>
	protected GameObject actionTargetUnit;
	private bool waitingForActionTarget;
	/// <summary>
	/// Cached Unit component of activeUnit; Update dereferences it without a null check and relies
	/// on the activeUnit test before it.
	/// </summary>
	private Unit activeUnitUnit;
	// Labels
	public UILabel GUILableUnitClass;
	public UILabel GUILableUnitTyp;
	public UIInput GUILableUnitName;
	/// <summary>
	/// Focus state of the name input from the previous frame, so Update can tell the frame in which
	/// focus was lost.
	/// </summary>
	bool uiInputUnitNameHasFocus;
	// Buttons:
	public Color buttonColor;
	// Move
	public UIButton buttonMove;
	public GameObject ind_Moveing;
	// Repeating Route
	public UIButton buttonRouteToggleRep;
	public UISlider barRemainingRange;
	public UISlider barHealth;
	public UISlider barAmmunition;
	public UISlider barEnergy;
	// Attack
	public UIButton buttonAttack;
	// SubMenus:
	public GameObject phantom;
	public GameObject subMenuUIPanel;
	// Abilitys
	public GameObject btnEmpty;
	/// <summary>
	/// Owns every ability button spawned by setActiveUnit, so clearAbilityButtons can destroy them
	/// all before a rebuild or on deselection.
	/// </summary>
	private System.Collections.ArrayList abilityButtons = new System.Collections.ArrayList();
	/// <summary>
	/// Column count of the ability button grid; button i goes to row i / 7 and column i % 7.
	/// </summary>
	private int maxButtonsPerRow = 7;
	// Atlas:
	public UIAtlas atlasGUI;
	// Indickators:
	public GameObject movementIndicator;
	public Material markFriendlyUnits;
	public Material markEnemyUnits;
	// Route Stuf
	UILabel routeCount;
	UISlider sliderRouteProgress;
	GameObject routeOnRouteInd;
	// Localization
	private Localization localization;

	/// <summary>
	/// Hides the movement line and moving indicator and resets the range bar, leaving the panel
	/// inactive until setActiveUnit shows it.
	/// </summary>
	void Start () {
		gameObject.SetActive(true);
		movementIndicator.renderer.enabled = false;
		barRemainingRange.value = 0;
		ind_Moveing.SetActive(false);
		gameObject.SetActive(false);
		waitingForActionTarget = false;
		// Route Stuf
		routeCount = buttonRouteToggleRep.transform.FindChild("Lable_RouteCount").GetComponent<UILabel>();
		routeOnRouteInd = buttonRouteToggleRep.transform.FindChild("Sprite ind OnRoute").gameObject;
		sliderRouteProgress = buttonRouteToggleRep.transform.FindChild("Progress Bar_RProgress").GetComponent<UISlider>();
		// May stay null; setActiveUnit then shows the raw class and type strings. OnLocalize
		// replaces it when the language changes.
		localization = (Localization) FindObjectOfType(typeof(Localization));
		// Make Singleton
		if(instance == null){
			instance = this;
		}
		gameObject.SetActive(false);
	}
	void OnLocalize (Localization loc) {
		localization = loc;
	}
	/// <summary>
	/// Only one branch runs per frame: a pending redraw rebuilds the panel and skips the refresh
	/// for that frame.
	/// </summary>
	void Update () {
		if(activeUnit){
			if(forceRedraw){
				setActiveUnit(activeUnit);
				forceRedraw = false;
			// For Debugging only:
			} else if (KeyCombinationsHandler.Check ("UnitIDestroy")) {
				// Destroy takes effect at the end of the frame, while deselectUnit clears the
				// references at once.
				Destroy(activeUnit);
				deselectUnit();
			} else {

				// Route Stuff
				if(activeUnitUnit.GetRouteStatus() == Unit.RouteStatus.runing){
					routeOnRouteInd.SetActive(true);
					sliderRouteProgress.value = activeUnitUnit.GetRouteBlockProgress();
				} else {
					routeOnRouteInd.SetActive(false);
					sliderRouteProgress.value = 0;
				}
				routeCount.text = activeUnitUnit.GetRouteItemCount().ToString();

				// Units that cannot move have this bar hidden by setActiveUnit, so it is only
				// updated for movable units.
				if(activeUnitUnit.CanMove()){
					barRemainingRange.value = activeUnitUnit.GetRemainingRangeFactor();
				}
				barHealth.value = activeUnitUnit.GetActualHealthFactor();
				barEnergy.value = activeUnitUnit.GetActualEnergyFactor();
				if(activeUnitUnit.HasWeapons()){
					barAmmunition.value = activeUnitUnit.GetAmmunitionFactor();
				}
				// Point 0 of the line is the unit and point 1 is its movement target; both are
				// updated every frame while it moves.
				if(activeUnitUnit.isMoving()){
					LineRenderer lineRenderer = (LineRenderer) movementIndicator.renderer;
					lineRenderer.SetPosition(0, activeUnit.transform.position);
					lineRenderer.SetPosition(1, activeUnitUnit.getMovementTarget().transform.position);
					movementIndicator.renderer.enabled = true;
					ind_Moveing.SetActive(true);
				} else {
					movementIndicator.renderer.enabled = false;
					ind_Moveing.SetActive(false);
				}
				// ESC Levels: Deselect Active Unit
				if(LevelEngine.EscLevelReached(localEscLevel)){
					deselectUnit();
					return;
				}
				// Check if unit named in Input has changed and set it as value if not focused by user
				if(uiInputUnitNameHasFocus && !GUILableUnitName.isSelected){
					GUILableUnitName.value = activeUnitUnit.unitName;
					UIMouseCursor.Set(UIMouseCursor.Mode.standart);
					Debug.Log("Focus lost");
				}
				uiInputUnitNameHasFocus = GUILableUnitName.isSelected;
			}
		} else {
			// Also covers a selected unit destroyed elsewhere, whose GameObject then compares as
			// null.
			deselectUnit();
		}
	}
	void OnDestroy () {
		clearAbilityButtons();
		// Only the registered instance clears the static, so destroying a second UnitGUI leaves
		// the first one registered.
		if(instance == this){
			instance = null; // make null to allow new instance (after scene load)
		}
	}

	#region svnMerge Methodes

	// Forece redaw if current unit changes
	public static void ForceRedrawFor(GameObject target){
		// Only requests a redraw when the target is the unit currently shown; changes to other
		// units are ignored.
		if(activeUnit && activeUnit == target){
			forceRedraw = true;
		}
	}
	// Actions:
	public void setActiveUnit(GameObject newAUnit){
		if (newAUnit == null) return;
		if(!waitingForActionTarget){
			gui_findUnits.Close();
			subMenuUIPanel.SetActive(false);
			if(activeUnit!= null) deselectUnit();
			// At most one ESC level is claimed per selection; 0 means none is held.
			if(localEscLevel == 0) localEscLevel = LevelEngine.EscLevelUp();
			activeUnit = newAUnit;
			activeUnitUnit = activeUnit.GetComponent<Unit>();
			// Units of other owners change no labels or buttons and do not activate the panel,
			// although activeUnit still points at them.
			if(activeUnitUnit.Owner.IsLocalPlayer()){
				activeUnitUnit.ShowRangeInd();
				GUILableUnitName.value = activeUnitUnit.unitName;
				if(localization){
					// Localization keys are the prefix "UnitC-" or "UnitT-" plus the value from
					// the unit.
					GUILableUnitClass.text = localization.Get ("UnitC-" + activeUnitUnit.GetUnitClass());
					GUILableUnitTyp.text = localization.Get ("UnitT-" + activeUnitUnit.GetUnitType());
				}else{
					GUILableUnitClass.text = activeUnitUnit.GetUnitClass();
					GUILableUnitTyp.text = activeUnitUnit.GetUnitType().ToString();
				}
				if(activeUnitUnit.CanMove()){
					barRemainingRange.gameObject.SetActive(true);
					buttonMove.gameObject.SetActive(true);
				}else{
					barRemainingRange.gameObject.SetActive(false);
					buttonMove.gameObject.SetActive(false);
				}
				if(activeUnitUnit.HasWeapons()){
					barAmmunition.gameObject.SetActive(true);
				}else{
					barAmmunition.gameObject.SetActive(false);
				}
				// The attack button is shown when the unit has weapons or at least one hangar
				// module, and it is given the unit so it can act on it.
				if(activeUnitUnit.HasWeapons() || activeUnitUnit.getModulesWithAbility(Module.Abilitys.hangar).Length>0 || activeUnitUnit.getModulesWithAbility(Module.Abilitys.hangar).Length>0){
					buttonAttack.gameObject.GetComponent<Btn_AttackTarget>().SetActiveUnit(activeUnitUnit);
					buttonAttack.gameObject.SetActive(true);
				}else{
					buttonAttack.gameObject.GetComponent<Btn_AttackTarget>().SetActiveUnit(null);
					buttonAttack.gameObject.SetActive(false);
				}
				// Reset to 0 here; Update writes the real route item count on the next frame.
				routeCount.text = "0";

				// Remove old buttons
				clearAbilityButtons();

				// Counts only the buttons actually created, so modules that are skipped leave no
				// gaps in the grid.
				int i=0;
				// Ability Buttons
				Module[] uModules = activeUnitUnit.getModules();
				if(uModules.Length > 0){
					// Make sort array and order by priority and then by size
					int[] iOrder = new int[uModules.Length];
					for(int j = 0; j < uModules.Length; j++){
						iOrder[j] = j;
					}
					if(uModules.Length > 1){
						for(int j = 0; j < iOrder.Length-1; j++){
							// A null module at slot j is neither compared nor moved, and null
							// modules at k are skipped; the loop at 225 filters them out later.
							if(uModules[iOrder[j]] != null){
								int orderIndex = uModules[iOrder[j]].AbilityOrderIndex();
								for(int k = j+1; k < iOrder.Length; k++){
									if(uModules[iOrder[k]] != null){
										int cmpOrderIndex = uModules[iOrder[k]].AbilityOrderIndex();
										// compare orderindex and swap if inverted
										if(orderIndex > cmpOrderIndex){
											int storeVal = iOrder[j];
											iOrder[j] = iOrder[k];
											iOrder[k] = storeVal;
											// orderIndex takes the value of the module that now
											// sits at j, so later k values are compared against
											// the new occupant.
											storeVal = orderIndex;
											orderIndex = cmpOrderIndex;
											cmpOrderIndex = storeVal;
										} else if(orderIndex == cmpOrderIndex && uModules[iOrder[j]].GetSize() > uModules[iOrder[k]].GetSize()){
											int storeVal = iOrder[j];
											iOrder[j] = iOrder[k];
											iOrder[k] = storeVal;
											storeVal = orderIndex;
											orderIndex = cmpOrderIndex;
											cmpOrderIndex = storeVal;
										}
									}
								}
							}
						}
					}
					for(int j = 0; j < uModules.Length; j++){
						if(uModules[iOrder[j]] != null && uModules[iOrder[j]].getAbility() != Module.Abilitys.none){
							Module currentModule = uModules[iOrder[j]];
							GameObject uiAbilityButton = NGUITools.AddChild(gameObject, btnEmpty);

							// i / maxButtonsPerRow is an integer division before the cast, which
							// already gives the row. For i=9 that is row 1 and column 2, so the
							// button sits 80 px right of and 40 px below the btnEmpty template.
							float line = Mathf.Floor((float) (i / maxButtonsPerRow));
							uiAbilityButton.transform.localPosition = new Vector3(btnEmpty.transform.localPosition.x + (i - line*maxButtonsPerRow)*40.0f , btnEmpty.transform.localPosition.y - line*40.0f, 0.0f );

							// SizeIndikator
							UISprite indSizeSprite = uiAbilityButton.transform.Find("SizeInd").gameObject.GetComponent<UISprite>();
							// Picks the size sprite; unknown sizes are logged and the template
							// sprite stays as it is.
							switch(uModules[iOrder[j]].GetSize()){
							case Module.Sizes.SizeS:
								indSizeSprite.spriteName = "ind_SizeS";
								break;
							case Module.Sizes.SizeN:
								indSizeSprite.spriteName = "ind_SizeN";
								break;
							case Module.Sizes.SizeL:
								indSizeSprite.spriteName = "ind_SizeL";
								break;
							default:
								Debug.Log("UnitGUI.setActiveUnit unknown Module Size:"+uModules[iOrder[j]].GetSize());
								break;
							}
							// Background
							UISprite uiBtnSprite = uiAbilityButton.transform.Find("BG").gameObject.GetComponent<UISprite>();
							uiBtnSprite.spriteName = currentModule.ButtonSpriteName;
							// Resizes the background sprite to the native size of the module's
							// sprite.
							uiBtnSprite.MakePixelPerfect();

							// Each case names the button, sets its tooltip key and attaches the
							// matching handler. The cast of currentModule to the concrete module
							// type throws InvalidCastException if the module's class does not
							// match its ability.
							switch(uModules[iOrder[j]].getAbility())
							{
							case Module.Abilitys.buildStations:
								uiAbilityButton.name = "btnBuildS";
								uiAbilityButton.GetComponent<ToolTip>().Text = "UUI-BtnBuildSTT";
								BtnSubMenu_BuildSHandler buildSHandler = uiAbilityButton.AddComponent<BtnSubMenu_BuildSHandler>();
								buildSHandler.rootUIPanel = gameObject;
								buildSHandler.phantomPrefab = phantom;
								buildSHandler.cammera = cammera;
								buildSHandler.subMenuUIPanel = subMenuUIPanel;
								buildSHandler.activeModule = (MBuildStations)currentModule;
								break;
							case Module.Abilitys.buildUnits:
								uiAbilityButton.name = "btnBuildU";
								uiAbilityButton.GetComponent<ToolTip>().Text = "UUI-BtnBuildUTT";
								Btn_SubMenu_BuildU buildUHandler = uiAbilityButton.AddComponent<Btn_SubMenu_BuildU>();
								buildUHandler.rootUIPanel = gameObject;
								buildUHandler.phantomPrefab = phantom;
								buildUHandler.subMenuUIPanel = subMenuUIPanel;
								buildUHandler.activeModule = (MBuildUnits)currentModule;
								break;
							case Module.Abilitys.buildModules:
								uiAbilityButton.name = "btnBuildM";
								uiAbilityButton.GetComponent<ToolTip>().Text = "UUI-BtnBuildMTT";
								Btn_SubMenu_BuildM buildMHandler = uiAbilityButton.AddComponent<Btn_SubMenu_BuildM>();
								buildMHandler.rootUIPanel = gameObject;
								buildMHandler.phantomPrefab = phantom;
								buildMHandler.subMenuUIPanel = subMenuUIPanel;
								buildMHandler.activeModule = (MBuildModules)currentModule;
								buildMHandler.materialMark = markFriendlyUnits;
								break;
							case Module.Abilitys.holdCargo:
								uiAbilityButton.name = "btnCargo";
								uiAbilityButton.GetComponent<ToolTip>().Text = "UUI-BtnCargoTT";
								BtnSubMenu_Cargo cargoHandler = uiAbilityButton.AddComponent<BtnSubMenu_Cargo>();
								cargoHandler.rootUIPanel = gameObject;
								cargoHandler.subMenuUIPanel = subMenuUIPanel;
								cargoHandler.activeModule = (MCargo)currentModule;
								break;
							case Module.Abilitys.mine:
								uiAbilityButton.name = "btnMine";
								uiAbilityButton.GetComponent<ToolTip>().Text = "UUI-BtnMineTT";
								BtnSubMenu_Mine mineHandler = uiAbilityButton.AddComponent<BtnSubMenu_Mine>();
								mineHandler.rootUIPanel = gameObject;
								mineHandler.subMenuUIPanel = subMenuUIPanel;
								mineHandler.activeModule = (MMining)currentModule;
								break;
							case Module.Abilitys.collectGas:
								uiAbilityButton.name = "btnCollectGas";
								uiAbilityButton.GetComponent<ToolTip>().Text = "UUI-BtnCGasTT";
								Btn_SubMenu_GasCollector gasHandler = uiAbilityButton.AddComponent<Btn_SubMenu_GasCollector>();
								gasHandler.rootUIPanel = gameObject;
								gasHandler.subMenuUIPanel = subMenuUIPanel;
								gasHandler.activeModule = (MGasCollector)currentModule;
								break;
							case Module.Abilitys.tow:
								uiAbilityButton.name = "btnTow";
								uiAbilityButton.GetComponent<ToolTip>().Text = "UUI-BtnTowTT";
								Btn_Tow towBtn = uiAbilityButton.AddComponent<Btn_Tow>();
								// Tow, shield, cargo-convert and hangar handlers get this UnitGUI
								// component, while the build, cargo, mine and gas handlers get the
								// panel GameObject.
								towBtn.rootUIPanel = this;
								towBtn.activeModule = (MTow)currentModule;
								break;
							case Module.Abilitys.shield:
							uiAbilityButton.name = "btnShield";
							uiAbilityButton.GetComponent<ToolTip>().Text = "UUI-BtnShieldTT";
							Btn_Shield shieldBtn = uiAbilityButton.AddComponent<Btn_Shield>();
							shieldBtn.rootUIPanel = this;
							shieldBtn.activeUnitUnit = activeUnitUnit;
							shieldBtn.activeModule = (MShield)currentModule;
								break;
							case Module.Abilitys.cargoConvert:
								uiAbilityButton.name = "btnCargoConvert";
								uiAbilityButton.GetComponent<ToolTip>().parseValues = true;
								// Unity appends "(Clone)" to instantiated objects; removing it
								// leaves the module prefab name, which is passed after "|" as a
								// tooltip value because parseValues is set.
								string cargoConvType = currentModule.gameObject.name.Replace("(Clone)", string.Empty);
								uiAbilityButton.GetComponent<ToolTip>().Text = "UUI-BtnCConvTT|" + cargoConvType;
								Btn_SubMenu_CargoConverter cargoConvHandler = uiAbilityButton.AddComponent<Btn_SubMenu_CargoConverter>();
								cargoConvHandler.rootUIPanel = this;
								cargoConvHandler.subMenuUIPanel = subMenuUIPanel;
								cargoConvHandler.activeUnit = activeUnitUnit;
								cargoConvHandler.activeModule = (MCargoConverter)currentModule;
								break;
							case Module.Abilitys.weapon:
								uiAbilityButton.name = "btnWeapon";
								// The cooldown label is cloned from the route count label as a
								// template, placed at the bottom-left and kept hidden at first.
								GameObject cd = NGUITools.AddChild(uiAbilityButton, routeCount.gameObject);
								cd.name = "Lab_Cooldown";
								cd.transform.localPosition = new Vector3(-17,-17,0);
								cd.SetActive(false);

								// Auto-fire weapons become non-clickable markers; only manual
								// weapons get a Btn_MWeapon handler.
								if(((MWeapon)currentModule).ModulWeapon.AutoFire){
									uiAbilityButton.GetComponent<ToolTip>().Text = "UUI-BtnWeaponATT";
									MakeMarker(uiAbilityButton);
								}else{
									uiAbilityButton.GetComponent<ToolTip>().Text = "UUI-BtnWeaponMTT";
									Btn_MWeapon stndWeaponBtn = uiAbilityButton.AddComponent<Btn_MWeapon>();
									stndWeaponBtn.activeModule = (MWeapon)currentModule;
								}
								break;
							case Module.Abilitys.hangar:
								uiAbilityButton.name = "btnHangar";
								uiAbilityButton.GetComponent<ToolTip>().Text = "UUI-BtnHangarTT";
								Btn_SubMenu_Hangar hangarBtn = uiAbilityButton.AddComponent<Btn_SubMenu_Hangar>();
								hangarBtn.unitGUI = this;
								hangarBtn.subMenuUIPanel = subMenuUIPanel;
								hangarBtn.activeModule = (MHangar)currentModule;
								break;
							case Module.Abilitys.scanProximity:
								uiAbilityButton.name = "btnScanProx";
								// Passive abilities from here on are display-only markers; the
								// drone abilities add their process material as a tooltip value.
								MakeMarker(uiAbilityButton);
								uiAbilityButton.GetComponent<ToolTip>().Text = "UUI-IndProxTT";
								break;
							case Module.Abilitys.refuel:
								uiAbilityButton.name = "btnRefuel";
								MakeMarker(uiAbilityButton);
								uiAbilityButton.GetComponent<ToolTip>().parseValues = true;
								uiAbilityButton.GetComponent<ToolTip>().Text = "UUI-IndRefuelTT|"+((DroneModule)currentModule).ProcessMaterial.ToString();
								break;
							case Module.Abilitys.reload:
								uiAbilityButton.name = "btnReload";
								MakeMarker(uiAbilityButton);
								uiAbilityButton.GetComponent<ToolTip>().parseValues = true;
								uiAbilityButton.GetComponent<ToolTip>().Text = "UUI-IndReloadTT|"+((DroneModule)currentModule).ProcessMaterial.ToString();
								break;
							case Module.Abilitys.repair:
								uiAbilityButton.name = "btnRepair";
								MakeMarker(uiAbilityButton);
								uiAbilityButton.GetComponent<ToolTip>().parseValues = true;
								uiAbilityButton.GetComponent<ToolTip>().Text = "UUI-IndRepairTT|"+((DroneModule)currentModule).ProcessMaterial.ToString();
								break;
							case Module.Abilitys.energy:
								uiAbilityButton.name = "btnEnergy";
								MakeMarker(uiAbilityButton);
								uiAbilityButton.GetComponent<ToolTip>().parseValues = true;
								uiAbilityButton.GetComponent<ToolTip>().Text = "UUI-IndEnergyTT|"+((DroneModule)currentModule).ProcessMaterial.ToString();
								break;
							case Module.Abilitys.SupportMechanic:
								uiAbilityButton.name = "btnSupportMech";
								MakeMarker(uiAbilityButton);
								uiAbilityButton.GetComponent<ToolTip>().Text = "UUI-IndSMechTT";
								break;
							case Module.Abilitys.SupportTechnic:
								uiAbilityButton.name = "btnSupportTech";
								MakeMarker(uiAbilityButton);
								uiAbilityButton.GetComponent<ToolTip>().Text = "UUI-IndSTechTT";
								break;
							case Module.Abilitys.SupportArmor:
								uiAbilityButton.name = "btnSupportArmor";
								MakeMarker(uiAbilityButton);
								uiAbilityButton.GetComponent<ToolTip>().Text = "UUI-IndSATT";
								break;
							case Module.Abilitys.SupportWeapon:
								uiAbilityButton.name = "btnSupportWeapon";
								MakeMarker(uiAbilityButton);
								uiAbilityButton.GetComponent<ToolTip>().Text = "UUI-IndSWTT";
								break;
							}
							// An ability that is not none but has no case above still gets a
							// button with the template's defaults.
							uiAbilityButton.SetActive(true);
							abilityButtons.Add(uiAbilityButton);
							i++;

						}
					}
				}

				// The panel becomes visible only after every button is built, and only for the
				// local player's units.
				gameObject.SetActive(true);
			}else{
				// Only local player is able to select units
			}
		}else{ 
			// Im waiting for Action Target (f.e. Move or Attack)
			actionTargetUnit = newAUnit;
		}
	}
	/// <summary>
	/// Removing the click and sound components turns a button into a plain indicator; Destroy takes
	/// effect at the end of the frame.
	/// </summary>
	public static void MakeMarker(GameObject button){
		Destroy(button.GetComponent<UIButton>());
		Destroy(button.GetComponent<UIPlaySound>());
	}
	public void deselectUnit(){
		// The guard lets deselectUnit run when nothing is selected, as it does every frame from
		// Update's else branch while the panel is still active.
		if(activeUnitUnit)activeUnitUnit.HideRangeInd();
		activeUnit = null;
		activeUnitUnit = null;
		// Giving up the ESC level lets the next selection claim a new one.
		localEscLevel = 0;
		gameObject.SetActive(false);
		clearAbilityButtons();
		movementIndicator.renderer.enabled = false;
		UIMouseCursor.Set(UIMouseCursor.Mode.standart);
		// Deselection also ends any pending wait for an action target.
		waitingForActionTarget = false;
	}
	public Unit ActiveUnit {
		// Returns the Unit component, while getActiveUnit returns the shared GameObject.
		get { return activeUnitUnit; }
	}
	public GameObject getActiveUnit(){
		return activeUnit;
	}
	public void setUnitName(){
		// Writes the input text back to the unit; it needs a selected unit, because activeUnitUnit
		// is null otherwise.
		activeUnitUnit.unitName = GUILableUnitName.value;
	}

	public void clearAbilityButtons(){
		foreach (GameObject button in abilityButtons){
			// Buttons already destroyed elsewhere compare as null and are skipped.
			if(button != null) Destroy(button);
		}
		abilityButtons.Clear();
	}
	public void waitForActionTarget(bool val){
		waitingForActionTarget = val;
		// Any previous target is dropped both when entering and when leaving the waiting mode.
		actionTargetUnit = null;
	}
	public bool isWaitingForActionTarget(){
		return waitingForActionTarget;
	}
	// for external Use:
	public void OnCallNecessaryDrones(){
		// Each resource whose factor is below 1 triggers its own request, so a unit at health
		// factor 0.5 and full energy only gets a repair request. Reload and refuel also need
		// weapons or movement.
		if(activeUnitUnit){
			if(activeUnitUnit.GetAmmunitionFactor() < 1 && activeUnitUnit.HasWeapons()){
				MReload.RequestReload(activeUnitUnit);
			}
			if(activeUnitUnit.GetRemainingRangeFactor() < 1 && activeUnitUnit.CanMove()){
				MRefuel.RequestRefuel(activeUnitUnit);
			}
			if(activeUnitUnit.GetActualHealthFactor() < 1){
				MRepair.RequestRepair(activeUnitUnit);
			}
			if(activeUnitUnit.GetActualEnergyFactor() < 1){
				MEnergy.RequestEnergy(activeUnitUnit);
			}
		}
	}
	#endregion
	
	#region GUI Singleton
	/// <summary>
	/// Set in Start by the first instance and cleared in OnDestroy.
	/// </summary>
	private static UnitGUI instance;
	public static UnitGUI Instance { get { return instance; } }
	/// <summary>
	/// Holds the value returned by LevelEngine.EscLevelUp, which Update passes to EscLevelReached;
	/// 0 means no level is claimed.
	/// </summary>
	private int localEscLevel;
	#endregion
}
