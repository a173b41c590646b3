/*
 * Describes one slot of a formation: a position, a facing, a preferred role and the unit placed
 * there, if any. A slot counts as occupied while a unit is assigned.
 */
using UnityEngine;

public class FormationPosition {
	/// <summary>
	/// The order of these values matters, because matchDistance uses each role's place in this list
	/// as a number.
	/// </summary>
	public enum Roles { mobileOffence, frontDefence, rangedDefence, rangedOffence, support, zivil, unmoveable };
	
	private Vector3 position;
	private Vector3 orientation;
	private Roles role;
	
	private Unit assignedUnit;
	
	
	public FormationPosition() {
		this.position = Vector3.zero;
		this.orientation = Vector3.forward;
		this.role = Roles.frontDefence;
		this.assignedUnit = null;
	}
		
	public FormationPosition(Vector3 position, Vector3 orientation, Roles role) {
		this.position = position;
		this.orientation = orientation;
		this.role = role;
		this.assignedUnit = null;
	}
	
	public FormationPosition(FormationPosition fP) {
		position = fP.position;
		orientation = fP.orientation;
		role = fP.role;
		assignedUnit = fP.assignedUnit;
	}
	
	/** getters und setters **/
	public Vector3 Position {
		get{ return position; }
		set{ position = value; }
	}
	
	public Vector3 Orientation {
		get{ return orientation; }
		set{ orientation = value; }
	}
	
	public Roles Role {
		get{ return role; }
		set{ role = value; }
	}
	
	public Unit AssignedUnit {
		get{ return assignedUnit; }
		set{ assignedUnit = value; }
	}
	
	public bool IsOccupied {
		get{ return assignedUnit != null; }	
	}
	
	public int matchDistance(Roles r){
		// Subtracts the enum values; for example frontDefence (1) against support (4) gives 3, and
		// 0 means the same role.
		return Mathf.Abs(this.role - r);	
	}
}
