using UnityEngine;

// deprecated, see FighterSquadron
public class Drone : GamePiece{

	[SerializeField]
	private float speed = 40;	
	[SerializeField]
	private float straightD = 15;
	[SerializeField]
	private MCargo.CargoBox[] buildCost;

	private float distance;

	[SerializeField]
	private GameObject explosionPrefab;
	
	private Status status;
	/// <summary>
	/// flyToTarget leads to dockingToTarget or processingTask. flyToHost leads to dockingToHost,
	/// then idle.
	/// </summary>
	public enum Status {idle, flyToTarget, flyToHost, processingTask, dockingToTarget, dockingToHost};
	
	// This is the "battle" target, everytime we fly somewhere to attack something
	private Unit target;
	// The Unit the drone comes from and will be back to
	private DroneModule host;
	// The Drone will stay where it is supposed to dock when it is back home.
	private Transform dockPosition;
	// Where shall the drone fly to....doesn't always have to be the current target when you ask me!!! Radical!
	private Transform mvtTarget;

	public MCargo.CargoBox[] BuildCost {
		get{
			
			return MCargo.GetGoodsCopy(buildCost);
		}
	}

	public Status GetStatus(){
		return status;
	}

	public Unit Target {
		get {
			return target;
		}
		// A null target only clears the field. A non-null target detaches the drone and starts the
		// flight, using DroneArrivePoint when the target has one.
		set {
			target = value;
			if(target == null) return;
			
			status = Status.flyToTarget;
			transform.parent = null;
			networkView.RPC("Unmount", RPCMode.Others);
			if(target.DroneArrivePoint != null){
				mvtTarget = target.DroneArrivePoint;
			}else{
				mvtTarget = target.transform;
			}
			// Sent to All, so the local engine effect switches too.
			networkView.RPC("DroneEngineRunning", RPCMode.All, true);
		}
	}

	public DroneModule Host {
		get {
			return host;
		}
		set {
			if(value == null) return;
			
			host = value;
		}
	}

	public Transform DockPosition {
		get {
			return dockPosition;
		}
		set {
			dockPosition = value;
		}
	}

	/// <summary>
	/// Hides the base Owner. Setting it also initialises fog and sends the player ID, buffered, to
	/// other clients.
	/// </summary>
	public new AFPlayer Owner {
		get {
			return owner;
		}
		set {
			owner = value;
			
			Transform scanner = transform.FindChild("ScannerTarget");
			if(scanner == null){ Debug.Log("No ScannerTarget for:"+ gameObject.name); }
			if(fowSubject != null)
				fowSubject.InitVisibility();
			else{
				Debug.Log("No FogOfWarSubject for:"+ gameObject.name);
			}
			
			networkView.RPC("SyncDOwner", RPCMode.OthersBuffered, value.ID);
		}
	}

	// Sync via RPC!
	[RPC]
	void SyncDOwner(int afPlayerId){
		// The receiving side resolves the owner by ID and looks for the fog subject on the
		// ScannerTarget child.
		owner = NetworkMaster.Instance.GetAfPlayer(afPlayerId);
		if(owner == null){
			Debug.Log("PlayerId:"+ afPlayerId +" invalid!");
			return;
		}
		
		Transform scanner = transform.FindChild("ScannerTarget");
		if(scanner == null){ Debug.Log("No ScannerTarget for:"+ gameObject.name); }
		FogOfWarSubject fow = scanner != null ? scanner.GetComponent<FogOfWarSubject>() : null;
		if(fow != null)
			fow.InitVisibility();
		else{
			Debug.Log("No FogOfWarSubject for:"+ gameObject.name);
		}
	}

	private bool alive = true;

	public bool Alive{
		get{
			return alive;
		}
	}

	public void ShallDie(){
		alive = false;
	}
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
		if(!Owner.IsHandledByLocalClient()){ return; }
		
		// if the target suddenly became invalid, returning home will cancel the attacking order
		if(status == Status.flyToTarget && mvtTarget == null){
			ReturnToHost();
		}
		
		if(mvtTarget){
			
			Vector3 toTarget = mvtTarget.position - transform.position;
			// Fly there!
			if(distance >= straightD){
				transform.rotation = Quaternion.LookRotation(toTarget);
			}
			
			// Our speed times deltaTime! YEAH!!!!
			Vector3 move = Vector3.forward * speed * Time.deltaTime;
			
			transform.Translate(move);
			distance += move.magnitude;
			
			float dist = toTarget.magnitude;
			if(status == Status.flyToTarget){
				// Are we there?
				if(dist < Radius + (target.DroneArrivePoint == null ? target.Radius : 0)  ){

					//Invalidate to next "frame"
					mvtTarget = null;
					distance = 0;

					networkView.RPC("MountOnto", RPCMode.Others, target.networkView.viewID);
					transform.parent = target.transform;
					
					if(target.DroneArrivePoint != null){ 
						status = Status.dockingToTarget;
					}else{
						status = Status.processingTask;
						host.OnDroneAtTarget(this);
					}
					networkView.RPC("DroneEngineRunning", RPCMode.All, false);
				}
			}
			
			if(status == Status.flyToHost){
				// Are we there?
				if(dist < Radius){
					
					networkView.RPC("MountOnto", RPCMode.Others, host.ParentUnit.networkView.viewID);
					transform.parent = host.transform;
					
					status = Status.dockingToHost;
					mvtTarget = null;
					distance = 0;
					
					networkView.RPC("DroneEngineRunning", RPCMode.All, false);
				}
			}
		}
		
		if(status == Status.dockingToTarget){
			Vector3 dockOffset = target.DroneSlot.position - transform.position;
			// 0.04 squared means within 0.2 units of the slot.
			if(dockOffset.sqrMagnitude > 0.04f){
				
				// Covers half of the remaining offset per second. Rotation turns at 60 degrees per
				// second and snaps once within 0.2 degrees.
				transform.position = transform.position + dockOffset * (Time.deltaTime * 0.5f);
				float angle = Quaternion.Angle( target.DroneSlot.rotation, transform.rotation);
				if(angle > 0.2f)
					transform.rotation = Quaternion.RotateTowards(transform.rotation, target.DroneSlot.rotation, 60 *Time.deltaTime);
				else if(angle > 0f)
					transform.rotation = target.DroneSlot.rotation;
			}else{
				status = Status.processingTask;
				host.OnDroneAtTarget(this);
			}
		}
		
		if(status == Status.dockingToHost){
			Vector3 dockOffset = DockPosition.position - transform.position;
			if(dockOffset.sqrMagnitude > 0.04f){
				transform.position = transform.position + dockOffset * (Time.deltaTime * 0.8f);
				float angle = Quaternion.Angle( DockPosition.rotation, transform.rotation);
				if(angle > 0.2f)
					transform.rotation = Quaternion.RotateTowards(transform.rotation, DockPosition.rotation, 60 *Time.deltaTime);
				else if(angle > 0.2f)
					transform.rotation = DockPosition.rotation;
			}else{
				status = Status.idle;
				host.OnDroneReturned(this);
			}
		}
	}

	void OnDestroy(){

		// Only the owning client removes the buffered RPCs of this view.
		if(Owner.IsHandledByLocalClient()){
			Network.RemoveRPCs(networkView.viewID);
		}

		// Is there an explosion prefab defined?
		// Then create one and ensure it will be destroyed as well.
		if(explosionPrefab != null && !Application.isLoadingLevel){
			GameObject expl = Instantiate(explosionPrefab, transform.position, transform.rotation) as GameObject;
			expl.particleSystem.Play();
			Destroy(expl, expl.particleSystem.duration);
		}
		
		if(host != null)
			host.OnDroneDestroyed(this);
	}
	
	//if you quit the game, we don't want to see a mass explosion!
	//except of memory-overload jeez
	public void silentDestruction(){
		// With the prefab cleared, OnDestroy spawns nothing.
		explosionPrefab = null;
	}
	
	void OnApplicationQuit(){
		silentDestruction();
	}

	public void ReturnToHost(){
		
		//turn "backwards", but not when we're actually docking at a slot here
		if(target != null && target.DroneArrivePoint == null )
			transform.rotation = Quaternion.LookRotation(transform.position - DockPosition.position);
		
		target = null;
		
		transform.parent = null;
		networkView.RPC("Unmount", RPCMode.Others);
		
		status = Status.flyToHost;
		mvtTarget = host.DroneArrivePoint;
		
		// turn engines on
		networkView.RPC("DroneEngineRunning", RPCMode.All, true);
	}
	
	// activeates the fxBackFire
	// runs through all network players!
	[RPC]
	void DroneEngineRunning(bool engineStatus){
		// Drones without a particle system ignore engine changes.
		if(particleSystem == null)
			return; 

		
		if(engineStatus == true)
			particleSystem.Play();
		else
			particleSystem.Stop();
	}

	// this is done via RPC!
	[RPC]
	void MountOnto(NetworkViewID parentNetViewId){
		
		Transform parent = NetworkView.Find(parentNetViewId).transform;
		
		transform.parent = parent;
	}
	
	// Aye aye!
	[RPC]
	void Unmount(){
		transform.parent = null;
	}
}
