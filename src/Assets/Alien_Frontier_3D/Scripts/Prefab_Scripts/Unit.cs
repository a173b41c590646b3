using UnityEngine;
using System.Collections.Generic;
using System;

public class Unit : GamePiece {

	#region members
		
	public enum UnitCategorys {Unit, Station, Platform, Phantom, CaUnit}

	public enum AttackModes {holdFire, holdPosition, followTarget, maxHashCode}

	public enum RouteStatus {idle, runing, paused}

	/*Types |
	 * 0 Motherships								// can build units and stations
	 * 1 carriers (freigther)						// can hold units, miners and stations
	 * 2 miner										// colecting resources
	 * 3 shipyard (builds ships)
	 * 4 Constructor (builds Building )
	 * 5 Outpost (builds outpost)
	 * 6 support station	 (builds support modules)
	 * 7 industrial station  (builds industrial modules builds fighter(carriers) )
	 * 8 defense station	 (builds defence modules, boost station defense, builds fighter(scout and bomber) )
	 * 9 commercial station  (industrial and defense modules, market place)
	 * 10 bomber
	 * 11 fighter
	 * 12 shuttle (transport) 
	 * 13 drohn platform
	 * 14 heavy freighter	(for capital ships)
	 * 15 capital ship type 1 (battle ship)
	 * 16 capital ship type 2 (Carrier)
	 * 17 capital ship type 3 (destroyer)
	 * 18 capitel ship type 4 (battle cruiser)
	 * 
	 * supply
	 * scout
	 * battleunit
	*/
	public enum UnitTypes{Mothership, Freighter, Miner, Shipyard, Constructor, Outpost, Support, Industry, Defense, Commercial, Bomber, Fighter, Shuttle, DronePlatform, HeavyFreighter, Battleship, Carrier, Destroyer, BattleCruiser, Supply, Scout, Battleunit};

	private static PlayerMaterial playerMaterialKeeper;
	public string unitName;
	[SerializeField]
	private string unitClass;
	private UnitTypes unitType;
	[SerializeField]
	private UnitCategorys unitCategory;
	[SerializeField]
	private float buildTime = 2f;
	[SerializeField]
	private MCargo.CargoBox[] buildCost = null;
	[SerializeField]
	private BuildCondition buildCondition = null;
	private BuildCondition[] buildConditionsMeet = null;
	private FormationPosition.Roles formationRole;
	private UnitGroup uGroup;
	[SerializeField]
	private int PlayerMatIndex = 0;
	[SerializeField]
	private GameObject firePrefab = null;
	private GameObject fireObj = null;

	public Transform[] engineSlots = null;
	protected GameObject[] engineObjs = null;
	[SerializeField]
	private bool staticModules = false;
	public Transform[] moduleSlots;														
	protected Module[] modules = null;
	public Transform[] weaponSlots;
	protected Weapon[] weapons = null;
	[SerializeField]
	private Transform droneSlot = null;
	[SerializeField]
	private Transform droneArrivePoint;
	[SerializeField]
	private GameObject explosion = null;
	
	private int mainFireDirectionIndex = 0;
	private float lastTimeHit = 0;
	[SerializeField]
	private float maxHealth = 100;
	private float actualHealth = 100;
	private float actualHealthLastSynced = 100;
	[SerializeField]
	private int armour = 2;
	[SerializeField]
	private Vector3[] mainFireDirection = new Vector3[1]{Vector3.forward};
	[SerializeField]
	private float maxEnergy = 1000;
	[SerializeField]
	private float energyUsagePerSecound = 1.6F;
	private float actualEnergy = 1000;
	
	private AttackModes attackMode = AttackModes.followTarget;

	[SerializeField]
	private float maxSpeed = 0;
	private float maxSpeedOriginal;
	protected float actualSpeed = 0;
	[SerializeField]
	private float acceleration = 0;
	private float movementFactor = 1f;
	public float TurnSpeed = 30f;
	[SerializeField]
	private float fuelPer1k = 1f;
	[SerializeField]
	private float maxRange;
	private float remainingRange;
	protected Vector3 movementOffset = Vector3.zero;
	private Vector3 movementOffsetRot = Vector3.zero;
	protected Vector3 idleOrientation = Vector3.zero;
	
	protected GamePiece movementTarget;
	protected List<RouteItem> routeTargets;
	protected bool routeRepeating = false;
	private float routePositionWaitTime = 1;
	protected RouteStatus routeStatus = RouteStatus.idle;
	public RouteItem[] debugRouteItems;
	#endregion
	
	protected Quaternion targetRotation = Quaternion.identity;

	private float lastTimeRefuelCalled = -30f;
	private float lastTimeRepairCalled = -30f;
	private float lastTimeReloadCalled = -30f;
	private float lastTimeEneryCalled = -30f;

	public MCargo.CargoBox[] BuildCost
	{
		get
		{
			List<MCargo.CargoBox> buildCostWithModules = new List<MCargo.CargoBox>();
			buildCostWithModules.AddRange(MCargo.GetGoodsCopy(buildCost));
			if(modules != null)
			{
				for(uint i=0; i < modules.Length; i++)
				{
					if(modules[i] != null)
					{
						buildCostWithModules.AddRange(modules[i].BuildCost);
					}
				}
			}
			if(weapons != null)
			{
				for(uint i=0; i < weapons.Length; i++)
				{
					if(weapons[i] != null)
					{
						buildCostWithModules.AddRange(weapons[i].BuildCost);
					}
				}
			}
			return MCargo.OneBoxPerType(buildCostWithModules.ToArray());
		}
	}
	public float BuildTime { get { return buildTime; } }
	
	public BuildCondition GetBuildCondition()
	{
		return buildCondition;
	}
	
	public FormationPosition.Roles FormationRole { get { return formationRole; } }
	
	public UnitGroup Group {
		get { return uGroup;}
		set {uGroup = value; uGroupFPosIndex = -1;}
	}
	
	public void ResetFormationPosition()
	{
		uGroupFPosIndex = -1;
	}
	
	private int uGroupFPosIndex = -1;
	private int UGroupFPosIndex
	{
		get
		{
	if(uGroup == null)
			return -1;
			
	if(formationRole == FormationPosition.Roles.unmoveable)
			return -1;
			
		if(uGroupFPosIndex < 0)
		{
			uGroupFPosIndex = uGroup.FormationPositionIndexOf(this);
		}
		if(Attacking())
		{
				return uGroupFPosIndex;
		}
			else
			{
			//Only update the fPosIndex
				uGroupFPosIndex = uGroup.FormationPositionIndexOf(this);
			return uGroupFPosIndex;
		}
		}
	}
	
	public bool StaticModules { get { return staticModules; } }
	
	public Transform DroneSlot { get { return droneSlot; } }
	public Transform DroneArrivePoint { get { return droneArrivePoint; } }

	public float MaxHealth { get { return maxHealth; } }
	public float ActualHealth {
		get { return actualHealth; }
		set {
			actualHealth = Mathf.Clamp(value, 0, maxHealth);
			UpdateFire();
		}
	}

	public float GetActualHealthFactor() { return actualHealth/maxHealth; }
	public int Armour { get { return armour; } }
	public Vector3 MainFireDirection { get { return mainFireDirection[mainFireDirectionIndex]; } }
	
	public void SwitchBroadside()
	{
		mainFireDirectionIndex++;
		if(mainFireDirectionIndex >= mainFireDirection.Length)
			mainFireDirectionIndex = 0;
	}

	public float MaxEnergy { get { return maxEnergy; } }
	public float EnergyUsagePerSecound { get { return energyUsagePerSecound; } }
	public float ActualEnergy {
		get { return actualEnergy; }
		set { actualEnergy = Mathf.Clamp(value, 0, maxEnergy); }
	}

	public float GetActualEnergyFactor() { return (actualEnergy/maxEnergy); }

	public bool IsOperational()
	{
		return (actualEnergy > 0 || maxEnergy == 0);
	}

	public AttackModes AttackMode
	{
		get{ return attackMode;}
		set{ attackMode = value;}
	}

	public float MaxSpeed
	{
		get{ return maxSpeed;}
		set 
		{
			if(value != -1)
			{
				maxSpeed = Mathf.Clamp(value, 0, 50);
			}
			else
			{
				maxSpeed = maxSpeedOriginal;
			}
		}
	}
	public void restoreMaxSpeed() { maxSpeed = maxSpeedOriginal; }

	public float MovementFactor
	{
		get{ return movementFactor;}
		set{ movementFactor = Mathf.Clamp(value, 0.01f, 1);}
	}

	public bool CanMove() { return (maxSpeedOriginal > 0); }

	public float Acceleration { get { return acceleration; } }

	public float MaxRange { get { return maxRange; } }

	public float RemainingRange
	{ 
		get { return remainingRange;}
		set { remainingRange = Mathf.Clamp(value, 0, maxRange);}
	}

	public float GetRemainingRangeFactor()
	{ 
		return remainingRange/maxRange;
	}
	public float FuelToRange { get { return fuelPer1k/1000; } }
	

	public Vector3 MovementOffset
	{
		get { return movementOffsetRot; }
		set 
		{
			movementOffset = value;
			if(movementTarget != null)
				movementOffsetRot = movementTarget.transform.rotation * movementOffset;
			else
				movementOffsetRot = movementOffset;
		}
	}
	
	public Vector3 IdleOrientation
	{
		get { return idleOrientation; }
		set { idleOrientation = value;}
	}


	private bool isDestroyed = false;
	private bool isDisabled = false;
	public bool IsDisabled
	{
		get {return isDisabled;}
		set {isDisabled = value;}
	}
	public void DisableUnit(float duration)
	{
		isDisabled = true;
		routeWaitingSince = Time.time;
		routePointWaitingUntil = routeWaitingSince + duration;
		Invoke("EnableUnit", duration);
	}
	public void EnableUnit()
	{
		isDisabled = false;
	}

	
	/************************
	 * Basics
	 * *********************/

	public string[] GetStats(string templateName) //for Unit Template
	{
		if(templateName == string.Empty)
		{
			templateName = gameObject.name;
		}
		string[] stats = new string[11];
		stats[0] = "";
		stats[1] = templateName;
		stats[2] = "UnitT-"+unitType.ToString();
		stats[3] = "UnitC-"+GetUnitClass();
		stats[4] = formationRole.ToString();
		stats[5] = ((int)MaxHealth).ToString();
		stats[6] = Armour.ToString();
		stats[7] =	((int)MaxEnergy).ToString();
		stats[8] =	((int)MaxRange).ToString();
		stats[9] =	((int)MaxSpeed).ToString();
		stats[10] =	((int)TurnSpeed).ToString();
		return stats;		
	}
	
	protected void Awake () 
	{
		base.Awake ();
		isTowable = true;

		actualHealth = maxHealth;
		actualHealthLastSynced = maxHealth;
		
		actualEnergy = maxEnergy;
		
		routeRepeating = false;
		
		unitName = unitClass;
		maxSpeedOriginal = maxSpeed;
		remainingRange = maxRange;
		
		if(mainFireDirection == null)
			mainFireDirection = new Vector3[1]{Vector3.forward};
		if(mainFireDirection.Length == 0)
			mainFireDirection = new Vector3[1]{Vector3.forward};
		for(int i=0; i < mainFireDirection.Length; i++)
			mainFireDirection[i] = mainFireDirection[i].normalized;
		
		routeTargets = new List<RouteItem>();

		if(playerMaterialKeeper == null)
		{
			playerMaterialKeeper = (PlayerMaterial)FindObjectOfType(typeof(PlayerMaterial));
		}

		Transform scannerTarget = transform.FindChild("ScannerTarget");
		if (scannerTarget == null) Debug.Log("No ScannerTarget for:"+gameObject.name);

		if (fowSubject == null) Debug.Log("No FogOfWarSubject for:"+gameObject.name);

		if (firePrefab != null) 
		{			
			fireObj = (GameObject)Instantiate(firePrefab);
			fireObj.transform.parent = transform;
			fireObj.transform.localPosition = Vector3.zero;
		}
	}

	protected void Start ()
	{

	}

	[RPC]
	public void AssignToPlayer(int afPlayerID)
	{
		AFPlayer owner = null;
		if(NetworkMaster.Instance != null)
		{
			owner = NetworkMaster.Instance.GetAfPlayer(afPlayerID);
			if(owner == null)
			{
				Debug.Log("PlayerID:"+afPlayerID+" invald");
				return;
			}
		}

		if(playerMaterialKeeper != null && owner != null) SetPlayerMat(playerMaterialKeeper.GetPlayerMaterial(owner.PColor));
		this.owner = owner;
		if(owner != null)
			owner.AddPlayerUnit(this);	

	}

	public void Equip(string unitName, UnitTypes unitType, FormationPosition.Roles formationRole, GameObject engine, GameObject[] modulePrefabs, GameObject[] weaponPrefabs)
	{
		this.unitName = unitName;
		this.unitType = unitType;
		this.formationRole = formationRole;

		#region AI
		if((owner != null) && (owner.playerType != AFPlayer.Type.human) && owner.IsHandledByLocalClient())
		{
			if(unitType == UnitTypes.Battleunit)
			{
				gameObject.AddComponent<AIBBattleUnit>();

			}
			else if(unitType == UnitTypes.Scout)
			{
				gameObject.AddComponent<AIBScout>();

			}
			else if(unitType == UnitTypes.Freighter)
			{
				gameObject.AddComponent<AIBFreighter>();

			}
			else if(unitType == UnitTypes.Mothership)
			{
				if( owner.IsBuildingAI() ) // this or the external AI can set the BuildingAI
				{
					AIPHumanoid aiP = gameObject.AddComponent<AIPHumanoid>();
					switch(owner.playerType)
					{
					case AFPlayer.Type.CompEasy:
					default:
						aiP.LoadTiersFromXMLFile(GameSettings.pathAIPlayerTiers+"CompEasy.xml");
						break;
					}
					gameObject.AddComponent<AIBehaviour>();
				}
			}
			else
			{
				gameObject.AddComponent<AIBehaviour>();
			}
		}
		
		#endregion
		
		#region Engineslots
		engineObjs = new GameObject[engineSlots.Length];
		if(engine && engineSlots.Length>0)
		{
			for(uint i=0; i < engineSlots.Length; i++)
			{
				engineObjs[i] = (GameObject)Instantiate(engine, engineSlots[i].transform.position, engineSlots[i].transform.rotation);
				engineObjs[i].transform.parent = this.transform;
			}
			remainingRange = maxRange;
		}
		else
		{
			engineObjs = null;
		}
		#endregion

		#region Modules
		minAttackD = 0;
		modules = new Module[moduleSlots.Length];
		List<Weapon> moduleWeapons = new List<Weapon>();
		if(modulePrefabs.Length <= moduleSlots.Length)
		{
			for(uint i = 0; i < modulePrefabs.Length; i++)//MODULE
			{
				if(modulePrefabs[i] != null && Module.getSizeFromTag(modulePrefabs[i].tag) <= Module.getSizeFromTag( moduleSlots[i].tag ))
				{
					modules[i] = ((GameObject)Instantiate(modulePrefabs[i], moduleSlots[i].transform.position, moduleSlots[i].transform.rotation)).GetComponent<Module>();
					modules[i].transform.parent = this.transform;
					
					if (modules[i].getAbility() == Module.Abilitys.hangar)
					{
						float tmpD = ((MHangar)modules[i]).Range;
						if(minAttackD < tmpD)
							minAttackD = tmpD;
					}
					if (modules[i].getAbility() == Module.Abilitys.weapon)
					{
						 moduleWeapons.Add(modules[i].gameObject.GetComponent<Weapon>());
						float tmpD = moduleWeapons[moduleWeapons.Count-1].Range;
						if(minAttackD < tmpD)
							minAttackD = tmpD;
					}
					if (modules[i].getAbility() == Module.Abilitys.scanProximity)
					{
						float tmpD = ((MScanProximity)modules[i]).Range;
						if(maxScanD < tmpD)
							maxScanD = tmpD;
					}
				}
			}
		}
		else
		{
			modules = null;
		}
		#endregion

		#region Weaponslots
		if(weaponPrefabs.Length <= weaponSlots.Length)
		{
			if(weaponPrefabs.Length > 0 || moduleWeapons.Count > 0)
			{
				weapons = new Weapon[weaponSlots.Length+moduleWeapons.Count];
				for(uint i = 0; i < weaponSlots.Length; i++)//WEAPON
				{
					if(i < weaponPrefabs.Length && weaponPrefabs[i] != null)
					{
						weapons[i] = ((GameObject)Instantiate(weaponPrefabs[i], weaponSlots[i].transform.position, weaponSlots[i].transform.rotation)).GetComponent<Weapon>();
						weapons[i].transform.parent = this.transform;
						
						float tmpD = weapons[i].Range;
						if(minAttackD < tmpD)
							minAttackD = tmpD;
					}
				}
				uint offset = (uint)weaponSlots.Length;
				foreach(Weapon w in moduleWeapons)
				{
					weapons[offset] = w;
					offset++;
				}
			}
			else
			{
				weapons = null;
			}
		}
		else
		{
			weapons = null;
		}
		#endregion
		refreshBuildConditionsMeet();
		fowSubject.InitVisibility();
	}

	[RPC]
	public void UpdateModuleslot(NetworkViewID buildingUnitNetViewId, string modulePrefabName, int targetSlotIndex)
	{
		NetworkView buildingUnitNetView = NetworkView.Find(buildingUnitNetViewId);
		Unit buildingUnit = buildingUnitNetView.GetComponent<Unit>();
		Module[] buildModules = buildingUnit.getModulesWithAbility(Module.Abilitys.buildModules);
		GameObject modulePrefab = null;
		if(buildModules != null)
		{
			for(int i=0; i < buildModules.Length; i++)
			{
				GameObject[] buildable = ((MBuildModules)buildModules[i]).GetBuildableTemplates();
				for(int j=0; j < buildable.Length; j++)
				{
					if(buildable[j].name == modulePrefabName)
					{
						modulePrefab = buildable[j];
					}
				}
			}
		}

		if(modulePrefab == null)
		{
			Debug.Log("Could not find ModulePrefab:"+modulePrefabName);
			return;
		}

		if(modules == null || targetSlotIndex < 0 || targetSlotIndex >= modules.Length || targetSlotIndex >= moduleSlots.Length)
		{
			Debug.Log("Invalid module slot index:"+targetSlotIndex);
			return;
		}
		
		Module newModule = ((GameObject)Instantiate(modulePrefab, moduleSlots[targetSlotIndex].transform.position, moduleSlots[targetSlotIndex].transform.rotation)).GetComponent<Module>();
		newModule.transform.parent = transform;
					
		if(modules[targetSlotIndex] != null)
			Destroy(modules[targetSlotIndex].gameObject);
		modules[targetSlotIndex] = newModule;
	}

	[RPC]
	public void MakeChildOf(NetworkViewID netViewID)
	{
		NetworkView targetNetView = NetworkView.Find(netViewID);
		transform.parent = targetNetView.transform;
	}

	public void SendMsgToModule(Module module, string msgName, bool othersOnly)
	{
		if(!Owner.IsHandledByLocalClient())
		{
			return;
		}

		for(int i=0; i < modules.Length; i++)
		{
			if(modules[i] == module)
			{
				networkView.RPC("RPCSendMsgToModule", othersOnly ? RPCMode.OthersBuffered : RPCMode.AllBuffered, i, msgName);
				return;
			}
		}
	}

	[RPC]
	private void RPCSendMsgToModule(int moduleSlotIndex, string msgName)
	{
		if(modules != null && moduleSlotIndex >= 0 && modules.Length > moduleSlotIndex && modules[moduleSlotIndex] != null)
		{
			modules[moduleSlotIndex].SendMessage(msgName, SendMessageOptions.DontRequireReceiver);
		}
	}

	public void SetPlayerMat(Material playerMat)
	{
		if(playerMat != null)
		{
			Material[] sharedMaterials = renderer.sharedMaterials;
			sharedMaterials[PlayerMatIndex] = playerMat;
			renderer.sharedMaterials = sharedMaterials;
		}
	}

	public void PauseCollision(float t)
	{
		if(t <= 0) return;
		collider.isTrigger = true;
		Invoke("ActivateCollision", t);
	}

	private void ActivateCollision()
	{
		collider.isTrigger = false;
	}


	
	/************************
	 * Updates
	 * *********************/

	void Update () 
	{
		if (!Owner.IsHandledByLocalClient())
		{
			return;
		}
		
		if(IsPhantom())
		{
			return;
		}
		
		if (isDisabled)
			return;

//-AI-manage resources-//
		if (actualEnergy < maxEnergy*0.4f && lastTimeEneryCalled+30 < Time.time)
		{
			lastTimeEneryCalled = Time.time;
			MEnergy.RequestEnergy(this);
		}
		if (actualHealth < maxHealth*0.8f && lastTimeRepairCalled+30 < Time.time)
		{
			lastTimeRepairCalled = Time.time;
			MRepair.RequestRepair(this);
		}
		if(!IsOperational())
		{
			return;
		}
		ActualEnergy = ActualEnergy - (energyUsagePerSecound*Time.deltaTime);
		if(!IsOperational())
		{
			owner.MessageHandler("IGSM-NEnergy|"+unitName, this, null);
			return;
		}

		if(manualAttackTarget != null)
		{
			if( ( ( (manualAttackTarget.transform.position - transform.position).sqrMagnitude > minAttackD*minAttackD*1.6) &&
			 	 (!CanMove() || attackMode != AttackModes.followTarget) ) ||
			  	 !manualAttackTarget.IsVisibleFor(owner, true)
			)
			{			
				ResetTarget();
			}
		}

		
		if(!isMoving() && manualAttackTarget == null) // when we don't have a target left, we stop the engines
		{
			if( actualSpeed > 0 && !IsInvoking("handleNextRoutePosition"))
			{
				stopMovement();
			}
		}
		
		if(!isTowed)
		{

			if(movementTarget != null)
			{
				float deltaAngle = RotateTowards(transform, movementTarget.transform, Vector3.forward);
				if(deltaAngle < 20f || ContinuousMovement())
				{
					MoveUnit();
				}
			}

			else if(manualAttackTarget != null)
			{

				// when the target is too far or the ship won't stand still, we move to the position

					if( ((manualAttackTarget.transform.position - transform.position).sqrMagnitude > minAttackD*minAttackD) && attackMode == AttackModes.followTarget)
				{
					float deltaAngle = RotateTowards(transform, manualAttackTarget.transform, Vector3.forward);
					if(deltaAngle < 20f)
					{
							if(!GetEngineStatus())
							{
								SetEngineStatus(true);
								if(networkView.enabled)
									networkView.RPC("SetEngineStatus", RPCMode.Others, true);
							}
						MoveUnit();
					}
				}
				else
				{
					RotateTowards(manualAttackTarget.transform, MainFireDirection);
					if(GetEngineStatus())
					{
						SetEngineStatus(false);
						if(networkView.enabled)
							networkView.RPC("SetEngineStatus", RPCMode.Others, false);
					}
				}
			}
			else if(uGroup != null && uGroup.Formation != UnitGroup.Formations.disordered && formationRole != FormationPosition.Roles.unmoveable)
			{
				Transform wantedPosTransform = uGroup.PositionHandler.GetUnitTransform(UGroupFPosIndex);
				Vector3 difference = wantedPosTransform.position - transform.position;
				float diffSqrMagn = difference.sqrMagnitude;
				
				if(diffSqrMagn > 4*Radius*Radius)
				{
					//move there directly!
					setMovementTarget(wantedPosTransform.gameObject);
					return;
				}
				else if(diffSqrMagn > 0.01f)
				{
					float distance = 0.8f*Time.deltaTime;
					if(remainingRange < distance)
					{
						owner.MessageHandler("IGSM-NFuel|"+unitName, this, null);
					}
					else
					{
						RemainingRange -= distance;
						transform.position = transform.position + (difference*distance);
					}
				}

				float deltaAngle = Quaternion.Angle(wantedPosTransform.rotation, transform.rotation);
				if(deltaAngle > 0.5f)
				{
					transform.rotation = Quaternion.RotateTowards(transform.rotation, wantedPosTransform.rotation, TurnSpeed * Time.deltaTime);
				}
				else if(deltaAngle > 0)
				{
					transform.rotation = wantedPosTransform.rotation;
				}
			}
		}
	}

	void OnDestroy()
	{
		if(!isDestroyed)
		{
			stopAll();
		}

		isDestroyed = true;

		if(Owner.IsHandledByLocalClient() || name == "demo")
		{
			if(uGroup != null)
			{
				uGroup.Remove(gameObject);
			}

			owner.RemovePlayerUnit(this);

			Network.RemoveRPCs(networkView.viewID);
		}

		if(explosion != null && !Application.isLoadingLevel)
		{
			GameObject explosionInstance = (GameObject)Instantiate(explosion, transform.position, transform.rotation);
			explosionInstance.particleSystem.Play();
			Destroy(explosionInstance, explosionInstance.particleSystem.duration);
		}

		if(engineObjs != null)
		{
			for(uint i =0; i < engineObjs.Length; i++)
			{
				if(engineObjs[i] != null)
					Destroy(engineObjs[i]);
			}
		}

		if(modules != null)
		{
			for(uint i =0; i < modules.Length; i++)
			{
				if(modules[i] != null)
					Destroy(modules[i].gameObject);
			}
		}
		
		if(weapons != null)
		{
			for(uint i =0; i < weapons.Length; i++)
			{
				if(weapons[i] != null)
					Destroy(weapons[i].gameObject);
			}
		}
	}

	public void silentDestruction() {
		explosion = null;
	}

	void OnApplicationQuit() { silentDestruction(); }

	public void DefenceActive(bool val) {
		Module[] defence = getModulesWithAbility(Module.Abilitys.shield);
		for(int i=0; i < defence.Length; i++)
		{
			((MShield)defence[i]).ShallBeActive = val;
		}
	}
	 
	public void ReceiveDmg(float amount, int armourPenetration) {
		if(isDestroyed)
			return;

		if(Owner.IsHandledByLocalClient())
		{
		amount = amount + Mathf.Clamp((amount*(armourPenetration-armour)*0.1f), 0, amount);
		if(amount <= 0)
			return;
		if(actualHealth*2 < amount)
		{
			actualHealth = 0;
		}
		else
		{
			actualHealth = actualHealth - Mathf.Clamp(amount, 0, actualHealth);
		}
		
		//sucessiv damage 
		if(!Attacking())
		{
			DefenceActive(true);
		}

		if(lastTimeHit == 0 || (lastTimeHit+60 < Time.time ))
		{
			lastTimeHit = Time.time;
			gameObject.SendMessage("OnUnderAttack", SendMessageOptions.DontRequireReceiver);
			if(uGroup == null)
				owner.MessageHandler("IGSM-UnderAttack|"+unitName, this, null);
		}
		
		if(actualHealth > 0)
		{				
			UpdateFire();
			if(Mathf.Abs ( actualHealth - actualHealthLastSynced ) > (maxHealth*0.05f))
			{
				actualHealthLastSynced = actualHealth;
				networkView.RPC("SyncDmg", RPCMode.OthersBuffered, actualHealth);
			}
		}
		else
		{
		//DESTROYED
			owner.MessageHandler("IGSM-Destroyed|"+unitName, this, null);			
			isDestroyed = true;
			Network.RemoveRPCs(networkView.viewID);
			Network.Destroy(networkView.viewID);
		}
		}
	}

	[RPC]
	private void SyncDmg(float syncActualHealth)
	{
		ActualHealth = syncActualHealth;
	}

	private void UpdateFire()
	{
		if(fireObj != null)
		{
			float currentHealthFactor = GetActualHealthFactor();
			if(currentHealthFactor >= 0.9f)
			{
				fireObj.particleSystem.Stop();
			}
			else
			{
				if(!fireObj.particleSystem.isPlaying)
				{
					fireObj.particleSystem.Play();
				}
				fireObj.particleSystem.startSize = 1 + (2-2*currentHealthFactor);
				fireObj.particleSystem.emissionRate = 1 + (20-20*currentHealthFactor);
			}
		}
	}

	public NetworkPlayer GetOwner() { return owner.NwPlayer;}


	public Module[] getModulesWithAbility(Module.Abilitys ability)
	{
		if(modules == null)
		{
			return null;
		}
		List<Module> abilityModules  = new List<Module>();
		for(uint i = 0;i < modules.Length; i++)
		{
			if(modules[i] != null)
			{
				if (modules[i] != null)
				{
					if(modules[i].getAbility() == ability)
					{
						abilityModules.Add(modules[i]);
					}
				}
			}
		}
		return abilityModules.ToArray();
	}

	public Module[] getModulesWithAbility(Module.Abilitys ability, Module.Sizes size)
	{
		if(modules == null)
		{
			return null;
		}
		List<Module> abilityModules  = new List<Module>();
		for(uint i = 0;i < modules.Length; i++)
		{
			if(modules[i] != null)
			{
				if (modules[i] != null)
				{
					if(modules[i].getAbility() == ability && modules[i].GetSize() == size)
					{
						abilityModules.Add(modules[i]);
					}
				}
			}
		}
		return abilityModules.ToArray();
	}

	public Transform[] GetModuleSlots()
	{
		return moduleSlots;
	}


	public GameObject[] getEngines()
	{
		return engineObjs;
	}

	public Module[] getModules()
	{
		return modules;
	}
	public int GetModulSlotIndex(Module m)
	{
		for(int i=0; i < modules.Length; i++)
		{
			if(modules[i] == m)
			{
				return i;
			}
		}
		return -1;
	}
	public Weapon[] getWeapons()
	{
		return weapons;
	}

	public void setEngines(GameObject[] val) 
	{
		engineObjs = val;
	}

	public void setModules(Module[] val) 
	{
		modules = val;
	}
	
	public void setWeapons(Weapon[] val) 
	{
		weapons = val;
	}

	public string GetUnitClass() { return unitClass; }

	public UnitTypes GetUnitType () { return unitType; }

	public UnitCategorys GetUnitCategory() { return unitCategory; }

	public void SetToPhantom()
	{
		unitCategory = UnitCategorys.Phantom;
		owner.RemovePlayerUnit(this);
	}
	public bool IsPhantom() { return (unitCategory == UnitCategorys.Phantom); }

	private GamePiece manualAttackTarget;
	public GamePiece ManualAttackTarget {
		get {return manualAttackTarget;}
	}
	
	private float lastFireTime = -11f;
	public float LastFireTime
	{
		get {
			return lastFireTime;
		}
		set{
			lastFireTime = value;
		}
	}
	
	public bool Attacking()
	{
		return  ((Time.time - lastFireTime) < 10f || ((Time.time - lastTimeHit) < 10f));
	}

	private float minAttackD = 0;
	private float maxScanD = 0;
	public float MinAttackD	{get {return minAttackD;}}
	public float MaxScanD	{get {return maxScanD;}}

	private Transform[] targetsInRange;

	private float lastTargetCheckTime = 0f;
	public Transform[] TargetsInRange
	{
		get
		{
			if((minAttackD+maxScanD) == 0)
			{
				if(targetsInRange == null)
				{
					targetsInRange = new Transform[0];
				}
				return targetsInRange;
			}
			if(lastTargetCheckTime+0.5f < Time.time)
			{
				List<Transform> inRange = new List<Transform>();
				Collider[] tmpColliders = Physics.OverlapSphere(transform.position, Mathf.Max(minAttackD, maxScanD));
				
				for(int i=0; i < tmpColliders.Length; i++)
				{
					if(Weapon.IsTEnemyOfP(tmpColliders[i].transform, Owner))
						inRange.Add(tmpColliders[i].transform);
				}
				targetsInRange = inRange.ToArray();
			}
			return targetsInRange;
		}
	}

	public void EnemyInRange(Transform t)
	{
		if(!Owner.IsHandledByLocalClient())
		{
			return;
		}
		if (manualAttackTarget == null)
		{
			networkView.RPC("SetTarget", RPCMode.All, t.networkView.viewID);
		} 
	}

	[RPC]
	public void SetTarget(NetworkViewID netViewID)
	{
		NetworkView target = NetworkView.Find(netViewID);

		if(target != null)
		{
			SetTarget(target.transform);
		}
	}

	[RPC]
	public void SetWeaponTarget(int weaponSlotIndex, NetworkViewID netViewID)
	{
		if(weapons == null || weaponSlotIndex < 0 || weapons.Length <= weaponSlotIndex)
		{
			return;
		}
		if(weapons[weaponSlotIndex] == null)
		{
			return;
		}
		NetworkView target = NetworkView.Find(netViewID);
		
		if(target != null)
		{
			weapons[weaponSlotIndex].SetTarget(target.transform);
		}
	}
	
	private bool SetTarget(Transform t)
	{
		bool weaponsSetTarget = false;
		for(uint i = 0;weapons != null && i < weapons.Length; i++)
		{
			if(weapons[i] != null)
			{
				weaponsSetTarget |= weapons[i].SetTarget(t);
			}
		}
		manualAttackTarget =  t.GetComponent<GamePiece>();
		return weaponsSetTarget;
	}

	public void ResetTarget()
	{
		manualAttackTarget = null;
	}

	public void SetWeaponsToCheckIn(float t)
	{
		   for(uint i = 0;i < weapons.Length; i++)
		   {
		       if(weapons[i] != null)
		       {
		           weapons[i].TimeToCheckIn(t);
		       }
		   }
	}

	public BuildCondition[] getBuildConditionsMeet()
	{
		return buildConditionsMeet;
	}
	public BuildCondition[] refreshBuildConditionsMeet()
	{
		BuildCondition[] newConditions = new BuildCondition[modules != null ? modules.Length : 0];
		for(uint i = 0; i < newConditions.Length; i++)
		{
			newConditions[i] = new BuildCondition();
			if(modules[i] != null)
			{
				newConditions[i].ability = modules[i].getAbility();
				newConditions[i].size = Module.getSizeFromTag(modules[i].tag);
			}
		}
		buildConditionsMeet = newConditions;
		UnitGUI.ForceRedrawFor(gameObject);
		return newConditions;
	}
	
	public MCargo.CargoBox[] GetCargo()
	{
		List<MCargo.CargoBox> cargo = new List<MCargo.CargoBox>();
		for(uint i=0;i < modules.Length; i++)
		{
			if(modules[i] != null && (modules[i].getAbility() == Module.Abilitys.holdCargo))
			{
	            cargo.AddRange(((MCargo)modules[i]).GetAmount());
			}
		}
		return MCargo.OneBoxPerType(cargo.ToArray());
	}
	
	public int GetAmmountOf(MCargo.CargoType type)
	{
		int ammount = 0;
		for(uint i=0; i < modules.Length; i++)
		{
			if(modules[i] != null && (modules[i].getAbility() == Module.Abilitys.holdCargo))
			{
				ammount += ((MCargo)modules[i]).GetAmountOf(type);
			}
		}
		return ammount;
	}
	public int GetCargoBoxSize()
	{
		for(uint i=0; i < modules.Length; i++)
		{
			if(modules[i] != null && (modules[i].getAbility() == Module.Abilitys.holdCargo))
			{
				return ((MCargo)modules[i]).CapacityPerBox;
			}
		}
		return 0;
	}
	public int GetMaxCapacityOf(MCargo.CargoType type)
	{
		int ammount = 0;
		for(uint i=0;i < modules.Length; i++)
		{
			if(modules[i] != null && (modules[i].getAbility() == Module.Abilitys.holdCargo))
			{
				ammount += ((MCargo)modules[i]).GetMaxCapacityOf(type);
			}
		}
		return ammount;
	}
	public int GetCargoCapacityLeft(MCargo.CargoType type)
	{
		return GetMaxCapacityOf(type)-GetAmmountOf(type);
	}
	public void CargoDefrag()
	{
		MCargo.CargoBox[] myCargo = GetCargo();
		CargoTransferLocal(MCargo.Negate(MCargo.GetGoodsCopy(myCargo)));
		CargoTransferLocal(myCargo);
	}
	public MCargo.CargoBox[] CargoTransferLocal(MCargo.CargoBox[] goods)
	{
		for(uint i=0;i < modules.Length; i++)
		{
			if(modules[i] != null && (modules[i].getAbility() ==  Module.Abilitys.holdCargo))
			{
				goods = ((MCargo)modules[i]).Transfer(goods);
			}
		}
		return goods;
	}
	public MCargo.CargoBox[] CargoTransfer(MCargo.CargoBox[] goods)
	{
		goods = CargoTransferLocal(goods);
		//check the Miner Group
		if(MCargo.IsRequest(MCargo.RemoveEmpty(goods)) && transform.parent != null)
		{
			Asteroid asteroid = transform.parent.GetComponent<Asteroid>();
			if(asteroid)
			{
				if(asteroid.CargoCheckFromMiners(owner, goods, gameObject))
				{
					goods = asteroid.TransferCargoFromMiners(owner, goods, gameObject);
				}
			}
		}
		return goods;
	}
	public bool CargoCheck(MCargo.CargoBox[] goods)
	{
		goods = MCargo.GetGoodsCopy(goods);

		return (MCargo.IsEmpty(CargoCheckTransfer(goods)));
	}
	public MCargo.CargoBox[] CargoCheckTransfer(MCargo.CargoBox[] goods)
	{
		for(uint i=0;i < modules.Length; i++)
		{
			if(modules[i] != null && (modules[i].getAbility() ==  Module.Abilitys.holdCargo))
			{
				goods = ((MCargo)modules[i]).TransferCheck(goods);
			}
		}
		return goods;
	}
	
	public void stopAll()
	{
		clearRoute();
		stopMovement();
		manualAttackTarget = null;
	}
	
	public bool IsIdle()
	{
		return (!isMoving() && !isOnRoute() && !Attacking());
	}

	public void setMovementTarget(GameObject newTarget)
	{
		setMovementTarget (newTarget.GetComponent<GamePiece>());
	}
	public void setMovementTarget(GamePiece newTarget) 
	{
		if(newTarget == null)
		{
			return;
		}
		if(maxSpeed == 0f)
		{
			#if UNITY_EDITOR 
			Debug.Log("NoSpeed");
			#endif
			return;
		}
		float distance = (newTarget.transform.position - transform.position).magnitude;
		if(distance > Radius)
		{
			movementTarget = newTarget;
			routePointWaitingUntil = Time.time + (distance/(maxSpeed*0.7f));
			SetEngineStatus(true);
			if(networkView.enabled)
				networkView.RPC("SetEngineStatus", RPCMode.Others, true);
		}
		else if(routeTargets.Count > 0)
		{
			InvokeNextRoutePosition (routePositionWaitTime);
		}
	}
	protected bool GetEngineStatus()
	{
		if(engineObjs != null && engineObjs.Length > 0 && engineObjs[0].particleSystem)
		{
			return engineObjs[0].particleSystem.isPlaying;
		}
		return false;
	}
	
	[RPC] protected void SetEngineStatus(bool status)
	{
		if(engineObjs != null && engineObjs.Length > 0)
		{
			foreach(GameObject engine in engineObjs)
			{
				if(engine.particleSystem)
				{
					if(status)
						engine.particleSystem.Play();
					else
						engine.particleSystem.Stop();
				}
			}
		}
	}

	public bool isMoving()
	{
		return (movementTarget != null);
	}

	public GamePiece getMovementTarget()
	{
			return movementTarget;
	}

	public void stopMovement()
	{
		if(engineObjs == null)
		{
			return;
		}
		if(movementTarget != null && movementTarget.tag == "MovementTarget")
		{
			Destroy(movementTarget.gameObject);
		}
		movementTarget = null;
		actualSpeed = 0;

		SetEngineStatus(false);
		
		if(networkView.viewID != NetworkViewID.unassigned)
			networkView.RPC("SetEngineStatus", RPCMode.Others, false);
	}
	
	public void pauseMovement()
	{
		if(engineObjs == null)
		{
			return;
		}
		actualSpeed = 0;
		SetEngineStatus(false);
		if(networkView.enabled)
			networkView.RPC("SetEngineStatus", RPCMode.Others, false);
	}
	
	public void resumeMovement()
	{

		if(engineObjs == null)
		{
			return;
		}
		if(maxSpeed == 0f)
		{
			#if UNITY_EDITOR 
			Debug.Log("NoSpeed");
			#endif
			return;
		}
		if(actualSpeed > 0f)
		{
			return;
		}
		if(movementTarget == null)
		{
			stopMovement();
			return;
		}
		SetEngineStatus(true);
		if(networkView.enabled)
			networkView.RPC("SetEngineStatus", RPCMode.Others, true);
	}
	
	protected void MoveUnit()
	{
		
		if (!CanMove())
		{
			return;
		}
		
		if(uGroup != null && movementTarget != null)
		{
			if(movementTarget.tag != "FormationTarget")
			{
				movementOffsetRot = (uGroup.PositionHandler.GetUnitTransform(UGroupFPosIndex).position - uGroup.PositionHandler.transform.position);
			}
			else
			{
				movementOffsetRot = Vector3.zero;
			}
		}
		else if(uGroup != null && manualAttackTarget != null)
		{	
			movementOffsetRot = Vector3.zero;
		}

		float arrivedRadius = Radius-0.1f;
		float unitStopDistance = 0f;
		if(movementTarget != null)
		{
			if(movementOffsetRot == Vector3.zero)
				arrivedRadius += movementTarget.Radius;
			else
				arrivedRadius = 0.5f;
		}
		else if(manualAttackTarget != null)
		{
			arrivedRadius = minAttackD-(Radius*2f);
			if(arrivedRadius < (Radius-0.1f))
				arrivedRadius = Radius-0.1f;
		}
		else
		{
			return;
		}
			
		if(movementTarget != null)
		{
			unitStopDistance = Vector3.Distance(transform.position, movementTarget.transform.position+movementOffsetRot)-arrivedRadius;
		}
		else if(manualAttackTarget != null)
		{
			unitStopDistance = Vector3.Distance(transform.position, manualAttackTarget.transform.position)-arrivedRadius;
		}
		if(unitStopDistance < 0)
		{
			unitStopDistance = 0;
		}

		float actSpeedTmp = actualSpeed/acceleration;
		float minStopD = acceleration*(actSpeedTmp*actSpeedTmp)/movementFactor;
		bool isContinuousMovement = ContinuousMovement();
		if((unitStopDistance > minStopD &&
			unitStopDistance > 0.5f) ||
			 actualSpeed < 0.2f ||
			 isContinuousMovement)
		{
			if(actualSpeed < maxSpeed*movementFactor)
			{
				actualSpeed = actualSpeed + (acceleration*movementFactor*Time.deltaTime);
			}
			else
			{
				actualSpeed = maxSpeed*movementFactor;
			}
		}
		else if(actualSpeed > 0.2f)
		{
			actualSpeed = actualSpeed - (acceleration*movementFactor*Time.deltaTime);
		}
		else //ActSpeed = 0
		{
			actualSpeed = 0.2f;
		}
		float actualDeltaSpeed = Time.deltaTime * actualSpeed;

		Vector3 normVec = Vector3.forward;
		if(unitStopDistance > 0.3f && !IsDirectionFree(transform.forward, unitStopDistance))
		{
			
			if(IsDirectionFree(transform.up, unitStopDistance))
			{
				normVec = Vector3.up;
			}
			else if(IsDirectionFree(transform.right, unitStopDistance))
			{
				normVec = Vector3.right;
			}
			else if(IsDirectionFree(-transform.up, unitStopDistance))
			{
				normVec = -Vector3.up;
			}
			else if(IsDirectionFree(-transform.right, unitStopDistance))
			{
				normVec = -Vector3.right;
			}
			
		}

		if(remainingRange < maxRange*0.4f && lastTimeRefuelCalled+20 < Time.time)
		{
			lastTimeRefuelCalled = Time.time;
			MRefuel.RequestRefuel(this);
		}


		if(remainingRange < actualDeltaSpeed)
		{
			transform.Translate(normVec*remainingRange);
			pauseMovement();
			owner.MessageHandler("IGSM-NFuel|"+unitName, this, null);
		}
		else if(unitStopDistance <= 0)
		{
			if(isContinuousMovement)
			{
				if(movementTarget != null && movementTarget.tag == "MovementTarget")
				{
					Destroy(movementTarget.gameObject);
				}
				movementTarget = null;
				handleNextRoutePosition();	
			}
			else
			{
				stopMovement();
				if(routeTargets.Count > 0)
				{
						InvokeNextRoutePosition (routePositionWaitTime);
				}
			}
		}
		else
		{
			transform.Translate(normVec*actualDeltaSpeed);
			remainingRange -= actualDeltaSpeed;
		}
	}

	private bool ContinuousMovement()
	{
		if(movementTarget == null)
		{
			return false;
		}
		if(routeTargets.Count <= 0)
		{
			return false;
		}
		if((movementTarget is MovementTarget) == false)
		{
			return false;
		}
		if(routeTargets[0].getRouteItemType() == RouteItem.RouteItemType.startMarker && routeTargets.Count > 1)
		{
			return routeTargets[1].getRouteItemType() == RouteItem.RouteItemType.movement;
		}
		return routeTargets[0].getRouteItemType() == RouteItem.RouteItemType.movement;
	}
	
	private bool IsDirectionFree(Vector3 direction, float maxD)
	{
		Ray ray = new Ray(transform.position + (transform.forward*Radius), direction);
		RaycastHit hit;
		if(Physics.Raycast(ray, out hit, Mathf.Clamp(Radius*1.5f, 1,maxD)))
		{
			GameObject objectInFront = hit.collider.gameObject;
			if(objectInFront.tag == "Unit" || objectInFront.tag == "Asteroid" || objectInFront.tag == "Shield")
			{
				return false;
			}
		}
		return true;
	}
	
	public float RotateTowards(Transform from, Transform to, Vector3 forward)
	{
		RotateTowards(to.position, forward);
		return Vector3.Angle(from.forward,to.position+movementOffsetRot-from.position);
	}
	
	public float RotateTowards(Transform to, Vector3 forward)
	{
		return RotateTowards(to.position, forward);
	}

	public float RotateTowards(Vector3 position, Vector3 forward)
	{
		return RotateTowards(Quaternion.FromToRotation(forward,position+movementOffsetRot-transform.position));
	}

	public float RotateTowards(Quaternion rotation)
	{
		float deltaAngle = Quaternion.Angle(rotation, transform.rotation);
		if(deltaAngle > 0.5f)
		{
			transform.rotation = Quaternion.RotateTowards(transform.rotation, rotation, TurnSpeed * Time.deltaTime);
		}
		else if(deltaAngle > 0)
		{
			transform.rotation = rotation;
		}
		
		return deltaAngle;
	}
	/************************
	 * ROUTE HANDLING
	 * *********************/
	public void createRoute(RouteItem[] newTargets, bool repeating)
	{
		clearRoute();
		routeTargets.Add(RouteItem.StartMarker);
		routeRepeating = repeating;
		foreach(RouteItem i in newTargets)
		{
			addRoutetarget(i);
		}
	}

	/// <summary>
	/// Adds the routetarget to the route.
	/// </summary>
	/// <param name='newTarget'>
	/// New target.
	/// </param>
	public void addRoutetarget(RouteItem newTarget)
	{
		if(routeTargets.Count == 0)
		{
			routeTargets.Add(RouteItem.StartMarker);
		}
		routeTargets.Insert(GetRouteInsertIndex(), newTarget);
	}

	public void addRoutetargetNext(RouteItem newTarget)
	{
		routeTargets.Insert(1, newTarget);
	}

	/// <summary>
	/// Adds a block of routes to the route spanning from the last to the second block, or two past the start if none are repeaters.
	/// </summary>
	/// <param name='newTargets'>
	/// All new route items to add (the block) in chronological order.
	/// </param>
	public void AddRouteBlock(params RouteItem[] newTargets)
	{
		if(routeTargets.Count == 0)
		{
			routeTargets.Add(RouteItem.StartMarker);
		}
		int targetSpot = GetRouteInsertIndex();
		int allocatedBlockId = RouteItem.AllocateBlockID();
		for(int i=0; i < newTargets.Length; i++)
		{
			newTargets[i].BlockID = allocatedBlockId;
			routeTargets.Insert(targetSpot+i, newTargets[i]);
		}
	}

	/// <summary>
	/// Determines the indext of the first non-repeater followed by a repeater.
	/// </summary>
	/// <returns>
	/// The route insert index.
	/// </returns>
	private int GetRouteInsertIndex()
	{
		if(routeTargets.Count == 0)
		{
			return 0;
		}

		if(routeTargets.Count == 1)
		{
			return 1;
		}

		int lastBlockID = routeTargets[routeTargets.Count-1].BlockID;
		if(lastBlockID == 0)
		{
			return routeTargets.Count;
		}
		if(lastBlockID != routeTargets[0].BlockID)
		{
			return routeTargets.Count;
		}
		for(int i=routeTargets.Count-2; i > 0; i--)
		{
			if(lastBlockID != routeTargets[i].BlockID)
			{
				return i+1;
			}
		}
		for(int i=0; i < routeTargets.Count; i++)
		{
			if(routeTargets[i].getRouteItemType() == RouteItem.RouteItemType.startMarker)
			{
				return i;
			}
		}
		return routeTargets.Count;
	}

	public void startRoute()
	{
		if(routeStatus == RouteStatus.runing)
		{
			if(IsInvoking("handleNextRoutePosition") || IsInvoking("handleRoutePosition") || isMoving())
			{
				return;
			}
			Invoke("handleRoutePosition", Time.deltaTime);
		}
		else if(routeStatus == RouteStatus.paused)
		{
			routeStatus = RouteStatus.runing;
			handleRoutePosition();
		}
		else
		{
			routeStatus = RouteStatus.runing;
			if(isMoving())
			{
				stopMovement();
			}
			handleNextRoutePosition();
		}
	}

	public bool isOnRoute()
	{
		return routeTargets.Count > 0;
		
	}

	public int GetRouteItemCount()
	{
		return routeTargets.Count;
	}

	public float GetRouteTripLength()
	{
		float tripLength = 0;
		Vector3 currentPos = transform.position;
		if(movementTarget != null)
		{
			tripLength += (movementTarget.transform.position - currentPos).magnitude;
			currentPos = movementTarget.transform.position;
		}
		for(int i=0; i < routeTargets.Count; i++)
		{
			if(routeTargets[i].getTarget() != null)
			{
				tripLength += (routeTargets[i].getTarget().transform.position - currentPos).magnitude;
				currentPos = routeTargets[i].getTarget().transform.position;
			}
		}
		if(routeRepeating)
		{
			tripLength += (transform.position - currentPos).magnitude;
		}
		return tripLength;
	}

	public RouteStatus GetRouteStatus()
	{
		return routeStatus;
	}

	public void SetRouteRunning(bool running)
	{
		if(routeTargets.Count > 0)
		{
			if(running)
			{
				routeStatus = RouteStatus.runing;
				startRoute();
			}
			else
			{
				routeStatus = RouteStatus.paused;
				CancelInvoke("handleNextRoutePosition");
				CancelInvoke("handleRoutePosition");
				if(isMoving())
				{
					stopMovement();
				}
			}
		}
		else
		{
			routeStatus = RouteStatus.idle;
		}
	}

	public bool GetRouteRepeating()
	{
		return routeRepeating;
	}

	public void SetRouteRepeating(bool repeating)
	{
		routeRepeating = repeating;
	}

	public bool RouteToggleRepeating()
	{
		SetRouteRepeating(!routeRepeating);
		return routeRepeating;
	}
	
	public void RouteSortByTarget2UnitD()
	{
		routeTargets.Sort(delegate (RouteItem x, RouteItem y) {
			if(x.getTarget() == null || y.getTarget() == null) return 0;
			float xD = (x.getTarget().transform.position - transform.position).sqrMagnitude;
			float yD = (y.getTarget().transform.position - transform.position).sqrMagnitude;
			if(xD < yD) return 1;
			if(xD > yD) return -1;
			return 0;
		});	
	}
	
	public void RouteSortByTarget2CamPosD()
	{
		if(CamMovement.Instance == null)
		{
			return;
		}
		routeTargets.Sort(delegate (RouteItem x, RouteItem y) {
			if(x.getTarget() == null || y.getTarget() == null) return 0;
			float xD = (x.getTarget().transform.position - CamMovement.Instance.transform.position).sqrMagnitude;
			float yD = (y.getTarget().transform.position - CamMovement.Instance.transform.position).sqrMagnitude;
			if(xD < yD) return 1;
			if(xD > yD) return -1;
			return 0;
		});	
	}

	public void RouteSortByType()
	{
		routeTargets.Sort(delegate (RouteItem x, RouteItem y) {
			int xD = (int)(x.getRouteItemType());
			int yD = (int)(y.getRouteItemType());
			if(xD < yD) return 1;
			if(xD > yD) return -1;
			return 0;
		});	
	}

	public void handleNextRoutePosition()
	{
		if(routeTargets.Count == 0)
		{
			routeStatus = RouteStatus.idle;
			return;
		}
		
		RouteItem current = routeTargets[0];
		if(!current.IsValid)
		{
			routeTargets.RemoveAt(0);
			InvokeNextRoutePosition(routePositionWaitTime);
			return;
		}
		
		bool routeHandledSuccessfully = handleRoutePosition();
		
		routeTargets.RemoveAt(0);
		
		RouteItem.RouteItemType itemType = current.getRouteItemType();
		if(itemType != RouteItem.RouteItemType.buildStation && itemType != RouteItem.RouteItemType.finalizeBuild)
		{
			if(itemType != RouteItem.RouteItemType.startMarker && routeRepeating && routeHandledSuccessfully)
			{	
				routeTargets.Add(current);
			}
		}
		if(itemType == RouteItem.RouteItemType.startMarker && routeTargets.Count > 1)
		{
			routeTargets.Add(current);
		}
	}
	
	public bool handleRoutePosition()
	{
		if(routeTargets.Count == 0)
		{
			routeStatus = RouteStatus.idle;
			return false;
		}
		RouteItem current = routeTargets[0];
		if(!current.IsValid)
		{
			InvokeNextRoutePosition(routePositionWaitTime);
			return false;
		}
		if(routeStatus == RouteStatus.paused)
		{
			addRoutetargetNext(current);
			return false;
		}

		GameObject nextTarget = current.getTarget();
		
		if(isDisabled)
		{
			addRoutetargetNext(current);
			Invoke ("handleNextRoutePosition", routePositionWaitTime);
			return false;
		}

		switch (current.getRouteItemType())
		{
		case RouteItem.RouteItemType.movement:
			setMovementTarget(nextTarget);
			if(movementTarget)
			{
				if(!routeRepeating && movementTarget.tag == "RouteTarget")
				{
					movementTarget.tag = "MovementTarget";
				}
				else if(routeRepeating && movementTarget.tag == "MovementTarget")
				{
					movementTarget.tag = "RouteTarget";
				}
			}
			break;
		case RouteItem.RouteItemType.buildStation:
			//if not on the position move to build position
			if(MoveToRouteTarget((nextTarget.transform.parent == null) ? nextTarget.transform : nextTarget.transform.parent))
			{
				addRoutetargetNext(current);
				return false;
			}

			//set finalizeBuild command
			RouteItem newItem = new RouteItem(RouteItem.RouteItemType.finalizeBuild, nextTarget, 0, current.GetModule());
			newItem.BlockID = current.BlockID;
			addRoutetargetNext(newItem);
			InvokeNextRoutePosition(current.GetDelay());
			break;
		case RouteItem.RouteItemType.buildUnit:
			MBuildUnits buildModUnit = (MBuildUnits)current.GetModule();
			GameObject tempPhantom = (GameObject)Instantiate(buildModUnit.GetPhantomPrefab(), buildModUnit.GetSpawnPoint().position, buildModUnit.GetSpawnPoint().rotation);
			Phantom tempPhantomComponent = tempPhantom.GetComponent<Phantom>();
			tempPhantomComponent.setUnitToBuild(nextTarget.GetComponent<UnitTemplate>(), Owner.ID);
			tempPhantom.transform.parent = transform;
			addRoutetargetNext(new RouteItem(RouteItem.RouteItemType.finalizeBuild, tempPhantom, 0, current.GetModule()));
			InvokeNextRoutePosition(current.GetDelay());
			break;
		case RouteItem.RouteItemType.finalizeBuild: 
			//send bill for cargo cost (!!)
			MCargo.CargoBox[] cargoCost = MCargo.Negate(nextTarget.GetComponent<Phantom>().GetBuildCost());
			if(CargoCheck(cargoCost))
			{
				GameObject[] clearPath = null;
				//needs workaround because clonePhantom becomes destroyed
				if(nextTarget.transform.parent == transform)
				{
					nextTarget.transform.parent = null;
					MBuildUnits buildMod = (MBuildUnits)current.GetModule();
					clearPath = buildMod.GetClearPointPath();
				}
				CargoTransfer(cargoCost);
				Unit newUnit = nextTarget.GetComponent<Phantom>().makeReal(Owner.ID).GetComponent<Unit>();
				if(clearPath !=  null)
				{
					for(int i=0; i < clearPath.Length; i++)
					{
						newUnit.addRoutetarget(new RouteItem(RouteItem.RouteItemType.movement, clearPath[i]));
						newUnit.MaxSpeed = 5;
						newUnit.Invoke("restoreMaxSpeed", 5);
					}
					newUnit.startRoute();
				}
				InvokeNextRoutePosition(routePositionWaitTime);
			}
			else
			{
				MCargo.CargoBox[] missingCost = MCargo.Negate(cargoCost);
				owner.MessageHandler("IGSM-BuildNMass|"+unitName+"|"+MCargo.GoodsToString(missingCost, "\n  "),this, missingCost);
				addRoutetargetNext(current);
				InvokeNextRoutePosition(20);
			}
			break;
		case RouteItem.RouteItemType.buildModule: 
			MCargo.CargoBox[] imCost = MCargo.Negate(nextTarget.GetComponent<Module>().BuildCost);
			int targetModuleSlot = System.Convert.ToInt32(current.getOptions());
			MCargo.CargoBox[] oldCargoHolderCargo = null;
			GameObject oldModuleGameObject = nextTarget.transform.parent.gameObject;
			Unit oldModuleUnit = oldModuleGameObject.GetComponent<Unit>();
			if(!oldModuleUnit.StaticModules && (targetModuleSlot < oldModuleUnit.modules.Length) && (Module.getSizeFromTag(oldModuleUnit.moduleSlots[targetModuleSlot].tag) >= Module.getSizeFromTag(nextTarget.tag)))
			{
				if(CargoCheck(imCost))
				{
					CargoTransfer(imCost);
					if(oldModuleUnit.modules[targetModuleSlot] != null)
					{
						Module oldModule = oldModuleUnit.modules[targetModuleSlot];
						
						if(oldModule.getAbility() == Module.Abilitys.holdCargo)
						{
							oldCargoHolderCargo =  ((MCargo)oldModule).GetAmount();
						}
						
						Destroy(oldModuleUnit.modules[targetModuleSlot].gameObject);
					}
					
					nextTarget.SetActive(true);
					oldModuleUnit.modules[targetModuleSlot] = nextTarget.GetComponent<Module>();
					if(oldCargoHolderCargo != null)
					{
						oldModuleUnit.CargoTransfer(oldCargoHolderCargo);
					}
					oldModuleUnit.refreshBuildConditionsMeet();
					oldModuleGameObject.networkView.RPC("UpdateModuleslot", RPCMode.OthersBuffered, this.networkView.viewID, nextTarget.gameObject.name.Replace("(Clone)", string.Empty), targetModuleSlot);
					InvokeNextRoutePosition(routePositionWaitTime);
				}
				else
				{
					MCargo.CargoBox[] missingCost = MCargo.Negate(imCost);
					owner.MessageHandler("IGSM-BuildNMass|"+unitName+"|"+MCargo.GoodsToString(missingCost, "\n  "),this, missingCost);
					addRoutetargetNext(current);
					InvokeNextRoutePosition(20);
				}
			}
			else
			{
				Destroy(nextTarget);
				InvokeNextRoutePosition(routePositionWaitTime);
			}
			break;
		case RouteItem.RouteItemType.load:
			if(MoveToRouteTarget(nextTarget.transform))
			{
				addRoutetargetNext(current);
				return false;
			}
			int ammount = 0;
			string[] loadingcargo = current.getOptions().Split('|');
			MCargo.CargoType cargoType = (MCargo.CargoType)System.Convert.ToInt32(loadingcargo[1]);
			if(loadingcargo[0] == "All")
			{
				ammount = Int32.MaxValue;
			}
			else if(loadingcargo[0].Substring(0,1) == "B")
			{
				ammount = GetCargoBoxSize()*System.Convert.ToInt32(loadingcargo[0].Substring(1));
			}
			else
			{
				ammount = System.Convert.ToInt32(loadingcargo[0]);
			}
			int capacityLeft = (loadingcargo[2] == "A") ? GetCargoCapacityLeft(cargoType) : Mathf.Clamp(ammount-GetAmmountOf(cargoType), 0, GetCargoCapacityLeft(cargoType));
			
			if(nextTarget.tag == "Unit")
			{
				Unit unitWithCargo = nextTarget.GetComponent<Unit>();
				int avalibleCargo = unitWithCargo.GetAmmountOf(cargoType);
				int fillIn = ammount <= avalibleCargo ? ammount : avalibleCargo;
				if(capacityLeft < fillIn)
				{
					fillIn = capacityLeft;
				}
				CargoDefrag();
				CargoTransfer(MCargo.GoodsOf(cargoType, fillIn));
				unitWithCargo.CargoTransfer(MCargo.GoodsOf(cargoType, -fillIn));
				InvokeNextRoutePosition(routePositionWaitTime);
			}
			if(nextTarget.tag == "Asteroid")
			{
				Asteroid target = (nextTarget.GetComponent<Asteroid>());
				MCargo.CargoBox[] cargoToTransfer = MCargo.GoodsOf(MCargo.CargoType.Mass, Mathf.Min(capacityLeft, target.GetAmountFromMinersOf(Owner, cargoType)));
				CargoDefrag();
				CargoTransfer(MCargo.GetGoodsCopy(cargoToTransfer));
				target.TransferCargoFromMiners(Owner, MCargo.Negate(cargoToTransfer));
				InvokeNextRoutePosition(routePositionWaitTime*4);
			}
			break;
		case RouteItem.RouteItemType.unload:
			if(MoveToRouteTarget(nextTarget.transform))
			{
				addRoutetargetNext(current);
				return false;
			}
			if(nextTarget.tag == "Unit")
			{
				Unit unitWithNeed = nextTarget.GetComponent<Unit>();
				string[] unloadingCargo = current.getOptions().Split('|');
				MCargo.CargoType transferType = (MCargo.CargoType)System.Convert.ToInt32(unloadingCargo[1]);
				int ammountHere = GetAmmountOf(transferType);
				int ammountUnloaded = 0;
				if(unloadingCargo[0] == "All")
				{
					ammountUnloaded = Int32.MaxValue;
				}
				else if(unloadingCargo[0].Substring(0,1) == "B")
				{
					ammountUnloaded = unitWithNeed.GetCargoBoxSize()*System.Convert.ToInt32(unloadingCargo[0].Substring(1));
				}
				else
				{
					ammountUnloaded = System.Convert.ToInt32(unloadingCargo[0]);
				}
					
				int unitNeed = (unloadingCargo[2] == "A") ? unitWithNeed.GetCargoCapacityLeft(transferType) : Mathf.Clamp(ammountUnloaded-unitWithNeed.GetAmmountOf(transferType), 0, unitWithNeed.GetCargoCapacityLeft(transferType));
				int transferAmmount = ammountUnloaded <= ammountHere ? ammountUnloaded : ammountHere;
				if(unitNeed < transferAmmount)
				{
					transferAmmount = unitNeed;
				}
				CargoTransfer(MCargo.GoodsOf(transferType, -transferAmmount));
				unitWithNeed.CargoDefrag();
				unitWithNeed.CargoTransfer(MCargo.GoodsOf(transferType, transferAmmount));
			}
			InvokeNextRoutePosition(routePositionWaitTime);
			break;
		case RouteItem.RouteItemType.wait:
			InvokeNextRoutePosition(current.GetDelay());
			break;
		case RouteItem.RouteItemType.startMarker:
			if(routeTargets.Count > 1)
			{
				InvokeNextRoutePosition(Time.deltaTime);
			}
			break;
		default:
			break;
		}
		return true;
	}

	private bool MoveToRouteTarget(Transform target)
	{
		GamePiece nextGamePieceComponent = target.GetComponent<GamePiece>();
		if(nextGamePieceComponent == null)
		{
			return false;
		}

		if(nextGamePieceComponent == movementTarget)
		{
			return true;
		}

		float distance = (nextGamePieceComponent.transform.position-transform.position).sqrMagnitude;
		if(distance > ((nextGamePieceComponent.Radius+Radius+1)*(nextGamePieceComponent.Radius+Radius+1)))
		{
			setMovementTarget(nextGamePieceComponent);
			return isMoving();
		}
		return false;
	}

	private float routeWaitingSince;
	private float routePointWaitingUntil;
	private int routeLastBlockID;
	private float routeBlockStartTime;
	private float routeBlockEndTime;

	private void InvokeNextRoutePosition(float delay)
	{
		if(delay < Time.deltaTime)
		{
			delay = Time.deltaTime;
		}
		routeWaitingSince = Time.time;
		routePointWaitingUntil = routeWaitingSince+delay;
		if(routeTargets.Count > 0 && routeTargets[0].BlockID != 0)
		{
			if(routeLastBlockID != routeTargets[0].BlockID)
			{
				routeLastBlockID = routeTargets[0].BlockID;
				routeBlockStartTime = Time.time;
				routeBlockEndTime = routeBlockStartTime + GetRouteBlockDelay(routeTargets[0]);
			}
		}
		else
		{
			routeLastBlockID = 0;
			routeBlockStartTime = routeWaitingSince;
			routeBlockEndTime = routePointWaitingUntil;
		}
		if(!IsInvoking("handleNextRoutePosition"))
		{
			Invoke("handleNextRoutePosition", delay);
		}
	}

	public float GetRoutePointProgress()
	{
		if(routeTargets.Count == 0)
		{
			return 0;
		}
		if(routePointWaitingUntil <= Time.time)
		{
			return 1;
		}
		return (Time.time-routeWaitingSince)/(routePointWaitingUntil-routeWaitingSince);
	}

	public float GetRouteBlockProgress()
	{
		if(routeTargets.Count == 0)
		{
			return 0;
		}
		return (Time.time-routeBlockStartTime)/(routeBlockEndTime-routeBlockStartTime);
	}
	
	public BetterList<RouteItem> GetRouteBlock(int blockID)
	{
		if(blockID == 0)
		{
			return null;
		}
		BetterList<RouteItem> block = new BetterList<RouteItem>();
		for(int i=0; i < routeTargets.Count; i++)
		{
			if(routeTargets[i].BlockID == blockID)
			{
				block.Add(routeTargets[i]);
			}
		}
		return block;
	}

	public float GetRouteBlockDelay(RouteItem routeItem)
	{
		if(routeItem.BlockID == 0)
		{
			return routeItem.GetDelay();
		}
		float delay = 0;
		BetterList<RouteItem> block = GetRouteBlock(routeItem.BlockID);
		for(int i=0; i < block.size; i++)
		{
			delay += block[i].GetDelay();
		}
		return delay;
	}

	public RouteItem getNextRouteTarget()
	{
		return routeTargets[0];
	}
	
	public RouteItem[] getRouteTargets()
	{
		return routeTargets.ToArray();
	}

	public void DebugRouteShow()
	{
	
		if(routeTargets.Count == 0)
		{
			Debug.Log("No Orders");
		}
		else
		{
			string dSring = string.Empty;
			int lastBlock = 0;
			foreach(RouteItem i in routeTargets)
			{
				if(i.BlockID != lastBlock)
				{
					lastBlock = i.BlockID;
					dSring += " BlockID:" + i.BlockID;
				}
				dSring += " I:"+i.getRouteItemType().ToString()+" d:"+i.GetDelay();
			}
			Debug.Log(dSring);
		}
	}
	
	/// <summary>
	/// Removes a target. If it is a movementTarget it might be destroyed in some cases, e.g. those generated by tapping.
	/// </summary>
	/// <param name='routeItem'>
	/// Target to remove.
	/// </param>
	public void RemoveRouteItem(RouteItem routeItem)
	{
		if(routeItem.getTarget() != null)
		{
			switch(routeItem.getRouteItemType())
			{
				case RouteItem.RouteItemType.buildStation:
				case RouteItem.RouteItemType.buildModule:
				case RouteItem.RouteItemType.finalizeBuild:
					Destroy(routeItem.getTarget());
					break;
				case RouteItem.RouteItemType.movement:
					if(routeItem.getTarget().tag == "RouteTarget")
					{
						Destroy(routeItem.getTarget());
					}
					break;
			}
		}
		routeTargets.Remove(routeItem);
	}
	
	public void clearRoute()
	{
		CancelInvoke("handleNextRoutePosition");
		CancelInvoke("handleRoutePosition");
		while(routeTargets.Count > 0)
		{
			RemoveRouteItem(routeTargets[0]);
		}
		routeTargets.Clear();
		routeStatus = RouteStatus.idle;
	}

	public bool HasWeapons() { return (weapons == null) ? false : (weapons.Length > 0); }

	public float GetAmmunitionFactor()
	{
		if(weapons == null)
			return 1;
		int maxAmmo = 0;
		int actAmmo = 0;
		for(int i=0; i < weapons.Length; i++)
		{
			if(weapons[i] != null)
			{
				maxAmmo += weapons[i].MaxAmmunition;
				actAmmo += weapons[i].Ammunition;
			}
		}
		if(maxAmmo == 0)
			return 0;
		return (float)actAmmo/(float)maxAmmo;
	}

	public virtual bool RequestReload()
	{
		if(lastTimeReloadCalled+30 < Time.time)
		{
			if(MReload.RequestReload(this))
			{
				lastTimeReloadCalled = Time.time;
				return true;
			}
		}
		return false;
	}

	public int GetMassToReload()
	{
		if(weapons == null)
			return 0;
		int reloadWeapons = 0;
		for(int i=0; i < weapons.Length; i++)
		{
			if(weapons[i] != null && (weapons[i].ReloadBy == Weapon.ReloadMode.Unit))
			{
				reloadWeapons += weapons[i].GetMassToReload();
			}
		}
		return reloadWeapons;
	}

	public int ReloadWeapons()
	{
		int reloadWeapons = 0;
		for(int i=0; i < weapons.Length; i++)
		{
			if(weapons[i] != null && (weapons[i].ReloadBy == Weapon.ReloadMode.Unit))
			{
				weapons[i].Reload();
			}
		}
		return reloadWeapons;
	}
}
