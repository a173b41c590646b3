/*
 * Marker placed in the world as a movement destination. Its type, set in Awake, decides its tag,
 * its visibility, whether the player can drag it and whether it can be deleted. A drag starts in
 * OnMouseOver when the drag key is pressed over a dragable marker, moves the marker each frame in
 * Update, and ends on key release or mouse up. Markers whose parent's name starts with Patrol also
 * keep that parent's PathMarker line in step when they are moved or deleted, padding the line's 50
 * positions so the route stays a closed loop.
 */
using UnityEngine;

public class MovementTarget : GamePiece {

	private bool dragable;
	private bool isDragged;
	private bool isDeleteableByPlayer;

	#region Types
	public enum MovementType {
		single, route, patrol, gathering, formationLocation
	}
	
	[SerializeField]
	private MovementType movementType;
	#endregion

	#region Positions
	[SerializeField]
	private int playerMatIndex = 1;
	#endregion

	#region Propertys
	/// <summary>
	/// Hides the base property to add a setter that clamps to the range 0.5 to 30; for example, 45
	/// becomes 30.
	/// </summary>
	public new float Radius {
		get {
			return radius;
		}
		set {
			radius = Mathf.Clamp(value, 0.5f, 30f);
		}
	}

	public bool Dragable {
		get { return dragable; }
	}
	#endregion

	/// <summary>
	/// Shared by all markers and looked up on the first Awake that finds a PlayerMaterial object;
	/// while none is found, later markers retry the lookup.
	/// </summary>
	private static PlayerMaterial playerMaterialKeeper;
	private static Material playerMat;

	void Awake () {
		base.Awake();
		// setup pMat
		if (playerMaterialKeeper == null)
		{
			playerMaterialKeeper = (PlayerMaterial) FindObjectOfType(typeof(PlayerMaterial));
			if (playerMaterialKeeper != null)
			{
				// With a NetworkMaster, the local player's color material is used; otherwise the
				// material named White is used.
				if (NetworkMaster.Instance != null) // servers dont have a localplayer , exept in testinameters
					playerMat = playerMaterialKeeper.GetPlayerMaterial(NetworkMaster.LocalPlayer.PColor);
				else
					playerMat = playerMaterialKeeper.GetPlayerMaterial("White");
			}
		}

		SetType(movementType);
		transform.rotation=Quaternion.identity;
		// Runs two seconds after Awake, so it sees whatever parent the marker has by then. A
		// kinematic Rigidbody without gravity is added only when some ancestor has one and this
		// object does not.
		Invoke("CheckForParentRigidbodys", 2);
	}

	private void CheckForParentRigidbodys() {
		if (transform.rigidbody != null)
			return;

		Transform parentSearcher = transform;
		// The assignment in the condition moves up one parent per pass and stops at the root,
		// where parent is null.
		while (parentSearcher = parentSearcher.parent) {
			if (parentSearcher.rigidbody != null) {
				gameObject.AddComponent<Rigidbody>();
				transform.rigidbody.useGravity = false;
				transform.rigidbody.isKinematic = true;
				break;
			}
		}
	}

	// call only from within awake !!
	public void SetType(MovementType mvtType) {
		// Every type starts hidden, without a collider and not deletable; the cases below turn on
		// only what each needs, so gathering stays hidden and keeps its tag.
		collider.enabled = false;
		renderer.enabled = false;
		isDeleteableByPlayer = false;
		movementType = mvtType;

		switch (mvtType) {
		case MovementType.single:
			tag = "MovementTarget";
			dragable = false;
			break;
		case MovementType.route:
			tag = "RouteTarget";
			dragable = false;
			break;
		case MovementType.patrol:
			tag = "PatrolTarget";
			dragable = true;
			renderer.enabled = true;
			isDeleteableByPlayer = true;
			if (playerMat) {
				Material[] mats = renderer.sharedMaterials;
				// Only the slot at playerMatIndex (1 by default) is replaced, so the renderer
				// needs more shared materials than that index.
				mats[playerMatIndex] = playerMat;
				renderer.sharedMaterials = mats;
			}
			break;
		case MovementType.gathering:
			dragable = true;
			if (playerMat) {
				Material[] mats = renderer.sharedMaterials;
				mats[playerMatIndex] = playerMat;
				renderer.sharedMaterials = mats;
			}
			break;
		case MovementType.formationLocation:
			dragable = false;
			renderer.enabled = true;
			if (playerMat) {
				Material[] mats = renderer.sharedMaterials;
				mats[playerMatIndex] = playerMat;
				renderer.sharedMaterials = mats;
			}
			break;
		}

	}
	

	void Update() {
		if (isDragged) {
			LevelEngine.IgnoreInputs();
			transform.rotation = Quaternion.identity;
			transform.Translate(LevelEngine.GetPositionDelta());

			if (transform.parent != null && transform.parent.name.StartsWith("Patrol")) {
				// The characters after the first five of the marker's name are read as its
				// waypoint number; waypoint 3 moves line position 2.
				int wayPointId = System.Convert.ToInt32(name.Substring(5));
				if (wayPointId != 1) {
					((LineRenderer) transform.parent.FindChild("PathMarker").renderer).SetPosition(wayPointId-1, transform.position);
				} else {
					// allways do a closed loop
					LineRenderer mainLineRenderer = (LineRenderer) transform.parent.FindChild("PathMarker").renderer;
					mainLineRenderer.SetPosition(0, transform.position);
					// Waypoint 1 is also the end of the loop: position 0 and every position from
					// childCount-1 through 49 are set to it, so with four children, positions 3 to
					// 49 follow it.
					for (int i = transform.parent.childCount-1; i < 50; i++) { // fixed size for network-id issues
						mainLineRenderer.SetPosition(i, transform.position);
					}
				}
			}

			if (KeyCombinationsHandler.Check("MouseMapDrag", KeyCombination.WhenEvent.OnRelease)) {
				isDragged = false;
				UIMouseCursor.Set(UIMouseCursor.Mode.standart);
			}
		}
	}
	
	void OnPress (bool isPressed)
	{
	}

	void OnMouseEnter() {
		Invoke("ShowTooltip", 1);
	}

	void OnMouseExit() {
		CancelInvoke("ShowTooltip");
	}

	void ShowTooltip() {
		switch (movementType) {
		case MovementType.patrol:
			UITooltip.ShowText(ToolTip.Parse("IGMovTPatrolTT", Localization.instance));
			break;
		}
	}

	void OnMouseOver () {
		// not dragable things need not to be targeted obviously
		if (dragable == false) {
			return;
		}
		if (gameObject.activeSelf == false) {
			return;
		}

		LevelEngine.IgnoreInputs();

		// looking for Delete Input
		if (KeyCombinationsHandler.Check("DeleteTarget", KeyCombination.WhenEvent.OnPress)
		|| KeyCombinationsHandler.Check("DeleteTargetWhole", KeyCombination.WhenEvent.OnPress)) {
			if (isDeleteableByPlayer) {
				// Destroy takes effect only at the end of the frame, so the parent and its child
				// count below still include this marker.
				if (transform.parent != null && transform.parent.name.StartsWith("Patrol")) {
					Destroy(transform.gameObject);
					// With three children, or with the SelectTargetClassMod keys held, the whole
					// patrol object is destroyed.
					if (transform.parent.childCount == 3 || KeyCombinationsHandler.Check("SelectTargetClassMod")) {
						// kill the neb completely
						Destroy(transform.parent.gameObject);
					} else {
						// clear and add all other entries
						LineRenderer mainLineRenderer = (LineRenderer) transform.parent.FindChild("PathMarker").renderer;
						Vector3 lastValidTargetPosition = Vector3.zero;
						int j = 1; int i = 0;
						// Rebuilds the line from child 1 onward, skipping this marker. Deleting
						// child 2 of five writes children 1, 3 and 4 to positions 0 to 2, then
						// pads positions 3 to 49 with child 1's position.
						for (; j < transform.parent.childCount; j++) {
							if (transform.parent.GetChild(j) != transform) {
								// remove all deleted parts
								if (i == 0) {
									lastValidTargetPosition = transform.parent.GetChild(j).transform.position;
								}
								mainLineRenderer.SetPosition(i, transform.parent.GetChild(j).position);
								i++;
							}
						}
						// always closed loop
						for (; i < 50; i++) { // fixed size for network-id issues
							mainLineRenderer.SetPosition(i, lastValidTargetPosition);
						}
					}
				}
				// A delete press over a deletable marker ends here even outside a patrol, so it
				// never also starts a drag.
				return;
			}
		}

		// ignore all user input interactions if not dragable
		if (!KeyCombinationsHandler.Check("MouseMapDrag", KeyCombination.WhenEvent.OnPress))
			return;
		if (!dragable)
			return;

		isDragged = true;
		UIMouseCursor.Set(UIMouseCursor.Mode.drag);
	}

	void OnMouseUp () {
		// ignore all user input interactions if not dragable
		if (!dragable)
			return;

		LevelEngine.IgnoreInputs();
		UIMouseCursor.Set(UIMouseCursor.Mode.standart);
		isDragged = false;
	}

	/// <summary>
	/// This call never shows markers that are not dragable, although hide acts on every type.
	/// </summary>
	public void show() {
		if (dragable == false) { return; }
		renderer.enabled = true;
		collider.enabled = true;
	}
	
	public void hide() {
		renderer.enabled = false;
		collider.enabled = false;
	}
}
