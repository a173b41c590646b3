/*
 * A draggable, rotatable marker for a UnitGroup's target position, with one child indicator for
 * each possible group slot. Init links the marker and the group to each other and places the
 * marker at the group's average map position. OnFormationChanged lays the indicators out from the
 * group's formation. OnMouseOver starts a drag or rotation, and Update applies mouse deltas until
 * the key is released. Update also destroys the marker once the group is gone, or has emptied
 * after having members.
 */
using UnityEngine;

public class GroupPositionHandler : MonoBehaviour {

	[SerializeField]
	GameObject groupUnitPrefab;

	UnitGroup uGroup;
	/// <summary>
	/// When no group is set, reading this destroys the marker's GameObject and returns null.
	/// </summary>
	public UnitGroup UGroup{ 
		get{
			if( uGroup == null ){
				Destroy( this.gameObject );
				return null;
			}
			return uGroup;
		}
	}

	bool initialized = false;
	bool isDraged = false;
	bool isRotated = false;

	GameObject[] unitIndicators;


	void Awake(){
		// The array is sized once, from GroupGUI.MaxUnitsPerGroup. It is empty when no GroupGUI
		// instance exists yet.
		unitIndicators = new GameObject[ GroupGUI.MaxUnitsPerGroup ];
		for( int i = 0; i < unitIndicators.Length; i++){
			unitIndicators[i] = (GameObject) Instantiate( groupUnitPrefab );
			unitIndicators[i].name = "unitInd_" + i;
			unitIndicators[i].transform.parent = this.transform;
			unitIndicators[i].transform.localPosition = Vector3.zero;
			unitIndicators[i].transform.rotation = Quaternion.identity;
		}
	}

	// Use this for initialization
	void Start () {
		Hide();
	}

	public void Init( UnitGroup unitGroup ){

		if( unitGroup != null ){
			uGroup = unitGroup;
			uGroup.PositionHandler = this;
			transform.position = uGroup.GetAvgMapPos();
			initialized = true;
		}
	}
	
	// Update is called once per frame
	void Update () {
		if( !initialized )
			return;
		if( uGroup == null ){
			Destroy( this.gameObject );
			return;
		}else if( uGroup.Count == 0 && uGroup.HadMembers ){
			Destroy( this.gameObject );
			return;
		}

		if( isDraged || isRotated ){
			if( KeyCombinationsHandler.Check( "MouseCamRotate", KeyCombination.WhenEvent.OnRelease ) ||
				KeyCombinationsHandler.Check( "MouseMapDrag", KeyCombination.WhenEvent.OnRelease ) ){

				UIMouseCursor.Set( UIMouseCursor.Mode.standart );
				isDraged = false;
				isRotated = false;
			}else{
				// Other input is suppressed while the marker is being dragged or rotated.
				LevelEngine.IgnoreInputs();
				Vector3 mouseDelta = GameSettings.GetMouseDelta();
				if( isDraged ){
					// With the modifier held, vertical mouse movement raises or lowers the marker.
					if( KeyCombinationsHandler.Check( "MousePosVMod" ) ){
						transform.position = transform.position + new Vector3( 0, mouseDelta.y, 0 );
					}else{
						Vector3 moveDelta = new Vector3( mouseDelta.x, 0, mouseDelta.y );
						// Mouse movement is rotated into camera space and its vertical part is
						// dropped, so the drag stays in the horizontal plane.
						moveDelta = Camera.main.transform.rotation * moveDelta;
						transform.position = transform.position + new Vector3( moveDelta.x, 0, moveDelta.z );
					}
				}
				if( isRotated ){
					Vector3 temp = transform.rotation.eulerAngles;
					// Vertical mouse movement pitches and horizontal movement yaws, while roll is
					// held at zero.
					transform.rotation = Quaternion.Euler( temp.x - mouseDelta.y, temp.y - mouseDelta.x, 0 );
				}


			}
		}
	}

	void OnMouseOver(){
		
		if( !gameObject.activeSelf )
			return;
		// Drag and rotate are checked separately, so both can start on the same press.
		if( KeyCombinationsHandler.Check( "MouseMapDrag", KeyCombination.WhenEvent.OnPress ) ){
			UIMouseCursor.Set( UIMouseCursor.Mode.drag );
			isDraged = true;
		}
		if( KeyCombinationsHandler.Check( "MouseCamRotate", KeyCombination.WhenEvent.OnPress ) ){
			UIMouseCursor.Set( UIMouseCursor.Mode.rotate );
			isRotated = true;
		}
	}

	public void LookAt( Transform target ){
		transform.LookAt( target.position );
	}

	public void OnFormationChanged(){
		Quaternion temp = transform.rotation;
		transform.rotation = Quaternion.identity;

		// Formation value 0 stacks every indicator at the centre, and Show hides them for that
		// case.
		if( (int)uGroup.Formation != 0 ){
		
			for( int i = 0; i < unitIndicators.Length; i++){
				FormationPosition formPos = uGroup.FormationPositionOf( i );
				unitIndicators[i].transform.localPosition = formPos.Position;
				// Each indicator is turned so that its forward axis points along its slot's
				// orientation.
				unitIndicators[i].transform.localRotation  = Quaternion.FromToRotation( Vector3.forward, formPos.Orientation );
			}

		}else{
			//all circle on same position
			for( int i = 0; i < unitIndicators.Length; i++){
				unitIndicators[i].transform.localPosition = Vector3.zero;
				unitIndicators[i].transform.localRotation = Quaternion.identity;
			}
		}

		transform.rotation = temp;
		Show();
	}


	public Transform GetUnitTransform( int i ){
		// An index outside the range returns the marker's own transform, for example when i is -1.
		if( i >= 0 && i < GroupGUI.MaxUnitsPerGroup )
			return unitIndicators[i].transform;

		return transform;
	}


	public void Show(){
		renderer.enabled = true;
		collider.enabled = true;
		// uGroup must be set. Indicators are shown only for a formation value other than 0.
		if( (int)uGroup.Formation != 0 ){
			for( int i = 0; i < unitIndicators.Length; i++){
				unitIndicators[i].SetActive( true );
			}
		}else{
			for( int i = 0; i < unitIndicators.Length; i++){
				unitIndicators[i].SetActive( false );
			}
		}
	}

	public void Hide(){
		// Resets the cursor and cancels any drag or rotation, so a hidden marker stops following
		// the mouse.
		UIMouseCursor.Set( UIMouseCursor.Mode.standart );
		isDraged = false;
		isRotated = false;
		renderer.enabled = false;
		collider.enabled = false;
		for( int i = 0; i < unitIndicators.Length; i++){
			unitIndicators[i].SetActive( false );
		}
	}

	public void SetToAvgGroupPosition(){
		transform.position = uGroup.GetAvgMapPos();
	}
	/// <summary>
	/// Copies both position and rotation. The Vector3 overload changes only the position.
	/// </summary>
	public void MoveTo( Transform t ){
		transform.position = t.position;
		transform.rotation = t.rotation;
	}
	public void MoveTo( Vector3 pos ){
		transform.position = pos;
	}
}
