using UnityEngine;

public class MHangar : Module
{
	/// <summary>
	/// MAX only marks the count; CalculateDefPositions handles just wall and sphere and leaves
	/// defPositions untouched for any other value.
	/// </summary>
	public enum DefFormations {wall,sphere, MAX}
	
	[SerializeField]
	private UnitTemplate[] buildableTemplates;

	[SerializeField]
	private Transform[] caUnitSlots;//defining how many ca-units a player can have
	[SerializeField]
	private Transform[] caUnitArrivePath;//the path a ca-unit transverses when it re-docks

	//two arrays, where slots with a gameobject are unavailable
	private GameObject[] caUnitGOs;
	private CaUnit[] caUnits;
	
	private BetterList<UnitTemplate> buildQueue;
	private float lastTimeBuild = -30;
	
	private bool repeatBuild=false;//Indicete rather the last Unit of the queue should add itself again
	
	[SerializeField]
	private float range;
	
	//--defensive methes/functions--
	
	//When the hangar is docked it consumes additional energy per second
	[SerializeField]
	private float maintenance2Mass = 0.2f;
	[SerializeField]
	private float maintenanceTime=5;
	
	private DefFormations defFormation = DefFormations.wall;
	private Transform defTarget;//the transform cargunits should arrange themselfs defensivly around; Parenttransform by default
	
	//--Arrays to calculate the right offset arround a defense class unit:
	private Vector3[] defPositions;
	[SerializeField]
	private float defArrayUnitXYDistance=12.0f;
	[SerializeField]
	private float defArrayUnitZDistance=6.0f;
	
	//--list of all user owned hangars
	private static BetterList<MHangar> playerHangars;
	//returns an instance of MHangar with enough room for the carrierunit, or null if none is available
	public static MHangar FindNewHangar(CaUnit homeless)
	{
		if(playerHangars == null)//if No hangars have been instntiated this will be empty
		{
			return null;
		}
			
		foreach(MHangar hangar in playerHangars)
		{
			if((homeless.transform.position - hangar.transform.position).sqrMagnitude<=(homeless.RemainingRange*homeless.RemainingRange))
			{
				if(hangar.GetFreeCaUSlot()>=0)
				{
					return hangar;
				}
			}
		}
			
		return null;
	}
	
	//--getters--
	public UnitTemplate[] BuildableTemplates
	{
		get
		{
			return buildableTemplates;
		}
	}
	
	public Transform CaUnitSlot(int index)
	{
		return caUnitSlots[index];
	}
	public int CaUnitSlotCount()
	{
		return caUnitSlots.Length;
	}
	
	public Transform[] CaUnitArrivePath
	{
		get
		{
			return caUnitArrivePath;
		}
	}
	
	public GameObject[] CaUnitGOs
	{
		get{
			return caUnitGOs;
		}
	}
	
	public CaUnit[] CaUnits
	{
		get{
			return caUnits;
		}
	}
	
	public UnitTemplate[] BuildQueue
	{
		get{
			return buildQueue.ToArray();
		}
	}
	
	public bool RepeatBuild
	{
		get{
			return repeatBuild;
		}
		set{
			repeatBuild = value;
		}
	}
	
	public float Range
	{
		get{
			return range;
		}
	}
	
	public float DefArrayUnitDistance
	{
		get{
		return defArrayUnitXYDistance;
		}
	}
	
	public DefFormations DefFormation
	{
		get{
			return defFormation;
		}
		set{
			// Recompute only on a real change. The positions must be rebuilt before the units are
			// told to refresh, or they would read the old formation.
			if(defFormation!=value)
			{
				defFormation = value;	
				
				CalculateDefPositions();	
		
				foreach(CaUnit u in caUnits)
				{
					if(u!=null)
						u.UpdateDefPositionOffset();	
				}
			}
		}
	}
	
	public Transform DefTarget
	{
		get{
			// An unset or destroyed target falls back to the parent unit's transform.
			if(defTarget==null)
			{
				defTarget = ParentUnit.transform;	
			}
			return defTarget;
		}
		
		set{
			defTarget = value;	
		}
	}
	
	public Vector3 GetDefPositionFor(int caSlotIndex)
	{
		// Positions are computed lazily so a call before Start still gets valid offsets.
		if(defPositions==null)
		{
			CalculateDefPositions();	
		}
		
		// Negative slot indices are clamped to the first position.
		if(caSlotIndex < 0)
		{
			caSlotIndex = 0;	
		}
			
		// Slots beyond the 20 positions reuse the pattern, pushed back along z by three z
		// distances per wrap. Example: index 25 with 20 positions and a z distance of 6 gives
		// ringShift 1 and defPositions[5] + (0,0,18).
		if(caSlotIndex >= defPositions.Length)
		{
			int ringShift = Mathf.FloorToInt(caSlotIndex/defPositions.Length);
			
			return defPositions[caSlotIndex-ringShift*defPositions.Length] + (new Vector3(0.0f,0.0f,ringShift*defArrayUnitZDistance*3)); 
		}
		else
		{
			return defPositions[caSlotIndex];	
		}
	}
	//--unity functions--
	private void Start()
	{
		base.Start();
		
		// Destroy is deferred, so the rest of Start still runs for foreign hangars. That is why
		// the registration below repeats the ownership test.
		if(!ParentUnit.Owner.IsHandledByLocalClient())
		{
			Destroy(this);//only instantiate local hangars on all clients
		}
		
		caUnitGOs = new GameObject[caUnitSlots.Length];
		caUnits = new CaUnit[caUnitSlots.Length];
		buildQueue = new BetterList<UnitTemplate>();
		
		DefTarget = ParentUnit.transform;
		// CalculateDefPositions writes exactly indices 0 to 19, so the array must hold at least 20
		// entries.
		defPositions = new Vector3[20];//Allocate the positions assuming all slots will be taken, if so we wouldn't structers them anyway
		CalculateDefPositions();
		
		//Only store locals hangars:
		//This is used on refuel and repair, where client authority should be REAL LOCAL
		//This is used to find new hangars for Carrier docking
		if(playerHangars == null)
		{
			playerHangars = new BetterList<MHangar>();
		}
		if(ParentUnit.Owner.IsHandledByLocalClient())
		{
			playerHangars.Add(this);	
		}
	}
	
	private void Update () 
	{
		if(buildQueue.size>0)//build while queue isn't empty
		{		
			//check for freeslots and whether the buildtime has been met
			if(lastTimeBuild + buildQueue[0].GetCombinedBuildTime() <= Time.time)
			{
				// The timer is reset on every attempt, so a full hangar waits another whole build
				// time of the head template before it checks again.
				lastTimeBuild = Time.time;//every time a building attempt occurs the time has to be reset
				
				int freeSlot = GetFreeCaUSlot();
				 
				if(freeSlot>=0)
				{
					//consume the mass required for building the carrier
					MCargo.CargoBox[] buildCost = MCargo.Negate (buildQueue[0].GetUnitBuildCost());
					// Negate turns the cost into a withdrawal; CargoCheck tests it before anything
					// is taken, so a failed check leaves the cargo unchanged.
					if(ParentUnit.CargoCheck(buildCost))
					{
						
						ParentUnit.CargoTransfer(buildCost);
						
						//get an instance of the carrierunit
						caUnitGOs[freeSlot] = buildQueue[0].GetAssembledGlobalUnit(caUnitSlots[freeSlot], ParentUnit.Owner.ID);

						//Append to units
						caUnits[freeSlot] = caUnitGOs[freeSlot].GetComponent<CaUnit>();
						//---add some carrier specific values---

						caUnits[freeSlot].Carrier = this;
						caUnits[freeSlot].CaSlotIndex = freeSlot;
						
						//finally mount the unit onto it's carrier
						caUnits[freeSlot].networkView.RPC ("MountOnto", RPCMode.AllBuffered, ParentUnit.networkView.viewID);//RPC
						caUnits[freeSlot].CaStatus = CaUnit.Status.Docked;
						
						
						// The copy is appended before the head is removed, so a repeating queue
						// never becomes empty.
						if(repeatBuild && buildQueue.size == 1)//the last unit of the queue adds itself again
							buildQueue.Add(buildQueue[0]);
						buildQueue.RemoveAt(0);
					}
					else
					{
						//Message Low Mass
						MCargo.CargoBox[] muchNeedMass = MCargo.Negate(buildCost);
						ParentUnit.Owner.MessageHandler("IGSM-BuildNMass|"+ParentUnit.unitName+"|"+ MCargo.GoodsToString(muchNeedMass,"\n  "),ParentUnit,muchNeedMass);
						lastTimeBuild = Time.time;//Delay the checking process
					}
				}
			}	
		}
		else
		{
			// While the queue is empty the timer follows the clock, so a newly queued unit always
			// waits its full build time.
			lastTimeBuild = Time.time;//a typcial here is: __60 sec__ __*start*__ _20 sec units is built until here_ -40 sec_ wait until buildtime has been passed _20 sec queue was empty_ =0
		}
	}

	private void OnDestroy()// called when the parent unit is destroyed
	{
		// If ParentUnit is already gone, as after a disconnect, the cleanup below still runs.
		if(ParentUnit && !ParentUnit.Owner.IsHandledByLocalClient())//return if client is no owner, check if parentUnit still exists due to diconnects
		{
			return;
		}
		
		playerHangars.Remove(this);
		
		ClearCaUnitQueue();
		
		if(caUnitGOs!=null)
		{
			foreach(CaUnit u in caUnits)
			{
				if(u!=null)
				{
					//Call the unit has to know that it's carrier has been destroyed and act accourdingly
					if(u.CaStatus == CaUnit.Status.Deployed || u.CaStatus == CaUnit.Status.Returning)
					{
						u.OnCarrierDestroyed();
					}
					else
					{
						//It's docked but can have holes in it, which means a kind of derelict is there
						//Destroy this object, where owner is
						Network.Destroy(u.networkView.viewID);
					}
				}
			}	
		}
	}
	
	//--public functions--
	//searches for the next free slot and returns the index, -1 if none is found
	private int GetFreeCaUSlot()
	{
		// Returns the lowest free index. Occupancy is read from caUnitGOs, and a destroyed
		// GameObject compares equal to null, so its slot counts as free.
		for(int i = 0; i<caUnitGOs.Length;i++)
		{
			if(caUnitGOs[i] == null)
			{
				return i;
			}
		}
		return -1;
	}
	
	//assigns a unit that has arrived at it's homebase
	public void AddForignCaUnit(CaUnit homeless)
	{
		int freeSlot = GetFreeCaUSlot();
				 
		if(freeSlot>=0)
		{			
			//get an instance of the carrierunit
			caUnitGOs[freeSlot] = homeless.gameObject;

			//Append to units
			caUnits[freeSlot] = homeless;
			//---add some carrier specific values---

			caUnits[freeSlot].Carrier = this;
			caUnits[freeSlot].CaSlotIndex = freeSlot;
			// Returning, not Docked: the unit still has to fly in and dock.
			caUnits[freeSlot].CaStatus = CaUnit.Status.Returning;
		}
		else
		{
			//Don't have any other option to dispose than destroying the unit
			Network.Destroy(homeless.gameObject);
		}
	}
	
	public void QueueCaUnit(int templateIndex)
	{
		// Out-of-range indices are ignored without a message.
		if(templateIndex<0 || templateIndex>= buildableTemplates.Length)
		{
			return;
		}
		buildQueue.Add(buildableTemplates[templateIndex]);
	}
	
	public int QueuedCaUnitsOf(int templateIndex)
	{
		int sum = 0;
		
		for(int i = 0;i<buildQueue.size;i++)
		{
			// Templates are matched by reference. templateIndex must be a valid index into
			// buildableTemplates.
			if(buildQueue[i]==buildableTemplates[templateIndex])
			{
				sum++;	
			}
		}
		
		return sum;
	}
	
	public void ClearCaUnitQueue()
	{
		buildQueue.Clear();
	}
	
	public void RemoveLastQueuedOf(int templateIndex)
	{
		for(int i = buildQueue.size-1;i>=0;i--)
		{
			
			if(buildQueue[i]==buildableTemplates[templateIndex])
			{
				// Removing the head resets the build timer, so the next head starts its full build
				// time.
				if(i==0)
				{
					lastTimeBuild = Time.time;
				}
				buildQueue.RemoveAt(i);
				return;
			}
		}
	}
	
	public void DeployCaUnit(int index)
	{
		if(caUnits[index]!=null)
		{			
			caUnits[index].Deploy();
			//set autodeploy to be true
			caUnits[index].AutoDeploy= true;
		}	
	}
	
	public void DeployCaUnit(int index, float t)
	{
		if(caUnits[index]!=null)
		{			
			// The delayed deploy leaves AutoDeploy as it was.
			caUnits[index].Invoke("Deploy",t);
		}	
	}
	
	public void DeployCaUnits()
	{
		for(int i = 0;i<caUnits.Length;i++)
		{
			// Empty slots are included; DeployCaUnit skips them.
			DeployCaUnit(i);
		}
	}
	
	public void RecallCaUnit(int index)
	{
		if(caUnits[index]!=null)
		{			
			caUnits[index].Recall();
			caUnits[index].AutoDeploy = false;
		}	
	}
	
	public void RecallCaUnits()
	{
		for(int i = 0;i<caUnits.Length;i++)
		{
			RecallCaUnit(i);
		}
	}
	
	public void OnCaUnitDocked(int index)
	{
		//check for action-points left on the main unit
		if(ParentUnit.ActualEnergy <=10){
			ParentUnit.Owner.MessageHandler("IGSM-MainNEnergy|"+ParentUnit.unitName,ParentUnit,null);
			return;	
		}
		//remove some action points
		//the longer a units has been deployed the more it cost
		ParentUnit.ActualEnergy -= 10 + caUnits[index].ActualTimeDeployed * 0.5f;
			
		//reastablish it's full energy
		caUnits[index].ActualEnergy = caUnits[index].MaxEnergy;
		
		//Mass required: first things first: damaged hull
			int massRequired = Mathf.CeilToInt((caUnits[index].MaxHealth-caUnits[index].ActualHealth)*maintenance2Mass);
		//damage to the range
			massRequired += Mathf.CeilToInt((caUnits[index].MaxRange-caUnits[index].RemainingRange)*0.05f*maintenance2Mass);
		//also recharge the weapons and reload the drones
			massRequired += caUnits[index].GetMassToReload();
			//no failsafes beneath here!
			
			MCargo.CargoBox[] send = MCargo.GoodsOf(MCargo.CargoType.Stemmater,-massRequired);
			
			// Maintenance is all or nothing. Without enough mass the unit is neither repaired,
			// refuelled nor reloaded, yet its energy was already refilled above.
			if(ParentUnit.CargoCheck(send))
			{
				caUnits[index].ActualHealth = caUnits[index].MaxHealth;
				caUnits[index].RemainingRange = caUnits[index].MaxRange;
				caUnits[index].ReloadWeapons();

				ParentUnit.CargoTransfer(send);
			}
			else
			{
				//Could not appropiate enough mass for maintaining the Cargo units
				ParentUnit.Owner.MessageHandler("IGSM-MainNMass|"+ParentUnit.unitName, ParentUnit, MCargo.Negate(send));
			}	

		// Redeploy depends only on the energy check; it happens even if maintenance was not paid
		// for.
		if(caUnits[index].AutoDeploy)
		{
			//if mainunit has a target or cargounit is set to defence pattern, deploy within (maintenanceTime) seconds 
			if(ParentUnit.ManualAttackTarget!=null || caUnits[index].CaUAttackPattern == CaUnit.AttackPattern.Defence)
			{	
				DeployCaUnit(index,maintenanceTime);
			}
		}
	}
	
	public bool HasDefenders()//defined as cargounits with a defense attack attern
	{
		foreach(CaUnit u in caUnits)
		{
			if(u!=null && u.CaUAttackPattern ==CaUnit.AttackPattern.Defence)
			{
				return true;
			}
		}
		return false;
	}
	
	//fills defPositions with vectors relative to parent, where caUnits take optimal defensive positions
	private void CalculateDefPositions()
	{
		if(defPositions == null)
		{
			defPositions = new Vector3[20];	
		}
		
		float xHalf = defArrayUnitXYDistance/2;
		// All offsets are relative to the parent, starting at three times its radius.
		float parentRadius = ParentUnit.Radius*3.0f;
			
		// Wall: three depth layers at parentRadius minus, plus and exactly the z distance, laid
		// out in a grid of XY distance steps.
		if(defFormation == DefFormations.wall)
		{
			//structure on tree levels
			defPositions[0]= new Vector3(-xHalf,0, parentRadius - defArrayUnitZDistance);
			defPositions[1]= new Vector3(xHalf,0, parentRadius - defArrayUnitZDistance);
			
			defPositions[2]= new Vector3(-xHalf,0, parentRadius);
			defPositions[3]= new Vector3(xHalf,0, parentRadius);
			
			defPositions[4]= new Vector3(-xHalf,defArrayUnitXYDistance, parentRadius);
			defPositions[5]= new Vector3(xHalf,defArrayUnitXYDistance,parentRadius);
			
			defPositions[6]= new Vector3(-xHalf,-defArrayUnitXYDistance,parentRadius);
			defPositions[7]= new Vector3(xHalf,-defArrayUnitXYDistance,parentRadius);
			
			defPositions[8]= new Vector3(-defArrayUnitXYDistance-xHalf,defArrayUnitXYDistance,parentRadius);
			defPositions[9]= new Vector3(defArrayUnitXYDistance+xHalf,defArrayUnitXYDistance,parentRadius);
			
			defPositions[10]= new Vector3(-defArrayUnitXYDistance-xHalf,-defArrayUnitXYDistance, parentRadius);
			defPositions[11]= new Vector3(defArrayUnitXYDistance+xHalf,-defArrayUnitXYDistance,parentRadius);
			
			defPositions[12]= new Vector3(-defArrayUnitXYDistance-xHalf,0,parentRadius);
			defPositions[13]= new Vector3(defArrayUnitXYDistance+xHalf,0,parentRadius);
			
			defPositions[14]= new Vector3(0,-xHalf, parentRadius+defArrayUnitZDistance);
			defPositions[15]= new Vector3(0,xHalf,parentRadius+defArrayUnitZDistance);
			
			defPositions[16]= new Vector3(-defArrayUnitXYDistance,-xHalf,parentRadius+defArrayUnitZDistance);
			defPositions[17]= new Vector3(-defArrayUnitXYDistance,xHalf,parentRadius+defArrayUnitZDistance);
			
			defPositions[18]= new Vector3(defArrayUnitXYDistance,-xHalf,parentRadius+defArrayUnitZDistance);
			defPositions[19]= new Vector3(defArrayUnitXYDistance,xHalf,parentRadius+defArrayUnitZDistance);

		}
		else if(defFormation == DefFormations.sphere)
		{
			// The twelve points (±1,±phi,0) and their cyclic permutations are the vertices of an
			// icosahedron, normalised to unit length.
			float phi = (1.0f + Mathf.Sqrt(5.0f))/2.0f;//the golden ratio
			//first ring
			//scale the normalized values by the given distances
			defPositions[0]=((new Vector3(-1,phi,0)).normalized);
			defPositions[1]=((new Vector3(1,phi,0)).normalized);
			defPositions[2]=((new Vector3(-1,-phi,0)).normalized);
			defPositions[3]=((new Vector3(1,-phi,0)).normalized);
			defPositions[4]=((new Vector3(0,-1,phi)).normalized);
			defPositions[5]=((new Vector3(0,1,phi)).normalized);
			defPositions[6]=((new Vector3(0,-1,-phi)).normalized);
			defPositions[7]=((new Vector3(0,1,-phi)).normalized);
			defPositions[8]=((new Vector3(phi,0,-1)).normalized);
			defPositions[9]=((new Vector3(phi,0,1)).normalized);
			defPositions[10]=((new Vector3(-phi,0,-1)).normalized);
			defPositions[11]=((new Vector3(-phi,0,1)).normalized);
		
			//second ring: calculate middle spherepoint
			defPositions[12] = UnitGroup.GetMiddleSpherepoint(defPositions[7],defPositions[10]);
			defPositions[13] = UnitGroup.GetMiddleSpherepoint(defPositions[6],defPositions[10]);
			defPositions[14] = UnitGroup.GetMiddleSpherepoint(defPositions[7],defPositions[8]);
			defPositions[15] = UnitGroup.GetMiddleSpherepoint(defPositions[6],defPositions[8]);
			defPositions[16] = UnitGroup.GetMiddleSpherepoint(defPositions[5],defPositions[11]);
			defPositions[17] = UnitGroup.GetMiddleSpherepoint(defPositions[4],defPositions[11]);
			defPositions[18] = UnitGroup.GetMiddleSpherepoint(defPositions[5],defPositions[9]);
			defPositions[19] = UnitGroup.GetMiddleSpherepoint(defPositions[4],defPositions[9]);
			
			// Scales the ring so that neighbouring vertices 0 and 1 are 1.5 XY distances apart.
			// Their unit distance is about 1.051, so an XY distance of 12 gives 18 / 1.051 ≈ 17.1.
			float firstRingDistance = (defArrayUnitXYDistance*1.5f)/(defPositions[0]-defPositions[1]).magnitude;
			
			int i = 0;
			
			for(;i<12;i++)
			{
				defPositions[i]*=firstRingDistance;
			}
			
			// i carries on from 12, so only the eight second-ring points get the extra z distance.
			for(;i<defPositions.Length;i++)
			{
				defPositions[i]*=firstRingDistance+defArrayUnitZDistance;
			}
		}
	}
}
