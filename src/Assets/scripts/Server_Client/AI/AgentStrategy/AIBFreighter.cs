/*
 * Runs strategy for AI freighters. Start totals the cargo boxes over all holdCargo modules and
 * records the smallest per-box capacity. Each tick ends any route that lacks either a load or an
 * unload stop. The first RequestTransport overload finds up to maxSources miner or industry units
 * holding the goods within half the max range, then delegates to the second overload. The second
 * checks ownership and range, may request refuelling, and queues a load stop per good per source
 * followed by an unload at the destination. It rejects the whole route if its trip length exceeds
 * the max range.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
///  This script controlls every Freighter
/// </summary>
public class AIBFreighter : AIBehaviour {
	/// <summary>
	/// Start sets these. minBoxSize stays int.MaxValue when the unit has no cargo modules.
	/// </summary>
	private int boxCount = 0, minBoxSize = 0;
	
	// Use this for initialization
	void Awake () {
		base.Awake();
		SleepTime = 120;
	}

	// Use this for initialization
	void Start () {
		base.Start();
		
		boxCount = 0;
		minBoxSize = int.MaxValue;
		
		Module[] mcargos = SubjectUnit.getModulesWithAbility(Module.Abilitys.holdCargo);
		for (int i= 0; i< mcargos.Length; i++) {
			// This direct cast throws if a holdCargo module is not an MCargo.
			MCargo cargo = (MCargo) mcargos[i];
			boxCount += cargo.CapacityBoxes;
			if(cargo.CapacityPerBox < minBoxSize)
				minBoxSize = cargo.CapacityPerBox;
		}
	}
	
	protected override bool OnTick() {
		if(!base.OnTick())
			return false;
		
		if( SubjectUnit.isOnRoute() ) {
			CheckRoute();
		}
		
		return true;
	}
	
	// Removes every Station with only loading or unloading waypoints
	private void CheckRoute() {
		bool foundLoad = false, foundUnload = false;
		RouteItem[] routeItems = SubjectUnit.getRouteTargets();
		// The scan stops as soon as both kinds of stop have been seen.
		for(int i=0; i < routeItems.Length && (!foundLoad || !foundUnload); i++) {
			if( routeItems[i].getRouteItemType() == RouteItem.RouteItemType.load ) {
				foundLoad = true;
			}
			if( routeItems[i].getRouteItemType() == RouteItem.RouteItemType.unload ) {
				foundUnload = true;
			}
		}
		if(!foundLoad || !foundUnload) {
			// A route missing either kind of stop is cleared entirely, not trimmed.
			SubjectUnit.stopAll();
		}
	}

	// Handels the encapsulated process of creating a route which moves Goods from multiple Stations (max 10)
	// to one destination, possibly back when repeated
	public bool RequestTransport(Unit toUnit, MCargo.CargoBox[] goods, int maxSources = 4, bool repeat = false, bool maxCapacity = true) {
		if(!SubjectUnit.IsIdle())
			return false;
		
		if(!SubjectUnit.Owner.Equals(toUnit.Owner))
			return false;
		
		// Out-of-range values are clamped, so 0 becomes 1 and 25 becomes 10.
		maxSources = Mathf.Clamp(maxSources, 1, 10);
		goods = MCargo.OneBoxPerType(goods);
		MCargo.CargoBox[] negatedCargo = MCargo.Negate(MCargo.GetGoodsCopy(goods));
		
		// Find all Units with the needed goods
		Unit[] playerUnits = SubjectUnit.Owner.PlayerUnits;
		List<Unit> hasGoodsUnits = new List<Unit>();
		// Units are taken in PlayerUnits order until maxSources are found, so the first matches
		// win, not the nearest. The squared test with 0.25 means within half of MaxRange.
		for(int i=0; i < playerUnits.Length && hasGoodsUnits.Count < maxSources; i++) {
			if( playerUnits[i].GetUnitType() == Unit.UnitTypes.Miner ||
				playerUnits[i].GetUnitType() == Unit.UnitTypes.Industry) {
								
				if( (playerUnits[i].transform.position - transform.position).sqrMagnitude < SubjectUnit.MaxRange*SubjectUnit.MaxRange*0.25f) {
					if(playerUnits[i].CargoCheck(negatedCargo)) {
						hasGoodsUnits.Add(playerUnits[i]);
					}					
				}
			}
		}
		if(hasGoodsUnits.Count == 0)
			return false;
		
		return RequestTransport(hasGoodsUnits.ToArray(), toUnit, goods, repeat, maxCapacity);
	}

	// Handels the encapsulated process of creating a route which moves Goods from multiple Stations 
	// to one destination, possibly back when repeated
	public bool RequestTransport(Unit[] fromUnits, Unit toUnit, MCargo.CargoBox[] goods, bool repeat = false, bool maxCapacity = true) {
		if(!SubjectUnit.IsIdle())
			return false;
		
		if(fromUnits == null)
			return false;
		if(fromUnits.Length == 0)
			return false;
		foreach(Unit unit in fromUnits) {
			if(!SubjectUnit.Owner.Equals(unit.Owner))
				return false;
		}
	
		if(!SubjectUnit.Owner.Equals(toUnit.Owner))
			return false;
		
		// Check Range
		float tripLength, toFromSrc;
		// The range check uses only the first source: freighter to first source plus first source
		// to destination. For example, 30 + 50 = 80 must not exceed MaxRange.
		toFromSrc = (fromUnits[0].transform.position - transform.position).magnitude;			
		tripLength = toFromSrc + (toUnit.transform.position - fromUnits[0].transform.position).magnitude;
		if(SubjectUnit.MaxRange < tripLength)
			return false;			
		
		// Refuel if needed
		if(SubjectUnit.RemainingRange < tripLength)
			MRefuel.RequestRefuel(SubjectUnit);
		
		// As needed goods can be fetched possibly they all fit in one freight
		string cargoCountLoad = string.Empty;
		// With maxCapacity, each good gets boxCount / goods.Length boxes, at least 1. For example,
		// 10 boxes and 3 goods give "B3". Without it, the count is the good's own amount.
		if(maxCapacity) {
			int amount = boxCount/goods.Length;
			if(amount < 1)
				amount = 1;
			cargoCountLoad = "B" + amount;
		}
		
		// [amount|type|L ; repeat for unit], unload same
		goods = MCargo.OneBoxPerType(goods);
		SubjectUnit.SetRouteRepeating(repeat);
		for(int i=0; i < goods.Length; i++) {
			string cargoCount = cargoCountLoad;
			if(!maxCapacity)
				cargoCount += goods[i].Amount;
			
			// Each stop carries count|type|L; the unload stop reuses the same string.
			string cLoad = cargoCount + "|" + (int)goods[i].type + "|L";
			for(int u=0; u < fromUnits.Length; u++) {
				SubjectUnit.addRoutetarget( new RouteItem(RouteItem.RouteItemType.load, 
				                                          fromUnits[u].gameObject, 
				                                          cLoad
				                                         ) 
				                           );
			}
			// A one-way route is sorted after each good's loads, before its unload is added. A
			// repeating route is sorted once at the end.
			if(!repeat)
				SubjectUnit.RouteSortByTarget2UnitD();
			
			SubjectUnit.addRoutetarget( new RouteItem(RouteItem.RouteItemType.unload, 
			                                          toUnit.gameObject, 
			                                          cLoad
			                                         )
				                       );
		}
		if(repeat)
			SubjectUnit.RouteSortByTarget2UnitD();

		// If something went wrong this removes everything
		if(SubjectUnit.GetRouteTripLength() > SubjectUnit.MaxRange) {
			SubjectUnit.stopAll();
			return false;
		}
		
		SubjectUnit.startRoute();
		
		return true;
	}
	
	/// <summary>
	/// sqrDistMin serves as both the idle-search radius and the starting best distance. The nearest
	/// idle freighter is returned, or null if there is none.
	/// </summary>
	public static AIBFreighter FindOneIdleNear(AFPlayer player, Vector3 position, float sqrDistMin = float.MaxValue) {
		AIBFreighter[] AIBs = FindAllIdle<AIBFreighter>(player, position, sqrDistMin);

		// Perform distance
		AIBFreighter AIB = null;
		for (int i=0; i < AIBs.Length; i++) {
			float sqrDist = (position - AIBs[i].transform.position).sqrMagnitude;
			if(sqrDist < sqrDistMin) {
				sqrDistMin = sqrDist;
				AIB = AIBs[i];
			}
		}
		return AIB;
	}
	
	public static AIBFreighter FindOneNear(AFPlayer player, Vector3 position, float sqrDistMin = float.MaxValue) {
		return FindOneNear<AIBFreighter>(player, position, sqrDistMin);
	}
	
	public static AIBFreighter[] FindAllFor(AFPlayer player) {
		return FindAllFor<AIBFreighter>(player);
	}		
}
