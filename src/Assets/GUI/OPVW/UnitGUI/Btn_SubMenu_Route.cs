/*
 * Drives the route button for the active unit. It keeps a 50-point LineRenderer path of the unit's
 * route and, on a select press, builds a sub-menu listing the route items with repeat and run
 * toggles, sort buttons and a copy button. Update polls the unit every frame and redraws the path,
 * and the list if it is open, when the item count or the first route target changes; setting
 * lastRouteItemCount to -1 forces this. OnEnable must run first to bind the unit, since OnPress
 * and the toggle handlers return early without one. Copying runs through UISelectTarget, which
 * calls OnRCopyTargetSelected by name.
 */
using UnityEngine;


/// <summary>
/// Btn sub. menu_ route.
/// </summary>
public class Btn_SubMenu_Route : MonoBehaviour {

	[SerializeField] private UnitGUI unitGUI;
	[SerializeField] private GUI_SubMenu subMenuGUI;
	/// <summary>
	/// Instantiated once in Awake, and its renderer must be a LineRenderer. The copy is parented to
	/// this button and destroyed in OnDestroy.
	/// </summary>
	[SerializeField] private GameObject pathPrefab;
	private GameObject path;
	private LineRenderer pathR;
	/// <summary>
	/// First path index after the last route point. When the route repeats, Update pins every index
	/// from here to 49 to the unit, so the line closes back to the unit.
	/// </summary>
	private int endPosStartIndex;
	private Unit activeUnitUnit;
	private UIToggle cB_repeating;
	private UIToggle cB_running;
	private UISprite routeBG;
	[SerializeField] private Color bgColor1 = Color.red;
	[SerializeField] private Color bgColor2 = Color.blue;
	private GameObject btnCopy;
	
	// private 
	private int lastRouteItemCount = -1;	// Revers to track chanches in RouteItemCount to redraw the Path
	/// <summary>
	/// First route target at the last redraw. A change means the unit moved on along its route even
	/// if the item count is unchanged.
	/// </summary>
	private RouteItem lastNextRouteItem;

	private void Awake () {
		routeBG = transform.FindChild("BG").GetComponent<UISprite>();
		path = (UnityEngine.GameObject)Instantiate(pathPrefab);
		path.transform.parent = transform;
		pathR = path.renderer as LineRenderer;
	}
	
	private void Update () {
		if(activeUnitUnit){
			if(activeUnitUnit.GetRouteItemCount() != lastRouteItemCount 
				|| (activeUnitUnit.isOnRoute() && activeUnitUnit.getRouteTargets()[0] != lastNextRouteItem)){
				lastRouteItemCount = activeUnitUnit.GetRouteItemCount();
				lastNextRouteItem = (activeUnitUnit.isOnRoute())? activeUnitUnit.getRouteTargets()[0] : null;
				ReDrawRoutePath();

				// Abject route movements sent from AI, so upDate List
				if(subMenuGUI.Title == "routeList")
					ReDrawRouteItems();
			}

			if(activeUnitUnit.GetRouteItemCount() > 0){
				// Point 0 follows the unit every frame so the line always starts at its current
				// position.
				pathR.SetPosition(0, activeUnitUnit.transform.position);
				if(activeUnitUnit.GetRouteRepeating()){
					// The loop bound, like the one in ReDrawRoutePath, expects the renderer to
					// hold 50 positions.
					for(int i=endPosStartIndex; i<50; i++)
						pathR.SetPosition(i, activeUnitUnit.transform.position);
				}
				path.SetActive(true);
				// The run toggle is only usable while the route has items.
				if(cB_running)
					cB_running.enabled = true;
			}else{
				path.SetActive(false);
				if(cB_running)
					cB_running.enabled = false;
			}
		}else{
			path.SetActive(false);
		}
	}

	// Activate Button menue, OnPress can not be called from label change
	private void OnEnable () {
		// With no active unit, activeUnitUnit keeps whatever it held before.
		if(unitGUI.getActiveUnit() == null)
			return;
		
		activeUnitUnit = unitGUI.getActiveUnit().GetComponent<Unit>();
		if(activeUnitUnit.GetRouteRepeating())
			routeBG.spriteName = "btn_MoveRouteRep";
		else
			routeBG.spriteName = "btn_MoveRoute";

		// Make sure, redrwa on pressed
		lastRouteItemCount = -1;
	}

	private void OnDestroy () {
		Destroy(path);
	}

	private void OnPress(bool isPressed){
		if(!isPressed) return;
		if(!activeUnitUnit) return;
		LevelEngine.IgnoreInputs();

		// A select press builds the list. The UnitIToggleMode combination only flips the repeat
		// flag.
		if(KeyCombinationsHandler.Check("SelectTarget", KeyCombination.WhenEvent.OnPress)){
			// Wipe and prepare menu
			subMenuGUI.Wipe();
			// Cleared so the copy block below creates a fresh button after the wipe; since it is
			// always null here, that block always runs.
			btnCopy = null;
			subMenuGUI.Title = "routeList";
			lastRouteItemCount = -1;	// reset, to make Sure, route List gets redrawed

			// Repeat Toggle
			cB_repeating = subMenuGUI.AddCheckBox("CheckBox_isRepeating", new Vector2(0, -84), activeUnitUnit.GetRouteRepeating(), "UUI-SM-RRep", "UUI-BtnRouteToggleTT")
				.GetComponent<UIToggle>();
			// Set replaces any handler left on the toggle's onChange instead of adding a second
			// one.
			EventDelegate.Set(cB_repeating.onChange, OnRouteRepeatToggle);

			// Run/Pause Toggle
			Unit.RouteStatus routeStatus = activeUnitUnit.GetRouteStatus();
			cB_running = subMenuGUI.AddCheckBox("CheckBox_isRunning", new Vector2(0, -104), routeStatus != Unit.RouteStatus.paused, "UUI-SM-RRun", "UUI-SM-RRunToggleTT")
				.GetComponent<UIToggle>();
			EventDelegate.Set(cB_running.onChange, OnRouteRunToggle);

			// Copy
			if(btnCopy == null){
				btnCopy = subMenuGUI.AddButton("btn_RouteCopy", "btn_RouteCopy", false);
				subMenuGUI.PositionElement(btnCopy, new Vector2(225, -84));
				btnCopy.GetComponent<ToolTip>().Text = string.Format("UUI-SM-RCopyTT");
				UISelectTarget usT = btnCopy.AddComponent<UISelectTarget>();
				usT.Init(UISelectTarget.ValidTarget.ownUnit, this.gameObject, "OnRCopyTargetSelected");
			}

			subMenuGUI.Open();	// Call Lastt to prevent checkbox stuttering
		}else if(KeyCombinationsHandler.Check("UnitIToggleMode", KeyCombination.WhenEvent.OnPress)){
			// long press == 'din', toggle RouteRepeat
			if(cB_repeating)
				cB_repeating.value = !cB_repeating.value;
			else{
				if(activeUnitUnit.RouteToggleRepeating())
					routeBG.spriteName = "btn_MoveRouteRep";
				else
					routeBG.spriteName = "btn_MoveRoute";
			}
		}
	}//OnPress()

	private void ReDrawRoutePath(){
		LineRenderer pathR = path.renderer as LineRenderer;
		// A non-repeating route moves this to the last move point. A repeating one keeps it at the
		// unit, so the unused tail runs back to the start.
		Vector3 endPosition = activeUnitUnit.transform.position;
		int stepIndex = 1;

		// start point
		pathR.SetPosition(0, activeUnitUnit.transform.position);
		RouteItem[] routeTargets = activeUnitUnit.getRouteTargets();
		for(int i=0; i<routeTargets.Length; i++){
			if(routeTargets[i].IsValid == false) continue;
			// Check for Movement RouteItems			
			switch(routeTargets[i].getRouteItemType()){
			// Only these item types add a point to travel to; waits, module builds and others add
			// nothing. For example, [move A, wait, unload B] gives 0=unit, 1=A, 2=B and
			// endPosStartIndex=3, and without repeat, indexes 3 to 49 are set to B.
			case RouteItem.RouteItemType.movement:
			case RouteItem.RouteItemType.buildStation:
			case RouteItem.RouteItemType.load:
			case RouteItem.RouteItemType.unload:
				AddMovePoint(ref stepIndex, routeTargets[i].getTarget().transform.position, pathR, ref endPosition);
				break;
			default:
				break;
			}//switch
		}
		// Hide unused path from end to last item
		endPosStartIndex = stepIndex;
		for(int i=stepIndex; i<50; i++) // naming clusterF***, but works out
			pathR.SetPosition(i, endPosition);
	}

	private void ReDrawRouteItems(){
		subMenuGUI.ClearButtons();
		// Cleared because ClearButtons runs first; the copy button is then recreated at the end.
		btnCopy = null;
		if(activeUnitUnit.GetRouteItemCount() > 0){
			int lastBlockID = -1;
			// Colours alternate per block. Consecutive items with the same nonzero BlockID share a
			// colour, while BlockID 0 flips it on every item. BlockIDs 0,0,5,5,7 give blockIndex
			// 2,1,2,2,1, that is bgColor2, bgColor1, bgColor2, bgColor2, bgColor1.
			int blockIndex = 1;
			// draw
			RouteItem[] routeTargets = activeUnitUnit.getRouteTargets();
			for(int i=0; i<routeTargets.Length; i++){
				// Check for Movement RouteItems			
				if(!routeTargets[i].IsValid) continue;

				if(lastBlockID != routeTargets[i].BlockID || routeTargets[i].BlockID == 0){
					lastBlockID = routeTargets[i].BlockID;
					blockIndex = (blockIndex==1)? 2 : 1;
				}

				// For load and unload, opts[0] is an amount or "All", opts[1] is an integer cast
				// to MCargo.CargoType, and opts[2] set to "A" picks the "I>" arrow, with any other
				// value giving ">I".
				string[] opts = routeTargets[i].getOptions().Split('|');
				// Names use the array index, so skipped invalid items leave gaps in the numbering.
				GameObject button = subMenuGUI.AddButton("RouteI"+i, "btn_Empty", false);
				UISprite btnBG = button.transform.FindChild("BG").GetComponent<UISprite>();
				ToolTip toolTip = button.GetComponent<ToolTip>();
				// Each button gets its own Btn_RouteItem holding the item and the unit.
				Btn_RouteItem c_btnRI = button.AddComponent<Btn_RouteItem>();
				c_btnRI.routeItem = routeTargets[i];
				c_btnRI.activeUnitUnit = activeUnitUnit;

				// Set color
				subMenuGUI.SetButtonBGColor(button, blockIndex==1? bgColor1 : bgColor2);

				switch(routeTargets[i].getRouteItemType()){
				case RouteItem.RouteItemType.movement:
					btnBG.spriteName = "btn_Move";
					toolTip.Text = "UUI-SM-RITT|RIO-move";		// ToolTip:routeItemIconOption
					break;
				case RouteItem.RouteItemType.buildModule:
					btnBG.spriteName = "btn_BuildM";
					toolTip.Text = "UUI-SM-RITT|RIO-bM|"+routeTargets[i].getTarget().name.Replace("(Clone)", string.Empty);
					break;
				case RouteItem.RouteItemType.buildUnit:
					btnBG.spriteName = "btn_BuildU";
					toolTip.Text = "UUI-SM-RITT|RIO-bU|"+routeTargets[i].getTarget().name;
					break;
				case RouteItem.RouteItemType.buildStation:
					btnBG.spriteName = "btn_BuildS";
					toolTip.Text = "UUI-SM-RITT|RIO-bS|"+routeTargets[i].getTarget().transform.GetChild(0).name.Substring(5);	// remove "Tile_"
					break;
				case RouteItem.RouteItemType.finalizeBuild:
					btnBG.spriteName = "btn_FinBuild";
					toolTip.Text = "UUI-SM-RITT|RIO-fin|"+routeTargets[i].getTarget().transform.GetChild(0).name.Substring(5);	// remove "Tile_"
					break;
				case RouteItem.RouteItemType.load:
					btnBG.spriteName = "btn_CargoTrFrom";					
					// The tooltip text is a key followed by '|'-separated arguments: cargo type
					// name, direction arrow, then the amount, or "[inf]" when the amount is "All".
					toolTip.Text = "UUI-SM-RITT|RIO-load|"+((MCargo.CargoType)System.Convert.ToInt32(opts[1])).ToString()+"|"+(opts[2]=="A"? "I>" : ">I")+" "+(opts[0]!="All"? opts[0] : "[inf]");
					AddIconToRIBtn(button, "Cargo"+((MCargo.CargoType)System.Convert.ToInt32(opts[1])).ToString(), new Vector2(20, 20), new Vector2(0, 0), true);
					break;
				case RouteItem.RouteItemType.unload:
					btnBG.spriteName = "btn_CargoTrTo";
					toolTip.Text = "UUI-SM-RITT|RIO-unload|"+((MCargo.CargoType)System.Convert.ToInt32(opts[1])).ToString()+"|"+(opts[2]=="A"? "I>" : ">I")+" "+(opts[0]!="All"? opts[0] : "[inf]");
					AddIconToRIBtn(button, "Cargo"+((MCargo.CargoType)System.Convert.ToInt32(opts[1])).ToString(), new Vector2(20, 20), new Vector2(0, 0), true);
					break;
				case RouteItem.RouteItemType.startMarker:
					btnBG.spriteName = "btn_RouteEndRep";
					toolTip.Text = "UUI-SM-RITT|RIO-start";
					break;
					
				case RouteItem.RouteItemType.wait:
					btnBG.spriteName = "btn_FinBuild";
					toolTip.Text = "UUI-SM-RITT|RIO-wait";
					break;
					
				default:
					Debug.Log("Unhandled route item Type: "+routeTargets[i].getRouteItemType().ToString());
					break;
				}//switch
			}//for

			// The sort buttons only appear when the route has items. The copy button below is
			// added in every case.
			UIButton btnSort2CamLoc = subMenuGUI.AddButton("btn_SortByCamLoc", "btn_RouteSCLoc", false).GetComponent<UIButton>();
			subMenuGUI.PositionElement(btnSort2CamLoc.gameObject, new Vector2(145, -84));
			btnSort2CamLoc.gameObject.GetComponent<ToolTip>().Text = "UUI-SM-RSCLoTT";
			EventDelegate.Add(btnSort2CamLoc.onClick, this.OnRouteSByCLoc);

			UIButton btnSort2UnitLoc = subMenuGUI.AddButton("btn_SortByUnitLoc", "btn_RouteSULoc", false).GetComponent<UIButton>();
			subMenuGUI.PositionElement(btnSort2UnitLoc.gameObject, new Vector2(185, -84));
			btnSort2UnitLoc.gameObject.GetComponent<ToolTip>().Text = "UUI-SM-RSULoTT";
			EventDelegate.Add(btnSort2UnitLoc.onClick, this.OnRouteSByULoc);
		}//if(activeUnitUnit.GetRouteItemCount() > 0){
			
		if(btnCopy == null){
			btnCopy = subMenuGUI.AddButton("btn_RouteCopy", "btn_RouteCopy", false);
			subMenuGUI.PositionElement(btnCopy, new Vector2(225, -84));
			btnCopy.GetComponent<ToolTip>().Text = "UUI-SM-RCopyTT";
			UISelectTarget usT = btnCopy.AddComponent<UISelectTarget>();
			usT.Init(UISelectTarget.ValidTarget.ownUnit, this.gameObject, "OnRCopyTargetSelected");
			}
	}//ReDrawRouteItems()

	/// <summary>
	/// Writes one path point and advances the shared index; ref carries the counter and the end
	/// point back to ReDrawRoutePath.
	/// </summary>
	private void AddMovePoint(ref int stepIndex, Vector3 position, LineRenderer pathR, ref Vector3 endPosition){
		pathR.SetPosition(stepIndex, position);
		if(!activeUnitUnit.GetRouteRepeating())
			endPosition = position;
		stepIndex += 1;
	}//AddMovePoint()
	
	private void AddIconToRIBtn(GameObject button, string spriteName, Vector2 spriteDim, Vector2 position, bool tex2D){
		// Clones the button's BG sprite as a child named BG2, one depth higher so it draws above
		// the background.
		UISprite icon = NGUITools.AddChild(button, button.transform.FindChild("BG").gameObject).GetComponent<UISprite>();
		icon.gameObject.name = "BG2";
		icon.depth += 1;
		icon.spriteName = spriteName;
		if(tex2D)
			icon.color = Color.white;
		icon.transform.localPosition = new Vector3(position.x, position.y, icon.transform.localPosition.z);
		// MakePixelPerfect sets the native size first; the next lines override it, so the final
		// size is spriteDim rounded up.
		icon.MakePixelPerfect();
		icon.width = Mathf.CeilToInt(spriteDim.x);
		icon.height = Mathf.CeilToInt(spriteDim.y);
	}

	// Button menu was not activated from press, so Changed() may result in Calling On*()before 
	// activeUnitUnit is set by menu activation
	public void OnRouteRepeatToggle(){
		if(activeUnitUnit == null)
			return;
		// Changing the unit can set the toggle again and re-enter this handler. Equal values end
		// the cycle.
		if(cB_repeating.value == activeUnitUnit.GetRouteRepeating())
			return;		// otherwise infinite loop [ToolTip> ACTION_YES > activeUnitUnit.Toggle() > On*Changed() again]

		activeUnitUnit.SetRouteRepeating(cB_repeating.value);			// }-inf>UnitCheckboFlag
		if(cB_repeating.value)
			routeBG.spriteName = "btn_MoveRouteRep";
		else
			routeBG.spriteName = "btn_MoveRoute";
	}//OnRouteRepeatToggle()

	public void OnRouteRunToggle(){
		if(activeUnitUnit == null)
			return;
		// Running means any status other than paused, matching how the toggle was filled in
		// OnPress.
		if(cB_running.value == !(activeUnitUnit.GetRouteStatus() == Unit.RouteStatus.paused))
			return;	// otherwise infinite loop

		activeUnitUnit.SetRouteRunning(cB_running.value);		// }-inf>UnitCheckboFlag						
	}//OnRouteRunToggle()	
	
	public void OnRouteSByType(){
		if(activeUnitUnit)
			activeUnitUnit.RouteSortByType();
	}//OnRouteSByType()

	public void OnRouteSByCLoc(){
		if(activeUnitUnit)
			activeUnitUnit.RouteSortByTarget2CamPosD();
	}//OnRouteSByCLoc()

	public void OnRouteSByULoc(){
		if(activeUnitUnit)
			activeUnitUnit.RouteSortByTarget2UnitD();
	}//OnRouteSByULoc()

	// On response of UISelectTarget() component on button copy
	public void OnRCopyTargetSelected(GamePiece copyTarget){
		// Unity's bool test rejects destroyed units, and isOnRoute rejects units with nothing to
		// copy.
		Unit copyTargetUnit = (Unit)copyTarget;
		// Exclude not own units, removed units, and killed units (otherwise routine would sotpall!)
		if(copyTargetUnit && copyTargetUnit.isOnRoute()){
			RouteItem[] copyRI = copyTargetUnit.getRouteTargets();
			// Remove current route
			activeUnitUnit.stopAll();
			// set toggles to match copied target
			cB_repeating.value = copyTargetUnit.GetRouteRepeating();
			// copy RouteItems and set
			foreach(RouteItem oriRI in copyRI){
				// Build, finalize, dummy and start-marker items are skipped. Each remaining item
				// is added as a new RouteItem built from the original, not shared with the source
				// unit.
				if(oriRI.getRouteItemType() != RouteItem.RouteItemType.buildStation
				   && oriRI.getRouteItemType() != RouteItem.RouteItemType.buildModule
				   && oriRI.getRouteItemType() != RouteItem.RouteItemType.dummy
				   && oriRI.getRouteItemType() != RouteItem.RouteItemType.finalizeBuild
				   && oriRI.getRouteItemType() != RouteItem.RouteItemType.buildUnit
				   && oriRI.getRouteItemType() != RouteItem.RouteItemType.startMarker)
					activeUnitUnit.addRoutetarget(new RouteItem(oriRI));
			}
			// Start route
			activeUnitUnit.startRoute();
		}//if != null && != killed/removed
	}// OnRCopyTargetSelected()
}
