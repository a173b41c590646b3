/*
 * A carrier-launched auxiliary unit is run by a five-step status cycle: Docked, Starting,
 * Deployed, Returning, Docking, then Docked again. The CaStatus setter accepts each new status
 * only from its one predecessor, so Deploy, Recall and RequestReload are requests that are ignored
 * when out of order. Update runs only on the owning client. It drives the movement for the current
 * status and moves to the next status when distance, time, range, health, ammunition or target
 * conditions are met. Attack waypoints come from a static table of twelve icosahedron directions,
 * built once in Awake and scaled by MinAttackD.
 */
using UnityEngine;

public class CaUnit : Unit {
	
	public enum AttackPattern{ Static, Star, PassBy, Defence };
	public enum Status{ Docked, Starting, Deployed, Returning, Docking };

	/// <summary>
	/// Static, so all instances share it; the first unit to run Awake fills it.
	/// </summary>
	public static Vector3[] isoSphere; // the vectors of an icosahedron, used to calculate a starAttack-path
	
	[SerializeField]
	private AttackPattern attackPattern;

	// This is needed to control how long a CA should stay and fight. For example: it doesn't make much sense to have
	// a sniper ship stay for 20 seconds if it can destory everything save one boat directly.
	// So it will return when it has fired a certain amount of rounds.
	private float actualTimeDeployed;
	[SerializeField]
	private float dockingSpeed = 0.5f;
	[SerializeField]
	private float straightD = 5;
	[SerializeField]
	private float maxTimeDeployed = 20;
	
	private Status status;

	// The carrier is the moher ship of the compat auxiliary.
	private MHangar carrier;
	
	/// <summary>
	/// Index into carrier.CaUnitArrivePath while Docking; set to 0 when Docking begins.
	/// </summary>
	private int actualDockingPathIndex = -1;
	
	/// <summary>
	/// Starts at -1 so that the first increment in CalculateNextAttackPathOffset yields 0.
	/// </summary>
	private int actualAttackPathIndex = -1;
	/// <summary>
	/// For Star and PassBy this is the offset from the target's position; for Defence it is the
	/// slot's formation offset relative to carrier.DefTarget.
	/// </summary>
	private Vector3 actualAttackPathOffset = Vector3.zero;
	
	//controls if the ship autonomously decides to stay or go home
	private bool autoDeploy = true;
	
	// the index of the slot in host-unit's DimensionManager to which the unit is assigned
	private int caSlotIndex = -1;

	public float ActualTimeDeployed{
		get{
			return actualTimeDeployed;
		}
	}

	public AttackPattern CaUAttackPattern{
		get{
			return attackPattern;
		}
	}

	public bool AutoDeploy{
		get{
			return autoDeploy;
		}
		set{autoDeploy = value;}
	}

	public Status CaStatus{
		get{ return status; }
		set{
			// Status changes are ignored until CaSlotIndex has been assigned.
			if(caSlotIndex < 0) return;
			switch (value) {
			case Status.Docked:
				if(status != Status.Docking) break;
				// Snaps to the exact slot pose, because the docking approach only gets within 0.5
				// units.
				transform.position = carrier.CaUnitSlot(caSlotIndex).position;
				transform.rotation = carrier.CaUnitSlot(caSlotIndex).rotation;
				stopMovement();
				status = Status.Docked;
				carrier.OnCaUnitDocked(caSlotIndex);
				actualTimeDeployed = 0;
				break;
			case Status.Starting:
				if(status != Status.Docked) break;
				status = Status.Starting;
				break;
			case Status.Deployed:
				if(status != Status.Starting) break;
				status = Status.Deployed;
				// Buffered, so clients that join later also see the unit detached from the
				// carrier.
				networkView.RPC("Unmount", RPCMode.AllBuffered);
				if(attackPattern != AttackPattern.Defence){
					// Without a carrier target, a non-Defence unit turns back at once; status is
					// already Deployed here, so the nested Returning request is accepted.
					if(carrier.ParentUnit.ManualAttackTarget != null){
						SetTarget(carrier.ParentUnit.ManualAttackTarget.networkView.viewID);
						CalculateNextAttackPathOffset();
						MovementOffset = actualAttackPathOffset;
					}
					else
						CaStatus = Status.Returning;
				}
				break;
			case Status.Returning:
				if(status != Status.Deployed) break;
				MovementOffset = Vector3.zero;
				setMovementTarget(carrier.CaUnitArrivePath[0].gameObject);
				status = Status.Returning;
				DefenceActive(false);
				break;
			case Status.Docking:
				if(status != Status.Returning) break;
				stopMovement();
				// Reparents to the carrier's parent unit on all clients, so the arrive path is
				// walked while attached to it.
				networkView.RPC("MountOnto", RPCMode.AllBuffered, carrier.ParentUnit.networkView.viewID);
				actualDockingPathIndex = 0;
				status = Status.Docking;
				break;
			}
		}
	}

	public MHangar Carrier{
		get{return carrier;}
		set{
		  if(value == null) return;
		  carrier = value;
		  owner = value.ParentUnit.Owner;
		  if(fowSubject != null)
		    fowSubject.InitVisibility();
		}
	}

	public int CaSlotIndex{
		get { return caSlotIndex; }
		set {
		  // Must be set after Carrier, because it reads carrier. Negative values become 0.
		  caSlotIndex = Mathf.Clamp(value, 0, carrier.CaUnitSlotCount());
		  if(attackPattern == AttackPattern.Defence)
		    UpdateDefPositionOffset();
		}
	}

	public void UpdateDefPositionOffset(){
		actualAttackPathOffset = carrier.GetDefPositionFor(caSlotIndex);
	}

	// Use this for initialization
	protected void Awake () {
		
		base.Awake();
		
		if(isoSphere == null){
			isoSphere = new Vector3[12]; // there are 12 vectors of an icosahedron
			
			// phi is about 1.618; the points (±1, ±phi, 0) and their cyclic permutations are the
			// icosahedron's vertices, normalized here to unit length.
			float phi = (1+Mathf.Sqrt(5))/2; // magic golden ratio
			
			isoSphere [0] = new Vector3( -1,  phi,  0 ).normalized;
			isoSphere [1] = new Vector3(  1,  phi,  0 ).normalized;
			isoSphere [2] = new Vector3( -1, -phi,  0 ).normalized;
			isoSphere [3] = new Vector3(  1, -phi,  0 ).normalized;
			isoSphere [4] = new Vector3(  0, -1,  phi ).normalized;
			isoSphere [5] = new Vector3(  0,  1,  phi ).normalized;
			isoSphere [6] = new Vector3(  0, -1, -phi ).normalized;
			isoSphere [7] = new Vector3(  0,  1, -phi ).normalized;
			isoSphere [8] = new Vector3(  phi,  0, -1 ).normalized;
			isoSphere [9] = new Vector3(  phi,  0,  1 ).normalized;
			isoSphere [10] = new Vector3( -phi,  0, -1 ).normalized;
			isoSphere [11] = new Vector3( -phi,  0,  1 ).normalized;
		}
	}
	
	// Update is called once per frame
	void Update () {
		
		// Other clients only receive the results through the network view.
		if(!Owner.IsHandledByLocalClient()){ return; }
		
		if(status != Status.Docked){
			switch (status) {
			
			case Status.Starting:
				transform.Translate( Vector3.forward * (dockingSpeed * Time.deltaTime));
				// Squared distances avoid a square root: with straightD 5, the unit deploys once
				// it is 5 units (25 squared) from its slot.
				if((transform.position - carrier.CaUnitSlot(caSlotIndex).position).sqrMagnitude >= straightD*straightD){
					
					CaStatus = Status.Deployed;
				}
				break;
				
			case Status.Deployed:
				actualTimeDeployed += Time.deltaTime;
				
				// CA has been fighting for too long, or has run out amunition
				if(actualTimeDeployed > maxTimeDeployed || 
				   RemainingRange < carrier.Range + 50 || 
				   ((GetAmmunitionFactor() <= 0.4 && HasWeapons()) || GetActualHealthFactor() <= 0.4)){
				
					// Also triggers when RemainingRange falls below carrier.Range + 50, when an
					// armed unit's ammunition factor is 0.4 or less, or when its health factor is
					// 0.4 or less.
					CaStatus = Status.Returning;
					return;
				}
				
				if(attackPattern != AttackPattern.Defence){
					// if something is weird with the target, do nothing else here
					if(ManualAttackTarget == null || 
						ManualAttackTarget != carrier.ParentUnit.ManualAttackTarget){
					
						// Keeps the unit's target in step with the carrier's parent unit; if that
						// unit has no target, the auxiliary heads home.
						if(carrier.ParentUnit.ManualAttackTarget != null){
							SetTarget(carrier.ParentUnit.ManualAttackTarget.networkView.viewID);
						}else{
							CaStatus = Status.Returning;
							return;
						}
					}
				}
				
				switch (attackPattern) {
				
				case AttackPattern.Static:
				default:
					// Static closes in until within MinAttackD, then brakes, then once stopped
					// turns its MainFireDirection onto the target.
					Vector3 targetDistance = ManualAttackTarget.transform.position - transform.position;
					if(targetDistance.sqrMagnitude > MinAttackD*MinAttackD){	
						
						RotateTowards(ManualAttackTarget.transform, Vector3.forward);
 						
						if(movementTarget == null) // Movement may be interruped and this call continues it, if there's no new manualAttackTarget
							setMovementTarget(ManualAttackTarget);
						
						MoveUnit();
					}else if(actualSpeed > 0){
						stopMovement();
					}else{
						RotateTowards(ManualAttackTarget.transform, MainFireDirection);
					}
					break;
					
				case AttackPattern.Defence:
					// The station turns with DefTarget, because the slot offset is rotated by
					// DefTarget's rotation before it is added.
					Vector3 rotatedOffset = carrier.DefTarget.rotation * actualAttackPathOffset;
					Vector3 targetPosition = carrier.DefTarget.position + rotatedOffset - transform.position;
					
					// Farther than 2 units from the station, the engine is on and defence is off;
					// forward motion happens only while RotateTowards returns less than 20.
					if(targetPosition.sqrMagnitude > 2*2){
						if(GetEngineStatus() == false){
							SetEngineStatus(true);
							DefenceActive(false);
						}
						float dist = RotateTowards(carrier.DefTarget.position + rotatedOffset, Vector3.forward);
						if(dist < 20)
							transform.Translate( Vector3.forward * (MaxSpeed * Time.deltaTime));
					}else{
						// Within 2 units, the engine is switched off and defence on. The unit
						// faces according to the formation and creeps toward the station until it
						// is within 0.1 units (0.01 squared).
						if(GetEngineStatus() == true){
							SetEngineStatus(false);
							DefenceActive(true);
						}
						
						if(carrier.DefFormation == MHangar.DefFormations.wall){
							RotateTowards(carrier.DefTarget.rotation);
						}else{
							RotateTowards(carrier.DefTarget.position, Vector3.back);
						}
						
						if(targetPosition.sqrMagnitude > 0.01f){
							transform.position += targetPosition.normalized * (dockingSpeed * Time.deltaTime);
						}
						
					} 
					break;
					
				case AttackPattern.Star:
				case AttackPattern.PassBy:
					Vector3 attackTargetOffset = ((ManualAttackTarget.transform.position + actualAttackPathOffset) - transform.position);
					
					// Radius*Radius*16 is four radii squared: with Radius 5 the threshold is 400,
					// so a waypoint counts as reached within 20 units.
					if(attackTargetOffset.sqrMagnitude > Radius*Radius*16){ // 16 is somewhat smaller than 17=1.25*1.25*MinAttackD*MinAttackD 
						
						// this is a kind of "el cheapo" path-finding <.<
						if(!movementTarget){
							setMovementTarget(ManualAttackTarget);
							CalculateNextAttackPathOffset();
							MovementOffset = actualAttackPathOffset;
						}
						
						RotateTowards(ManualAttackTarget.transform, Vector3.forward);
						MoveUnit();
					}else{
						// Reaching a waypoint advances to the next offset in the pattern.
						CalculateNextAttackPathOffset();
						MovementOffset = actualAttackPathOffset;
					}
					break;
				}
				break;
				
			case Status.Returning:
				// Docking is requested once movementTarget is null.
				if(movementTarget != null){
					RotateTowards(carrier.CaUnitArrivePath[0], Vector3.forward);
					MoveUnit();
				}else{
					CaStatus = Status.Docking;
				}
				break;
				
			case Status.Docking:
				RotateTowards(carrier.CaUnitArrivePath[carrier.CaUnitArrivePath.Length -1], Vector3.forward);
				
				// Each frame covers a fraction dockingSpeed*deltaTime of the remaining offset, so
				// the approach slows as it nears a point. A point counts as reached within 0.5
				// units (0.25 squared), and passing the last one docks the unit.
				Vector3 posOffset = carrier.CaUnitArrivePath[actualDockingPathIndex].position - transform.position;
				transform.position += posOffset * (dockingSpeed * Time.deltaTime);
				
				if(posOffset.sqrMagnitude <= 0.25)
					actualDockingPathIndex ++;
				if(actualDockingPathIndex >= carrier.CaUnitArrivePath.Length)
					CaStatus = Status.Docked;
				break;
			}
		}
	}

	public bool isMoving(){
		// Defence units count as moving whenever they are not Deployed.
		if(attackPattern != AttackPattern.Defence){
			return movementTarget != null;
		}else{
			return (CaStatus != Status.Deployed);
		}
	}

	public void OnCarrierDestroyed(){
		
		// On the owning client, the unit moves to another hangar if FindNewHangar returns one;
		// otherwise it is destroyed across the network.
		if(!Owner.IsHandledByLocalClient()){ return; }
		
		MHangar newHangar = MHangar.FindNewHangar(this);
		if(newHangar != null){
			newHangar.AddForignCaUnit(this);
		}else{
			Network.Destroy(networkView.viewID);
		}
	}

	public void Deploy(){
		CaStatus = Status.Starting;
	}

	public void Recall(){
		CaStatus = Status.Returning;
	}

	public override bool RequestReload(){
		// The reload request is answered by heading home, which takes effect only while Deployed;
		// it always returns true.
		CaStatus = Status.Returning;
		return true;
	}
	
	// this is a fairly simple way to calc a star-path through space.
	// based on an algebraic Icosahedron
	void CalculateNextAttackPathOffset(){
		if(isoSphere == null)
			return;
		
		// Star cycles the index through 0–23. An even index k flies to isoSphere[k/2]*MinAttackD
		// beside the target, and an odd index aims back at the target with zero offset, so the
		// unit alternates out to a vertex and back through the target. PassBy cycles 0–7 and uses
		// only vertices 0–3: index 6 gives isoSphere[3]*MinAttackD, index 7 gives zero.
		actualAttackPathIndex ++;
		if(actualAttackPathIndex < 0)
			actualAttackPathIndex = 0;
			
		switch (attackPattern) {
		case AttackPattern.Defence:
			break;
		case AttackPattern.Static:
			default:
			// Static never cycles: the index stays 0, there is no offset, and the target is
			// refreshed on each call.
			actualAttackPathIndex = 0;
			actualAttackPathOffset = Vector3.zero;
			SetTarget(carrier.ParentUnit.ManualAttackTarget.networkView.viewID);
			SetWeaponsToCheckIn(4);
			break;
			
		case AttackPattern.Star:
			if(actualAttackPathIndex >= isoSphere.Length * 2)
				actualAttackPathIndex = 0;
			
			if(actualAttackPathIndex % 2 == 0){
				actualAttackPathOffset = isoSphere[Mathf.FloorToInt(actualAttackPathIndex/2)] * MinAttackD;
			}else{
				SetTarget(carrier.ParentUnit.ManualAttackTarget.networkView.viewID);
				actualAttackPathOffset = Vector3.zero;
			}
			break;
			
		case AttackPattern.PassBy:
			if(actualAttackPathIndex >= 8)
				actualAttackPathIndex = 0;
				
			if(actualAttackPathIndex % 2 == 0 ){
				
				actualAttackPathOffset = isoSphere[Mathf.FloorToInt(actualAttackPathIndex/2)] * MinAttackD;
			}else{
				SetTarget(carrier.ParentUnit.ManualAttackTarget.networkView.viewID);
				actualAttackPathOffset = Vector3.zero;
			}
			break;
		}
	}

	// this is done via RPC!
	[RPC]
	void MountOnto(NetworkViewID parentNetViewId){
		
		// Resolves the parent from its network view ID, so the same call works on every client.
		Transform parent = NetworkView.Find(parentNetViewId).transform;
		
		transform.parent = parent;
	}
	
	// Aye aye!
	[RPC]
	void Unmount(){
		transform.parent = null;
	}
}
