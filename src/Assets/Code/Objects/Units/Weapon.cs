using UnityEngine;

public class Weapon : MonoBehaviour
{
	public enum ReloadMode
	{
		Unit = 0,
		Self
	}

	private const float checkTime = 2.0f;		// after each n seconds a weapon newly check if there is an target

    [SerializeField]
	private GameObject turret;				//objects which hold weapon and rotate to target
	public GameObject Turret
	{
		get{
			return turret;
		}
		set{
			turret = value;
		}
	}

    [SerializeField]						//indicates whether this weapon will fire on-sight or wait for command
	private bool autoFire = true;
 	public bool AutoFire
	{
		get{
			return autoFire;
		}
	}

    [SerializeField]
	private bool turretTurnToTarget;
    [SerializeField]
	private float turretmaxAngle;
    [SerializeField]
	private Transform turretMuzzle;
	
    [SerializeField]
	private GameObject projectilePrefab;
    [SerializeField]
	private float reloadTime = 2.0f;		//time in seconds the weapon will wait after firing, once this time runs out the weapon will reload
    [SerializeField]
	private float reloadTimeJitter = 0.1f;
    [SerializeField]
	private bool ignoreHoldFire;
	public float ReloadTime
	{
		get{
			return reloadTime;
		}
	}
	public float CoolDownTime
	{
		get{
			if(timeToFire <= Time.time)
				return 0f;
			return timeToFire - Time.time;
		}
	}

	public float CoolDownFactor
	{
		get{
			if(timeToFire <= Time.time)
				return 0f;
			return (timeToFire - Time.time) / reloadTime;
		}
	}

	private float range;
	public float Range
	{
		get{
			return range;
		}
	}

    [SerializeField]
	private int maxAmmunition = 20;
	private int ammunition;
	public int MaxAmmunition
	{
		get{
			return maxAmmunition;
		}
	}
	public int Ammunition
	{
		get{
			return ammunition;
		}
		set{
			ammunition = Mathf.Clamp( value, 0, maxAmmunition );
		}
	}
    [SerializeField]
	private ReloadMode reloadMode = ReloadMode.Unit;
	public ReloadMode ReloadBy
	{
		get{
			return reloadMode;
		}
	}

    [SerializeField]
	protected MCargo.CargoBox[] buildCost;
	public MCargo.CargoBox[] BuildCost
	{
		get{
			return MCargo.GetGoodsCopy(buildCost);
		}		
	}

    [SerializeField]
	private float buildTime = 2.0f;
	public float BuildTime
	{
		get{
			return buildTime;
		}
	}

	[SerializeField]
	private BuildCondition buildCondition;
	private Unit parentUnit;
	private int weaponSlotIndex = -1;

	private Projectile projectilePrefabProjectile;

	private GameObject target;
	private Projectile.TargetType targetingType;
	public Projectile.TargetType TargetingType{
		get{
			return targetingType;
		}
	}

	//---
	public Projectile.Effect Effect{
		get{
			return projectilePrefabProjectile.EffectTyp;
		}
	}
	public float Damage
	{
		get{
			return projectilePrefabProjectile.Damage;
		}
	}
	
	public float ExplosionRadius
	{
		get{
			return projectilePrefabProjectile.ExplosionRadius;
		}
	}
	public int ArmourPenetration
	{
		get{
			return projectilePrefabProjectile.ArmourPenetration;
		}
	}
	public int ShieldPenetration
	{
		get{
			return projectilePrefabProjectile.ShieldPenetration;
		}
	}
	
	public bool FollowTarget
	{
		get{
			return projectilePrefabProjectile.FollowTarget;
		}
	}

	private float timeToFire;		//timespan after which the weapon will shoot again
	private float timeToCheck;	//timespan after which the weapon will newly check if there is an target

	void Awake()
	{
		projectilePrefabProjectile = projectilePrefab.GetComponent<Projectile>();
		
		range = projectilePrefabProjectile.Range;
		targetingType = projectilePrefabProjectile.TargetingType;
		if (reloadTime < 1.0f) 
		{
			reloadTime = 1.0f;
		}
		
		if (range < 10.0f) 
		{
			range = 10.0f;
		}

		ammunition = maxAmmunition;
	}

	void Start()
	{
		Init();
	}

	private void Init()
	{
		parentUnit = transform.parent.GetComponent<Unit>();
		Weapon[] weapons = parentUnit.getWeapons();
		for(int i = 0; i < weapons.Length; i++)
		{
			if(weapons[i] && weapons[i] == this)
				weaponSlotIndex = i;
		}
		if(weaponSlotIndex < 0)
			Destroy(this);

		if(reloadTime <= 0.0f)
			reloadTime = 2.0f;

		reloadTimeJitter = Mathf.Clamp(reloadTimeJitter, 0.0f, reloadTime * 0.5f);
	}

	void Update () {
		if( parentUnit == null )
		{
			Init();
			return;
		}

		if(parentUnit.Owner == null)
		{
			return;
		}

		if(parentUnit.IsPhantom()){
			return;
		}

		if( !parentUnit.IsOperational() ) return;

		if( (parentUnit.AttackMode == Unit.AttackModes.holdFire) && !ignoreHoldFire ){
			return;
		}

		if(target != null)
		{
			if(turretTurnToTarget)
				turret.transform.LookAt(target.transform);
			
			if(!parentUnit.Owner.IsHandledByLocalClient())
			{
				return;
			}

			if(timeToFire <= Time.time){
				if(ammunition > 0){
					if( parentUnit.IsDisabled ){
						timeToFire = Time.time + 2.0f;
						return;
					}
					if(!SetTarget(target.transform)){
						AcquireTarget();
						if(target == null)		// after retargeting, maybe no new target was found in range
							return;
						parentUnit.networkView.RPC("SetWeaponTarget",RPCMode.Others, weaponSlotIndex, target.networkView.viewID);
					}
					Fire();
				}
				if(ammunition < maxAmmunition * 0.3f)		// weapon almost out of ammo. ask the unit for a refill
				{
					if(reloadMode == ReloadMode.Unit)	// reload is taken from unit
					{
						parentUnit.RequestReload();
					}
					else	// this weapons reloads on its own. it requires ammo from the unit
					{
						MCargo.CargoBox[] needed = MCargo.GoodsOf(MCargo.CargoType.Mass, -GetMassToReload());
						if( parentUnit.CargoCheck(needed) )
						{
							parentUnit.CargoTransfer(needed);
							Reload();
						}else{
							parentUnit.Owner.MessageHandler("IGSM-AmoNMass|" + parentUnit.unitName, parentUnit, MCargo.Negate(needed));
						}
					}
				}
			}
		}else{
			if(timeToCheck <= Time.time)
			{
				timeToCheck = Time.time + checkTime;
				AcquireTarget();
				if(target != null)
					parentUnit.networkView.RPC("SetWeaponTarget",RPCMode.Others, weaponSlotIndex, target.networkView.viewID);
				if(ammunition < maxAmmunition * 0.2f)		// weapon almost out of ammo. ask the unit for a refill
				{
					parentUnit.RequestReload();
				}
			}
		}

	}

	// Sets the desired target to the given Transform
	// returns true if Setting was succesful, false otherwise
	public bool SetTarget(Transform t)
	{
		if(parentUnit == null)		// unit is already destroyed
			return false;
		if(CanTransformBeDamaged(t))
		{
			Vector3 toTarget = t.position - turret.transform.position;
			
			if(Vector3.Angle(transform.forward,toTarget) <= turretmaxAngle && toTarget.sqrMagnitude <= range * range 
			  && toTarget.sqrMagnitude >= projectilePrefabProjectile.ArmingDistance * projectilePrefabProjectile.ArmingDistance)
			{
				target = t.gameObject;
				return true;
			}
		}
		return false;
	}

	public bool Fire(Transform t)
	{
		if((target == null || target.transform != t) && !SetTarget( t ))
			return false;
		bool ret = Fire();
		target = null;
		return ret;
	}
	
	private bool Fire()
	{
		if(target == null) return false;
		if(timeToFire > Time.time || ammunition <= 0) return false;
		
		GameObject projectile = (GameObject) Network.Instantiate(projectilePrefab, turretMuzzle.position, turret.transform.rotation, GameSettings.NetGroup.InGame.GetHashCode() );

		projectile.networkView.RPC("Initialize",RPCMode.AllBuffered, target.networkView.viewID, parentUnit.Owner.ID);
		
		timeToFire = Time.time + reloadTime + Random.Range(-reloadTimeJitter,reloadTimeJitter);
		parentUnit.LastFireTime = Time.time;
		ammunition--;
		return true;
	}
	
	public void TimeToCheckIn(float t)
	{
		timeToCheck = Time.time + t;
	}

	private void AcquireTarget()
	{
		if(!autoFire) return;
		target = null;
		
		if( parentUnit.ManualAttackTarget != null && SetTarget( parentUnit.ManualAttackTarget.transform) ){	// Setting Target of new ManualTarget was succesful
			return;
		}

		Transform t;
		Transform[] tl = parentUnit.TargetsInRange;
		for(int i = 0; i < tl.Length; i++)
		{
			t = tl[i];
			if(t != null && SetTarget(t))	// Setting Target was succesful
			{
				return;
			}
		}
		for(int i = 0; i < tl.Length; i++)		// found a possible target in range, but refraining, because is not allowed to fire
		{
			t = tl[i];
			if(t != null && CanTransformBeDamaged(t))
			{
				if( (transform.position - t.position).sqrMagnitude <= range * range )
				{	// ask targeter for extra target calculation
					parentUnit.EnemyInRange( t );
					return;
				}
			}
		}
	}

public bool CanTransformBeDamaged(Transform t)
	{
		if(parentUnit == null)		// unit is already destroyed
			return false;
		if(parentUnit.Owner == null)
			return false;
		if(t.tag == "TestDummy")		//TestDummy is always vulnerable
		{
			return true;
		}
		if(targetingType == Projectile.TargetType.Unit)
		{
			Unit targetUnit = t.GetComponent<Unit>();
			if(! targetUnit) return false;
			if(! targetUnit.IsVisibleFor( parentUnit.Owner, true ) ) return false;
			if(projectilePrefabProjectile.ShieldPenetration > 0) return true;	// if weapon can penetrate shields, it ignores all QUAL checks
			if(targetUnit.Armour - projectilePrefabProjectile.ArmourPenetration > 8) return false;
			if((!FollowTarget) && (targetUnit.CanMove() )) return false;		// unit can not be hit, because of canwalk and weapon_followtarget = false
			return true;		// quality check is succesful
		}else if(targetingType == Projectile.TargetType.Drone){
			Drone targetDrone = t.GetComponent<Drone>();
			if(!targetDrone) return false;
			return true;		// quality check is succesful
		}else if(targetingType == Projectile.TargetType.Asteroid){
			Asteroid targetAsteroid = t.GetComponent<Asteroid>();
			if(!targetAsteroid) return false;
			return true;
		}else if(t.tag == "projectile"){
			Projectile targetProjectile = t.GetComponent<Projectile>();
			if(!targetProjectile)return false;
			if(targetingType != targetProjectile.PTargetType)return false;
			return true;
		}else
			return false;
	}
	
	// returns the objects Qualifications for beeing hit
	public static bool IsTEnemyOfP(Transform t, AFPlayer p)
	{
		if(p == null) return false;
		if(t.tag == "TestDummy")			//TestDummy is always vulnerable
		{
			return true;			
		}
		if(t.tag == "Unit" || t.tag == "CaUnit"){
			Unit targetUnit = t.GetComponent<Unit>();

			if(targetUnit == null) return false;
			if(targetUnit.Owner == null) return false;

			if(targetUnit.IsPhantom()) return false;	// unassigned units can not be shot
			if(!targetUnit.IsVisibleFor( p , true ) ) return false;
			if(!targetUnit.Owner.IsEnemyOf( p )) return false;

			return true;		// quality check is succesful
		}else if(t.tag == "Drone"){
			Drone targetDrone = t.GetComponent<Drone>();
			if(!targetDrone)return false;
			if(!t.renderer.enabled)return false;			// hidden drone
			if(!targetDrone.Owner.IsEnemyOf(p)) return false;
			return true;		// quality check is succesful
		}else if(t.tag == "Asteroid"){
			Asteroid targetAsteroid = t.GetComponent<Asteroid>();
			if(!targetAsteroid) return false;
			return true;
		}else if(t.tag == "projectile"){
			Projectile targetProjectile = t.GetComponent<Projectile>();
			if(!targetProjectile)return false;
			if(!targetProjectile.Owner.IsEnemyOf(p))return false;
			return true;
		}else
			return false;
	}

	//Will return buildConditions for the weapons
	public BuildCondition getBuildConditions()
	{
		return buildCondition;
	}

	//Returns if the unit can be build with the given build conditions
	public bool IsBuildable(BuildCondition[] buildConditionsMeet)
	{
		if(buildCondition.ability == Module.Abilitys.none)
			return true;
		
		for(int i = 0 ; i < buildConditionsMeet.Length; i++)
		{
			if(buildCondition.isMeetBy(buildConditionsMeet[i]))
			{
				return true;
			}
		}
		return false;
	}

	public int GetMassToReload()
	{
		return Mathf.CeilToInt( projectilePrefabProjectile.MassCost * (maxAmmunition - ammunition ) );
	}

	public void Reload()
	{
		ammunition = maxAmmunition;
	}
}
