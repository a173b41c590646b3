/*
 * Runs per-tick strategy for armed AI units. Each tick copies a manual attack target into the
 * player's last attacked target, if that is empty, and stops movement aimed elsewhere. An idle
 * unit then picks a target in priority order: a help request less than 30 s old near the last
 * point of attack, then the last attacked target, then the last spotted target, then an attackable
 * enemy near the last point of attack. FindGroupToAttack gathers idle battle units near the
 * target. It attacks only when the wave is large enough and a scout is nearby; otherwise it calls
 * a scout over.
 */
using UnityEngine;

/// <summary>
///  This script controlls every Unit with a weapon.
/// </summary>
public class AIBBattleUnit : AIBehaviour {
	
	void Start () {
		base.Start();
	}
	
	protected override bool OnTick() {
		// Abort if start fails
		if(!base.OnTick())
			return false;
		
		if(SubjectUnit.ManualAttackTarget != null) {
			if(SubjectUnit.Owner.aiPlayer.lastAttakedTarget == null) {
				SubjectUnit.Owner.aiPlayer.lastAttakedTarget = SubjectUnit.ManualAttackTarget.gameObject;				
			}
			
			if(SubjectUnit.isMoving() && SubjectUnit.getMovementTarget() != SubjectUnit.ManualAttackTarget) {
				SubjectUnit.stopMovement();
			}
		}       
		
		// Send units to Battle
		if(SubjectUnit.IsIdle()) {			
			// Handle help-requests
			if(SubjectUnit.Owner.aiPlayer.lastHelpRequested != null) { // Help-Request last 30 second
				// A help request expires 30 s after it was made. Clearing it ends this tick's
				// choice, because the other options are else-branches.
				if(SubjectUnit.Owner.aiPlayer.lastHelpRequested.TimeHelpRequested + 30f < Time.time) {
					SubjectUnit.Owner.aiPlayer.lastHelpRequested = null;
				}
				else {					
					// Help requests search a 200-unit radius; the last-point fallback below
					// searches only 100.
					Transform target = FindTargetNear(SubjectUnit.Owner.aiPlayer.LastPointOfAttack, 200);		
					if(target != null) {
						FindGroupToAttack(target);
					}
				}
			}
			// Or attack own last attacked
			else if(SubjectUnit.Owner.aiPlayer.lastAttakedTarget != null) {
				FindGroupToAttack(SubjectUnit.Owner.aiPlayer.lastAttakedTarget.transform);
			}

			// Or own last spotted target
			else if (SubjectUnit.Owner.aiPlayer.lastSpottedTarget != null) {
				FindGroupToAttack(SubjectUnit.Owner.aiPlayer.lastSpottedTarget.transform);
			}
			
			// Or near own last AttackPoint
			else if(SubjectUnit.Owner.aiPlayer.LastPointOfAttack != Vector3.zero) {
				Transform target = FindTargetNear(SubjectUnit.Owner.aiPlayer.LastPointOfAttack, 100);		
				if(target != null) {
					FindGroupToAttack(target);
					SubjectUnit.Owner.aiPlayer.lastAttakedTarget = target.gameObject;
				}
			}
			

		}
		return true;
	}
	
	public override void OnUnderAttack() {
	}
	
	private void FindGroupToAttack(Transform target) {		
		if(target == null)
			return;

		// 400 is an unsquared radius, squared to 160000 by FindAllIdle.
		AIBBattleUnit[] group = FindAllIdle(SubjectUnit.Owner, target.position, 400);
		if(group.Length >= SubjectUnit.Owner.aiPlayer.ActualTier.minWaveSize) {
			// 2500 is a squared limit, so the scout must be within 50 units of the first group
			// member.
			AIBScout scout = AIBScout.FindOneNear(SubjectUnit.Owner, group[0].transform.position, 2500);
			// The group also attacks without a nearby scout when the player's current help request
			// is itself a scout.
			if(scout != null || SubjectUnit.Owner.aiPlayer.lastHelpRequested is AIBScout) {
				if(scout != null)
					scout.FollowGroup(group);

				for (int index=0; index < group.Length; index++) {
					group[index].SubjectUnit.SetTarget(target.networkView.viewID);
				}
			}
			else {
				// With no scout nearby, the nearest scout at any distance is called to this unit,
				// and no attack is issued this tick.
				scout = AIBScout.FindOneNear(SubjectUnit.Owner, group[0].transform.position, float.MaxValue);
				if(scout != null) {
					scout.RequestAt(this.gameObject);
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the first overlapping collider that is an enemy and that at least one of this unit's
	/// weapons can damage. The order follows OverlapSphere's results, not distance.
	/// </summary>
	private Transform FindTargetNear(Vector3 position, float range) {
		Collider[] targets = Physics.OverlapSphere(position, range);
		for (int i=0; i < targets.Length; i++) {
			if( Weapon.IsTEnemyOfP(targets[i].transform, SubjectUnit.Owner) ) {
				Weapon[] weapons = SubjectUnit.getWeapons();
				foreach(Weapon weapon in weapons) {
					if( weapon.CanTransformBeDamaged(targets[i].transform) ) {
	                   	return targets[i].transform;
		           	}
				}
	        }
		}
		return null;
	}	
	
	// float maxDistance is unsquared!
	public static AIBBattleUnit[] FindAllIdle(AFPlayer player, Vector3 position, float maxDistance) {
		return FindAllIdle<AIBBattleUnit>(player, position, maxDistance*maxDistance);
	}	
	
	public static AIBBattleUnit FindOneNear(AFPlayer player, Vector3 position, float sqrDistMin = float.MaxValue) {
		return FindOneNear<AIBBattleUnit>(player, position, sqrDistMin);
	}
	
	public static AIBBattleUnit[] FindAllFor(AFPlayer player) {
		return FindAllFor<AIBBattleUnit>(player);
	}
}
