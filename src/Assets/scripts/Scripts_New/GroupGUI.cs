/*
 * Panel for the selected UnitGroup. It lays the group's units out as a grid of buttons and keeps
 * the formation popup and width slider in sync with the group in both directions. It also shows
 * the group's range indicators and position marker, and sends resupply requests. SetActiveGroup
 * claims an escape level and activates the panel. Update calls Deselect when that level is reached
 * or the group empties, and Deselect hides everything and clears the LevelEngine selection. The
 * static MaxUnitsPerGroup is read by GroupPositionHandler to size its indicator array.
 */
using UnityEngine;
using System.Collections;

public class GroupGUI : MonoBehaviour {

	[SerializeField]
	LevelEngine levelEngine;
	[SerializeField]
	CamMovement camMovement;
	[SerializeField]
	UnitGUI unitGUI;
	[SerializeField]
	GameObject unitBtnEmpty;

	[SerializeField]
	UIPopupList groupFormation;
	[SerializeField]
	UISlider groupFormationWidth;

	UnitGroup activeGroup;
	public UnitGroup ActiveGroup{ get{ return activeGroup; } }

	ArrayList unitBtns;

    int localEscLevel = 0;

	[SerializeField]
	int maxUnitsPerRow = 5;
	[SerializeField]
	int maxRows = 8;
	static GroupGUI instance = null;
	/// <summary>
	/// Rows times units per row, so 8 * 5 = 40 with the defaults. The value is 0 when no GroupGUI
	/// has run Awake.
	/// </summary>
	public static int MaxUnitsPerGroup{ get{ return instance != null ? instance.maxRows * instance.maxUnitsPerRow : 0; } }


	// Use this for initialization
	void Awake(){
		unitBtns = new ArrayList();

		if( instance == null ){
			instance = this;
		}
	}

	/// <summary>
	/// Hidden at start. Awake has already set the instance by then.
	/// </summary>
	void Start () {
		gameObject.SetActive( false );
	}
	
	// Update is called once per frame
	void Update () {
	
		// Update runs only while the panel is active, and Deselect deactivates it.
		if( activeGroup != null ){
			if( LevelEngine.EscLevelReached( localEscLevel ) || activeGroup.Count <= 0 ){
				Deselect();
			}
		}else{
			Deselect();
		}
	}

	void OnDestroy(){
		Wipe();
		localEscLevel = 0;
		if( instance == this ){
			instance = null;
		}
	}

	public void SetActiveGroup( UnitGroup aGroup ){

		// For a null or empty group, the method returns after clearing the buttons and leaves
		// activeGroup unchanged.
		Wipe();

		if( aGroup == null )
			return;
		if( aGroup.Count == 0 )
			return;

		activeGroup = aGroup;
		//show unit buttons
		
		if( localEscLevel == 0 ){
			localEscLevel = LevelEngine.EscLevelUp();
		}

		groupFormationWidth.value = activeGroup.FormationWidthSV;
		for( int i = 0; i < activeGroup.Count; i++){
			GameObject unit = activeGroup.Get(i);
			if( unit != null ){
				// Integer division gives the row. Example with 5 per row and i = 7: row 1, x =
				// base + 2 * 40, y = base - 40.
				float height = Mathf.Floor( i/ maxUnitsPerRow );
				GameObject go = NGUITools.AddChild( this.gameObject, unitBtnEmpty );
				go.name = "btn_unit_" + i;
				go.transform.localPosition = 
					new Vector3( unitBtnEmpty.transform.localPosition.x + ( i - ( height * maxUnitsPerRow ) )*40,
				             unitBtnEmpty.transform.localPosition.y - height * 40,
				             0 );
				go.GetComponent<Btn_GroupUnitSelect>().SetUnit( unit );
				go.SetActive( true );
				unitBtns.Add( go );
			}else{
				// A null unit is removed from the group and i is stepped back, so the unit that
				// moves into slot i is not skipped.
				activeGroup.RemoveAt( i );
				i--;
			}
		}
		gameObject.SetActive( true );

		groupFormation.value = activeGroup.StrFormation;
		activeGroup.ShowRangeInd();
		activeGroup.PositionHandler.Show();
	}

	public void Deselect(){

		if( activeGroup != null ){
			activeGroup.HideRangeInd();
			if( activeGroup.PositionHandler != null )
				activeGroup.PositionHandler.Hide();
		}
		activeGroup = null;
		localEscLevel = 0;
		// Deselect also clears the LevelEngine selection, not only this panel.
		levelEngine.DeselectSelection();

		Wipe();
		gameObject.SetActive( false );

	}

	public void SetActiveUnit( GameObject unit ){
		unitGUI.setActiveUnit( unit );
	}


	void Wipe(){

		foreach( GameObject go in unitBtns ){
			if( go != null )
				Destroy( go );
		}
		unitBtns.Clear();
	}

	/// <summary>
	/// Assumes an active group. Reload is requested only for armed units and refuel only for units
	/// that can move, while repair and energy are requested for any shortfall.
	/// </summary>
	public void OnCallNecessaryDrones(){

		for( int i = 0; i < activeGroup.Count; i++ ){
			Unit unit = activeGroup.GetMUnit( i );
			if( unit != null ){

				if( unit.GetAmmunitionFactor() < 1f && unit.HasWeapons() )
					MReload.RequestReload( unit );
				if( unit.GetRemainingRangeFactor() < 1f && unit.CanMove() )
					MRefuel.RequestRefuel( unit );
				if( unit.GetActualHealthFactor() < 1f )
					MRepair.RequestRepair( unit );
				if( unit.GetActualEnergyFactor() < 1f )
					MEnergy.RequestEnergy( unit );
			}
		}
	}

	public void OnChangeFormation(){
		if( activeGroup == null )
			return;
		if( activeGroup.Count == 0 )
			return;
		// An unchanged value is not written back to the group.
		if( activeGroup.StrFormation == groupFormation.value )
			return;
		activeGroup.StrFormation = groupFormation.value;
	}

	public void OnFreePositionHandler(){
		if( activeGroup == null )
			return;
		if( activeGroup.Count == 0 )
			return;

		// Which action runs depends on the key combination held when the marker is clicked,
		// checked in order: choose a target for the marker to face, centre the camera on the
		// marker, or move the marker to the camera.
		if( KeyCombinationsHandler.Check( "SelectTarget", KeyCombination.WhenEvent.OnPress ) ){

			UISelectTarget uiSelectTarget = gameObject.AddComponent<UISelectTarget>();
			uiSelectTarget.Init( UISelectTarget.ValidTarget.ownUnit | UISelectTarget.ValidTarget.enemyUnit | UISelectTarget.ValidTarget.asteroid,
			                    gameObject, "OnGroupmarkerLookAt" );
			uiSelectTarget.GetTarget();
		}else if( KeyCombinationsHandler.Check( "CenterOnTarget", KeyCombination.WhenEvent.OnPress ) ){
			CamMovement.Instance.setCenterHard( activeGroup.PositionHandler.transform.position );
		}else if( KeyCombinationsHandler.Check( "TargetToCenter", KeyCombination.WhenEvent.OnPress ) ){
			activeGroup.PositionHandler.MoveTo( camMovement.transform.position );
		}
	}

	public void OnFormationWidthChange(){
		if( activeGroup == null )
			return;

		if( groupFormationWidth.value != activeGroup.FormationWidthSV ){
			activeGroup.FormationWidthSV = groupFormationWidth.value;
		}
	}
	
	/// <summary>
	/// Called back by the UISelectTarget set up in OnFreePositionHandler.
	/// </summary>
	public void OnGroupmarkerLookAt( GamePiece target ){
		activeGroup.PositionHandler.LookAt( target.transform );
	}
}
