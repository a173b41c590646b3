/*
 * Drives a networked projectile that flies straight ahead each frame, may steer toward its target,
 * and arms once it has travelled far enough. It explodes on proximity or on a trigger hit, then
 * damages, disables or slows units, damages shields, or removes drones and other projectiles. The
 * Initialize RPC must run first: until it sets owner, target and the initialized flag, Update does
 * nothing. The triggered flag, travelled distance and target are shared by Update, OnTriggerEnter
 * and Explode so that one hit resolves once. Effects apply only on the client handling the victim,
 * and network destruction happens only on the client handling the owner.
 */
using UnityEngine;

public class Projectile : MonoBehaviour {
	/// <summary>
	/// Friendly shields and units are ignored on contact only while the projectile has travelled
	/// less than this distance.
	/// </summary>
	private const float passThroughFriendlyDistance = 30f;

	public enum TargetType {
		Unit = 0,
		Drone = 1,
		Asteroid = 2,
		P_Balistic = 3,
		P_fastRocket = 4,
		P_slowRocket = 5,
		P_Ray = 6,
		P_Strategic = 7
	};
	[SerializeField]
	private TargetType targetType; //Who shall fire at us?
	
	[SerializeField]
	private TargetType targetingType; //What is this projectile for?
	public TargetType PTargetType { get { return targetType; } }
	public TargetType TargetingType { get { return targetingType; } }

	[SerializeField]
	private float massCost = 1f; //Cost cargobay
	public float MassCost { get { return massCost; } }

	[SerializeField]
	private float speed = 20f; //Horizontal speed
	
	[SerializeField]
	private float expRadius = 0.2f; //Explosion Center
	public float ExplosionRadius { get { return expRadius; } }
	/// <summary>
	/// Set to expRadius squared in Start; the initializer value is overwritten.
	/// </summary>
	private float sqrExpRadius = 0.4f; //SqrExp
	
	public enum Effect {
		damage,
		disable,
		slowdown
	}
	[SerializeField]
	private Effect effect;
	public Effect EffectTyp { get { return effect; } }
	
	[SerializeField]
	private float damage = 1f; //Damage Normal
	public float Damage { get { return damage; } }
	[SerializeField]
	private int armourPenetration;
	public int ArmourPenetration { get { return armourPenetration; } }
	[SerializeField]
	private int shieldPenetration;
	public int ShieldPenetration { get { return shieldPenetration; } }
	
	[SerializeField]
	private float explosionForce = 2f; //Force Normal
	
	[SerializeField]
	private float range = 20f; //Range
	public float Range { get { return range; } }
	
	[SerializeField]
	private bool followTarget; //Follow?
	public bool FollowTarget { get { return followTarget; } }
	[SerializeField]
	private float followMaxAngle = 180f; //Follow angle
	
	[SerializeField]
	private float armingD = 5f; //Distance when directHit allowed
	public float ArmingDistance { get { return armingD; } }
	/// <summary>
	/// Squared trigger distance set by SetTarget; Update compares the squared distance to the
	/// target against a ninth of it.
	/// </summary>
	private float expDistance = 0.1f; //Radius of target.

	[SerializeField]
	private float straightD;
	private AFPlayer owner;
	public AFPlayer Owner {
		get { return owner; }
		set {
			owner = value;
			// Buffered, so clients that join later still receive the owner through SyncOwner.
			networkView.RPC("SyncOwner", RPCMode.OthersBuffered, value.ID);
		}
	}
	
	[RPC]
	private void SyncOwner(int afPlayerId)
	{
		owner = NetworkMaster.Instance.GetAfPlayer(afPlayerId);
		
		if (owner == null) {
			Debug.Log("PlayerId:" + afPlayerId + " invalid!");
			return;
		}
	}
	private bool alive = true;
	public bool Alive { get { return alive; } }
	/// <summary>
	/// Lets another projectile's Explode see this one as already dead and skip a second network
	/// destroy.
	/// </summary>
	public void ShallDie() {
		alive = false;
	}

	[SerializeField]
	private GameObject explosionPrefab;
	[SerializeField]
	private GameObject muzzleEffectPrefab;

	
	private Transform target;
	private Vector3 toTarget;
	private bool triggered;
	private bool initialized = false;
	private float distance;
	
	[RPC]
	public void Initialize(NetworkViewID TargetNetViewId, int afPlayerId) {
		// Also resolves the target's transform, which is passed to SetTarget only if the owner
		// lookup succeeds.
		Transform netViewOwner = NetworkView.Find(TargetNetViewId).transform;
		
		owner = NetworkMaster.Instance.GetAfPlayer(afPlayerId);
	
		if (owner == null) {
			Debug.Log("PlayerId:" + afPlayerId + " invalid!");
			return;
		}
		
		// initialized is still false here, so SetTarget does not broadcast SyncTarget for this
		// first target.
		SetTarget(netViewOwner);
		
		initialized = true;
	}
	
	[RPC]
	public void SyncTarget(NetworkViewID netViewId) {
		Transform netViewOwner = NetworkView.Find(netViewId).transform;
		target = netViewOwner;
	}
	
	public void SetTarget(Transform t) {
		// If no branch below matches, target stays null and Update later destroys the projectile
		// on the owner's client.
		target = null;
		if (targetingType == TargetType.Unit) {
			if (t.tag == "Unit" || t.tag == "CaUnit" || t.tag == "TestDummy") {
				expDistance = t.GetComponent<Unit>().Radius;
				// Averages the two radii only when the explosion is smaller. Example: expRadius
				// 0.2 and unit radius 1 give 0.6, squared 0.36, and Update triggers within
				// sqrt(0.36/9) = 0.2 units.
				expDistance = expRadius<expDistance?(expRadius+expDistance)/2:expDistance;
				expDistance *= expDistance;
				target = t;
				
			} else if (t.tag == "projectile") {
				// Already squared; after the division by 9 in Update this triggers within about
				// 0.067 units.
				expDistance = 0.04f;
				target = t;
			}
		} else if (targetingType == TargetType.Drone && t.tag == "Drone") {
			expDistance = t.GetComponent<Drone>().Radius;
			expDistance = expRadius<expDistance?(expRadius+expDistance)/2:expDistance;
			expDistance *= expDistance;
			target = t;
		} else if (targetingType == TargetType.Asteroid && t.tag == "Asteroid") {
			expDistance = t.GetComponent<Asteroid>().Radius;
			expDistance = expRadius<expDistance?(expRadius+expDistance)/2:expDistance;
			expDistance *= expDistance;
			target = t;
		} else if (t.tag == "projectile") {
			expDistance = 0.04f;
			target = t;
		}
		
		if (target!=null && initialized) { //SyncTarget is incoming later
			networkView.RPC("SyncTarget", RPCMode.Others, t.networkView.viewID);
		}
	}
	
	private void Start() {
		gameObject.tag = "projectile";
		sqrExpRadius = expRadius*expRadius;
		
		// 180 means snap to the target each frame; lower values turn at most this many degrees per
		// second.
		followMaxAngle = Mathf.Clamp(followMaxAngle, 20f, 180f);
		
		// The collider stays off until Update has counted more than armingD of travel.
		collider.enabled = false;
		
		if (muzzleEffectPrefab) {
			GameObject muzzleVFX = Instantiate(muzzleEffectPrefab, transform.position, transform.rotation) as GameObject;
			Destroy(muzzleVFX, muzzleVFX.particleSystem.duration);
		}
	}
	
	private void Update() {
		if (!initialized) {
			return;
		}
		
		if (triggered) {
			return;
		}
		
		// A lost or rejected target ends the projectile, but only the owner's client performs the
		// network destroy.
		if (target == null || target.transform == null) { //no target
			if (Owner.IsHandledByLocalClient()) {
				Network.RemoveRPCs(networkView.viewID);
				Network.Destroy(networkView.viewID);
			}
			return;
		}			
		
		//arm projectile
		if (!collider.enabled && distance > armingD) {
			collider.enabled = true;
		}
		
		toTarget = (target.transform.position - transform.position);
		
		// Steering starts only after straightD has been travelled.
		if (followTarget && distance >= straightD) {//turn to target
			if (followMaxAngle == 180f) { //direct
				transform.rotation = Quaternion.LookRotation(toTarget);
			} else { //smooth
				transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(toTarget), followMaxAngle * Time.deltaTime);
			}
		}
		
		Vector3 toTravel = Vector3.forward * speed * Time.deltaTime;
		
		transform.Translate(toTravel);
		// distance is path length travelled, not distance from the launch point, and drives
		// arming, steering and range.
		distance += toTravel.magnitude;
		
		if (distance >= range) { //no target
			if (Owner.IsHandledByLocalClient()) {
				Network.RemoveRPCs(networkView.viewID);
				Network.Destroy(networkView.viewID);
			}
		} else if (toTarget.sqrMagnitude <= (expDistance / 9)) {
			
			triggered = true;
			Explode();
			//target close enough
		}
	}
	
	private void OnTriggerEnter(Collider other) {
		if (triggered) { //one hit allowed only
			return;
		}
		if (distance < armingD) { //not armed
			return;
		}
		
		if (other.tag == "Untagged") {
			return;
		}
		
		if (other.tag == "Shield") { //collided with a shield
			MPartShield tS = other.transform.GetComponent<MPartShield>();
			if (tS) {
				// Beyond passThroughFriendlyDistance, friendly shields stop the projectile just
				// like enemy ones.
				if (!owner.IsEnemyOf(tS.Owner) && distance < passThroughFriendlyDistance) {
					return;
				}
				triggered = true;
				
				// Clearing the prefab afterwards keeps any later Explode call from spawning a
				// second effect.
				if (explosionPrefab != null && !Application.isLoadingLevel) {
					GameObject eRef = Instantiate(explosionPrefab, transform.position, transform.rotation) as GameObject;
					eRef.particleSystem.Play();
					Destroy(eRef, eRef.particleSystem.duration);
					explosionPrefab = null;
				}
				
				// Shield damage is applied only on the client that handles the shield's owner.
				if (tS.Owner.IsHandledByLocalClient()) {
					tS.ReceiveDmg(damage, shieldPenetration);
				}
					
				if (Owner.IsHandledByLocalClient()) {
					Network.RemoveRPCs(networkView.viewID);
					Network.Destroy(networkView.viewID);
				}
			}
		} else if (other.tag == "Unit" || other.tag == "CaUnit") { //hit target explicitly
			
			Unit eU = other.transform.GetComponent<Unit>();
			if (eU) {
				if (!owner.IsEnemyOf(eU.Owner) && distance < passThroughFriendlyDistance) {
					return;
				}
				if (eU.Owner.IsHandledByLocalClient()) {
					// Makes Explode treat this unit as the target, so it receives a full hit
					// instead of a distance-scaled one.
					target = other.transform; //Force explode to process effect
				}
				triggered = true;
				Explode();
			} 
		} else {
			//test dummy, asteroid or projectile randomly triggered
			if (target == other.transform || other.tag != "projectile") {
				triggered = true;
				Explode();
			}
		}
	}
	
	private void Explode() {
		// An unarmed explosion clears the prefab, which skips every effect below and leaves only
		// the network destroy.
		if (distance < armingD) { //should not occur
			explosionPrefab = null;
		}
		
		if (explosionPrefab != null && !Application.isLoadingLevel) {
			GameObject eRef = Instantiate(explosionPrefab, transform.position, transform.rotation) as GameObject;
			eRef.particleSystem.Play();
			Destroy(eRef, eRef.particleSystem.duration);
			explosionPrefab = null;
			
			if (targetingType == TargetType.Unit) {
				// Radii above 2 use an area search; smaller ones hit only the target.
				if (this.expRadius > 2) {
					bool targetMounted = false;
					Collider[] colliders = Physics.OverlapSphere(transform.position, expRadius);
					for (int i=0; i<colliders.Length; i++) {
						Unit eU = colliders[i].transform.GetComponent<Unit>();
						if (eU != null) {
							if (!eU.IsPhantom()) {
								if (colliders[i].transform == target) {
									DealEffect(eU, true);
									targetMounted = true;
								} else {
									DealEffect(eU, false);
								}
							}
						}	
					
						//Shields can be in multiple radi at once
						MPartShield tS = colliders[i].transform.GetComponent<MPartShield>();
						if (tS != null && tS.Owner.IsHandledByLocalClient()) {
							// Shields use no radius offset, so scaling comes from centre distance
							// alone.
							tS.ReceiveDmg(damage * DistanceFactor(((colliders[i].transform.position-transform.position).sqrMagnitude),0f), shieldPenetration);
						}

					}
					
					// Fallback when the target's collider was not inside the sphere: a full hit if
					// it is within 1.5 unit radii, e.g. radius 2 allows 3 units.
					if (!targetMounted && target!=null) {
						Unit eU = target.GetComponent<Unit>();
						if (eU != null) {
							if (eU.Radius * 1.5 >= (transform.position - target.transform.position).magnitude) {
								DealEffect(eU, true);
							}
						}
					}
				} else if (target != null) { //Singletarget only
					Unit eU = target.GetComponent<Unit>();
					if (eU != null) {
						if (eU.Radius * 1.5 >= (transform.position - target.transform.position).magnitude) {
							DealEffect(eU, true);
						}
					}
				}
			} else if (targetingType == TargetType.Drone) {
				if (Owner.IsHandledByLocalClient()) {
					Drone d = target.GetComponent<Drone>();
					// Alive guards against two projectiles both destroying the same drone.
					if (d.Alive) {
						d.ShallDie();
						Network.RemoveRPCs(target.networkView.viewID);
						Network.Destroy(target.networkView.viewID);
					}
				}
			} else if (targetingType == TargetType.Asteroid) {
				//nothing yet
			} else {//destroyed laser rocket etc
				// Random.Range on integers returns 0 to 9, so values 0 to 6 succeed, 7 in 10.
				if (Owner.IsHandledByLocalClient() && Random.Range(0,10) < 7 ) { //70%
					Projectile p = target.GetComponent<Projectile>();
					if (p.Alive) {
						p.ShallDie();
						Network.RemoveRPCs(target.networkView.viewID);
						Network.Destroy(target.networkView.viewID);
					}
				}
			}
		}
		
		// Runs for every outcome, including unarmed or repeated explosions.
		if (Owner.IsHandledByLocalClient()) {
			Network.RemoveRPCs(networkView.viewID);
			Network.Destroy(networkView.viewID);
		}
	}

	private void OnDestroy() {
	}
	
	private void DealEffect(Unit hitUnit, bool forceFullHit) {
		
		// Each client applies effects only to units it handles, so a hit is not applied twice
		// across the network.
		if (!hitUnit.Owner.IsHandledByLocalClient()) {
			return;
		}
		
		float dmgToDeal = 0;
		if (forceFullHit) {
			dmgToDeal = damage;
		} else {
			dmgToDeal = damage * DistanceFactor(((hitUnit.transform.position-transform.position).sqrMagnitude), hitUnit.Radius);
		}
			
		// Scaled damage below 1 is dropped entirely, effect included.
		if (dmgToDeal < 1) {
			return;
		}
		
		switch (effect) {
		case Effect.damage:
			hitUnit.ReceiveDmg(dmgToDeal, armourPenetration);
				if (hitUnit.transform.rigidbody) {
				hitUnit.transform.rigidbody.AddExplosionForce(explosionForce, transform.position, expRadius);
			}

			break;
		case Effect.disable:
			hitUnit.DisableUnit(dmgToDeal);
			// Passes the unit's own armour as penetration, so this 1-point hit accompanies the
			// effect.
			hitUnit.ReceiveDmg(1, hitUnit.Armour);
			
			break;
		case Effect.slowdown:
			// Capped at 10 so the factor stays between 0 and 1. Example: 4 multiplies
			// MovementFactor by 0.6, and 10 sets it to 0.
			if (dmgToDeal > 10) {
				dmgToDeal = 10;
			}
			hitUnit.MovementFactor = hitUnit.MovementFactor*((10-dmgToDeal)/10);
			hitUnit.ReceiveDmg(1, hitUnit.Armour);
			
			break;
		}
	}
	
	private float DistanceFactor(float sqrD, float unitR) {

		// Subtracts the squared unit radius so distance is measured to the unit's edge, never
		// below zero.
		sqrD = Mathf.Clamp(sqrD-unitR*unitR, 0, sqrD);
		// The squared distance is compared with expRadius as it stands.
		if (sqrD<expRadius) { //expradius calced squared
			return 1;
		}
		
		// Example: expRadius 4 (sqrExpRadius 16), squared distance 12 and radius 1 give 11, and
		// the factor is 1 - 11/16 = 0.3125. At 16 or more it is 0, and any value still outside the
		// first check is capped at 0.95.
		return 1-Mathf.Clamp(sqrD/sqrExpRadius, 0.05f, 1f);
		
	}

	private void OnApplicationQuit() {
		// With the prefab cleared, a later Explode or shield hit spawns no effect.
		explosionPrefab = null;
	}
}
