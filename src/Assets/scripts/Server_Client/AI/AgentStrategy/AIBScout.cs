using UnityEngine;
using System.Collections.Generic;

/// <summary>
///  This script controlls every Unit of itself moves to destination, if ivs has nothing to do
/// and tell the owner to give new orders to that unit to move there, if there something to do
/// on the way.
/// </summary>
public class AIBScout : AIBehaviour {
	private List<GameObject> knownAsteroids;
	private List<Transform> followGroup;
	
	// Use this for initialization
	void Awake () {
		base.Awake();
		knownAsteroids = new List<GameObject>();
		followGroup = new List<Transform>();
		// Ticks every 2 seconds.
		SleepTime = 2;
	}
	
	protected override bool OnTick () {
		// Abort if start fails
		if(!base.OnTick())
			return false;
		
		// Remove destroyed group members
		followGroup.RemoveAll(a => a == null);
		if(followGroup.Count > 0) {
			// Follows the group's first member only when it is farther than three unit radii (3² =
			// 9).
			if((followGroup[0].position-transform.position).sqrMagnitude > SubjectUnit.Radius*SubjectUnit.Radius*9) {
				SubjectUnit.setMovementTarget(followGroup[0].gameObject);
			}
		}

		// A spotted unit is recorded only when the player has none stored.
		if(SubjectUnit.Owner.aiPlayer.lastSpottedTarget == null) {
			Transform[] spotteds = SubjectUnit.TargetsInRange;
			for (int i=0; i < spotteds.Length && SubjectUnit.Owner.aiPlayer.lastSpottedTarget == null; i++) {
				if(spotteds[i] != null && spotteds[i].GetComponent<Unit>() != null)
					SubjectUnit.Owner.aiPlayer.lastSpottedTarget = spotteds[i].gameObject;
			}
		}
		
		// If Unit has no Destination or near it chose new one
		if(!SubjectUnit.isMoving()) {
			// nothing found search for next resource	
			if(!FindNextTarget()) {
				// Destroy Drone
				// Hack
				Network.RemoveRPCs(gameObject.networkView.viewID);
				// With no next target, the scout is destroyed across the network after its
				// buffered RPCs are removed.
				Network.Destroy(gameObject);
			}
		}
		else {
			CheckDroneRessources();
		}
		
		return true;
	}
	
	// Chooses one of the nearest unknown asteroids in range as next target.
	// returns true if one was found
	private bool FindNextTarget() {
		// Below 50 remaining range no target is chosen, which leads to the scout's removal.
		if(SubjectUnit.RemainingRange < 50)
			return false;
		
		Asteroid[] asteroids = Asteroid.Asteroids;
		SortedList<float, GameObject> distances = new SortedList<float, GameObject>();
						
		foreach(Asteroid asteroid in asteroids) {
			float squaredDistance = (asteroid.transform.position - SubjectUnit.transform.position).sqrMagnitude;
			// Checks if target in Range and better as the before known
			if(!knownAsteroids.Contains(asteroid.gameObject) && squaredDistance < SubjectUnit.RemainingRange*SubjectUnit.RemainingRange*0.25f && !distances.ContainsKey(squaredDistance)) {
				distances.Add(squaredDistance, asteroid.gameObject);
			}
		}
		if(distances.Count > 0) {
			// Random pick among the five nearest: the integer Random.Range excludes its upper
			// bound, giving index 0..4.
			GameObject choose = distances.Values[Random.Range(0, Mathf.Min(distances.Count, 5))];
			// A chosen asteroid is never chosen again by this scout.
			knownAsteroids.Add(choose);
			SubjectUnit.setMovementTarget(choose);
			return true;
		}
		return false;
	}
	
	// destroys existing Route and creats new Route to gameObject, with oneway
	public void RequestAt(GameObject target) {
		// A request for the current movement target leaves the route unchanged.
		if(SubjectUnit.getMovementTarget() && SubjectUnit.getMovementTarget().gameObject == target)
			return;
		
		// Create an emty Route
		SubjectUnit.stopAll();
		
		SubjectUnit.addRoutetarget(new RouteItem(RouteItem.RouteItemType.movement, target));
		SubjectUnit.addRoutetarget(new RouteItem(30f));
		
		SubjectUnit.startRoute();
	}

	public void FollowGroup(AIBehaviour[] AIBs) {
		// A new group replaces the previous one.
		followGroup.Clear();
		foreach(AIBehaviour AIB in AIBs) {
			followGroup.Add(AIB.transform);
		}
	}
	
	public static AIBScout FindOneNear(AFPlayer player, Vector3 position, float sqrDistMin = float.MaxValue) {
		return FindOneNear<AIBScout>(player, position, sqrDistMin);
	}
	
	public static AIBScout[] FindAllFor(AFPlayer player) {
		return FindAllFor<AIBScout>(player);
	}	
}
