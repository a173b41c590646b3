using UnityEngine;

/// <summary>
/// Btn_Tow.cs,Btn should be a sibling of UnitGUI.
/// </summary>
public class Btn_Tow : MonoBehaviour {
	/// <summary>
	/// Interaction state. Idle makes Update return early; waitingForTarget picks a tow target;
	/// placeing moves the towed object until the next click.
	/// </summary>
	private enum Status{idle, waitingForTarget, placeing};
	private Status itfStatus;
	//public
	public UnitGUI rootUIPanel;
	public MTow activeModule;
	
	//private
	private Unit activeUnitUnit;
	private UISprite uiSpriteBG;
	/// <summary>
	/// Zero means no escape level is held. StartItf acquires one only at zero, so repeated presses
	/// do not stack levels. StopItf resets it.
	/// </summary>
	private int localEscLevel = 0;
	
	private void Start () {
		// get UISprite component
		uiSpriteBG = transform.FindChild ("BG").GetComponent<UISprite>();
		UpdateBtnBG();
	}
	
	private void Update () {
		if(itfStatus == Status.idle)
			return;	// otherwise status placeing checks unpressed buildButton every frame

		// Esc leftover protection
		if(LevelEngine.EscLevelReached(localEscLevel)){
			// Fail safe, if 'onRelease'-reset somehow did not work
			StopItf();
		}

		// Target selectiion
		if(itfStatus == Status.waitingForTarget && KeyCombinationsHandler.Check("SelectTarget", KeyCombination.WhenEvent.OnPress)){
			LevelEngine.IgnoreInputs();
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			// The mask -1025 is all bits except 1024, so the ray hits every layer but layer 10, up
			// to 1000 units away.
			if(Physics.Raycast(ray, out hit, 1000, -1025)){
				GameObject target = hit.collider.gameObject;
				if(target == rootUIPanel.getActiveUnit())
					return;	// otherwise the GUI root, where Towman level script is connected will connect to themselves
				if(activeModule.Connect(target)){
					StopItf();
				}else{
					activeUnitUnit.Owner.MessageHandler("IGSM-BadTowTarget", activeUnitUnit);
				}
			}//if(Physics.Raycast(ray, out hit, 1000, -1025)){
		}//if(itfStatus == Status.waitingForTarget && KeyCombinationsHandler.Check("SelectTarget", KeyCombination.WhenEvent.OnPress)){
		
		// Target placement
		if(itfStatus == Status.placeing){
			activeModule.MoveTargetBy(LevelEngine.GetPositionDelta());

			// Place
			if(KeyCombinationsHandler.Check("SelectTarget", KeyCombination.WhenEvent.OnPress)){
				LevelEngine.IgnoreInputs();
				// Release comes before UpdateBtnBG so the button shows the tow icon again instead
				// of the release icon.
				activeModule.Release();
				UpdateBtnBG();
				StopItf();
			}
		}//if(itfStatus == Status.placeing){
	}//Update()
	
	private void OnPress(bool isPressed){
		if(!isPressed) return;
		LevelEngine.IgnoreInputs();
		
		// Point to ActiveOPVWUnitPanel
		activeUnitUnit = rootUIPanel.getActiveUnit().GetComponent<Unit>();
		StartItf();
	}//OnPress()

	// Core functions
	private void StartItf(){		
		// Post build, the player may drop the built unit or station
		if(activeModule.IsTowing()){
			// Skip target selection
			itfStatus = Status.placeing;
		}else{
			// Update status, start to check for target in Update()
			itfStatus = Status.waitingForTarget;
			
			// Mouse cursor		
			if(activeModule.CanTowAsteroids &&  activeModule.CanTowUnits)
				UIMouseCursor.Set(UIMouseCursor.Mode.selectUnitAsteroid);
			if(activeModule.CanTowAsteroids && !activeModule.CanTowUnits)
				UIMouseCursor.Set(UIMouseCursor.Mode.selectAsteroid);
			if(!activeModule.CanTowAsteroids &&  activeModule.CanTowUnits)
				UIMouseCursor.Set(UIMouseCursor.Mode.selectUnit);
			// This is checked last, so it overrides any cursor set above.
			if(activeModule.CanTowEnemyUnits)
				UIMouseCursor.Set(UIMouseCursor.Mode.selectEnemyUnit);
			if(localEscLevel == 0)
				localEscLevel = LevelEngine.EscLevelUp();
		}
	}//StartItf()
	
	private void StopItf(){
		itfStatus = Status.idle;
		UIMouseCursor.Set(UIMouseCursor.Mode.standart);
		UpdateBtnBG();
		localEscLevel = 0;
	}//StopItf()

	private void UpdateBtnBG(){
		if(activeModule.IsTowing())
			uiSpriteBG.spriteName = "btn_TowRelease";
		else
			uiSpriteBG.spriteName = "btn_Tow";
	}//UpdateBtnBG()
}
