/*
 * Lets AI strategy code place build orders through a construction module on a computer-controlled
 * unit. Start runs the base registration first, then keeps this component only if the module is an
 * MBuildStations. One second later, Init removes it again if the unit cannot move. The static
 * OrderTemplate looks at all of a player's registered constructors that can build a template and
 * picks the one with the lowest cost, where cost is squared distance plus a penalty per queued
 * route item. It then hands the order to that constructor's module. The remaining private builders
 * queue phantom build sites directly on the unit's route.
 */
using UnityEngine;

public class AIBMConstructor : AIBModule {
	/// <summary>
	/// Set once in Start from SubjectModule. OrderTemplate and the builders below read it without a
	/// null check, so they depend on Start having kept this component.
	/// </summary>
	private MBuildStations subjectMBSModule;
	
	// Use this for initialization
	void Start () {
		base.Start();
		
		if(SubjectModule != null) {
			// A module that is present but is not a build-station module makes the component
			// remove itself. A missing module skips this block, because base.Start already handles
			// that case.
			subjectMBSModule = SubjectModule as MBuildStations;
			if(subjectMBSModule == null) {
				Destroy(this);
				return;
			}

			// The mobility check is deferred by one second through Invoke rather than run here.
			Invoke("Init", 1);
		}
	}
	
	private void Init() {
		if(!SubjectUnit.CanMove()) { // This wont change
			Destroy (this);
			return;
		}
	}
	
	protected override void OnTick() {
		base.OnTick();		
	}
	
	// Orders a Unit to build a UnitTemplate
	public static bool OrderTemplate(AFPlayer player, UnitTemplate unitTemplate, Vector3 position) {
		AIBMConstructor[] AIBs = FindAllFor(player);
		AIBMConstructor AIB = null;
		float minDist = float.MaxValue;
		for (int i=0; i < AIBs.Length; i++) {
			if(AIBs[i].subjectMBSModule.CanBuildTemplate(unitTemplate)) {
				// Each queued route item adds 20*20 = 400 to the squared distance. For example, a
				// constructor 30 units away with 2 items costs 900 + 800 = 1700, while an idle one
				// 40 units away costs 1600 and is chosen.
				float dist = (AIBs[i].transform.position-position).sqrMagnitude + AIBs[i].SubjectUnit.GetRouteItemCount()*20*20;
				if(minDist > dist) {
					minDist = dist;
					AIB = AIBs[i];
				}
			}
		}
		// Returns false when no constructor can build the template; otherwise it returns whatever
		// the chosen module's OrderTemplate reports.
		if(AIB != null)
			return AIB.subjectMBSModule.OrderTemplate(unitTemplate, position);
				
		return false;
	}
	
	/// <summary>
	/// Returns the first buildable template whose unit will have the given ability, or null if
	/// there is none. The loop condition stops the scan at the first hit.
	/// </summary>
	private UnitTemplate GetBuildableTemplateWithAbility(Module.Abilitys ability) {
		UnitTemplate minerTemplate = null;
		GameObject[] buildables = subjectMBSModule.GetBuildableTemplates();
		for (int i=0; i < buildables.Length && minerTemplate == null; i++) {
			UnitTemplate template = buildables[i].transform.GetComponent<UnitTemplate>();
			if(template != null && template.WillHaveAbility(ability)) {
				minerTemplate = template;
			}				
		}
		return minerTemplate;
	}
	
	// Depricated Use 'OrderTemplate' instead
	private int BuildMountedWithAbility(Vector3 destination, Module.Abilitys ability, int count) {
		Debug.LogWarning("Depricated Use 'OrderTemplate' instead");
		
		int i = 0;
		
		// Only asteroids closer than 1000 units (compared as 1000*1000 squared) with at least two
		// free slots qualify. The nearest of these is kept.
		float minAsteroidSquaredDist = 1000*1000;
		Asteroid subjectAst = null;
		Asteroid[] asteroids = Asteroid.Asteroids;
		foreach(Asteroid ast in asteroids) {
			if((ast.transform.position-destination).sqrMagnitude < minAsteroidSquaredDist && ast.GetFreeSlots() >= 2) {
				minAsteroidSquaredDist = (ast.transform.position-destination).sqrMagnitude;
				subjectAst = ast;
			}
		}		
		
		if(subjectAst != null) {
			UnitTemplate minerTemplate = GetBuildableTemplateWithAbility(ability);
			if(minerTemplate != null) {			
				// Each pass spawns a phantom just in front of the builder, offset by its own
				// radius plus the new unit's radius, and asks the asteroid for a slot near the
				// destination. Only a successful placement adds a build-station route item and
				// counts toward the count.
				while(subjectAst.GetFreeSlots() > 0 && i < count) {
					GameObject phantomGO = (GameObject)Instantiate(UnitGUI.Instance.phantom, 
				                           		                SubjectUnit.transform.position+SubjectUnit.transform.forward*(SubjectUnit.Radius+minerTemplate.getUnitRadius()), Quaternion.identity);
					phantomGO.GetComponent<Phantom>().setUnitToBuild(minerTemplate, SubjectUnit.Owner.ID);
					
					GameObject buildPlaceGO = subjectAst.addPhantom(phantomGO, subjectAst.GetSlotIndexNear(destination));
					if(buildPlaceGO) {
						SubjectUnit.addRoutetarget( new RouteItem(RouteItem.RouteItemType.buildStation, 
				                                           		buildPlaceGO, 
				                                          		minerTemplate.GetCombinedBuildTime()
						                                   		)
				                           		);
						i++;
					}
				}
				// The route is started once, after every build item has been queued.
				SubjectUnit.startRoute();
			}
		}
		return i;
	}
	
	// Depricated Use 'OrderTemplate' instead
	private int BuildFreeWithAbility(Vector3 destination, Module.Abilitys ability) {
		Debug.LogWarning("Depricated Use 'OrderTemplate' instead");
		
		// c counts probe attempts starting at 1, so at most 49 offsets are tried.
		int c = 1;
		UnitTemplate minerTemplate = GetBuildableTemplateWithAbility(ability);
		if(minerTemplate != null) {			
			GameObject phantomGO = (GameObject)
				Instantiate(UnitGUI.Instance.phantom, 
				            SubjectUnit.transform.position+SubjectUnit.transform.forward*(SubjectUnit.Radius+minerTemplate.getUnitRadius()),
				            Quaternion.identity);
			phantomGO.GetComponent<Phantom>().setUnitToBuild(minerTemplate, SubjectUnit.Owner.ID);
			
			Vector3 dispos = Vector3.zero;
			Vector3 disposer = Vector3.forward;
			Vector3 finaldest = Vector3.zero;
			// Each blocked probe shifts the offset by disposer. On even steps disposer's axes are
			// rotated and negated; on odd steps it is flipped. Every sixth step resets it to
			// forward scaled by 1 + c*0.833; for example, c = 6 gives about 5.998. The sphere
			// check ignores layer 10 through the mask.
			for (; finaldest == Vector3.zero && c < 50; c++) {
				if(!Physics.CheckSphere(destination + dispos, phantomGO.GetComponent<Phantom>().UnitPhantom.GetComponent<Unit>().Radius, ~(1 << 10))) {
					finaldest = destination + dispos;
				}
				else {
					dispos += disposer;
					if(c%2 == 0)
						disposer = new Vector3(-disposer.y, -disposer.z, -disposer.x);
					else
						disposer = -disposer;
					
					if(c%6 == 0)
						disposer = Vector3.forward*(1+(c*0.833f));
				}
			}
			// Vector3.zero serves as the "no free spot found" marker.
			if(finaldest != Vector3.zero) {
				phantomGO.transform.position = finaldest;
				SubjectUnit.addRoutetarget( new RouteItem(RouteItem.RouteItemType.buildStation, 
				                                          phantomGO, 
				                                   		  minerTemplate.GetCombinedBuildTime()
					                                     )
				                          );
				SubjectUnit.startRoute();
				return 1;
			}
			else {
				// The unused phantom is destroyed so it does not remain in the scene.
				Destroy(phantomGO);
				return 0;
			}
		}					
		return 0;
	}
	
	// Depricated Use 'OrderTemplate' instead
	public void OnMinerNeeded() {
		Debug.LogWarning("Depricated Use 'OrderTemplate' instead");
		
		// Queues up to 20 mounted miners on an asteroid near the unit's own position.
		BuildMountedWithAbility(SubjectUnit.transform.position, Module.Abilitys.mine, 20);
	}
	
	// Depricated Use 'OrderTemplate' instead
	public void OnShipyardNeeded() {
		Debug.LogWarning("Depricated Use 'OrderTemplate' instead");
		
		// Places a single shipyard freely near the unit.
		BuildFreeWithAbility(SubjectUnit.transform.position, Module.Abilitys.buildUnits);
	}
	
	public static AIBMConstructor FindOneNear(AFPlayer player, Vector3 position, float sqrDistMin = float.MaxValue) {
		return FindOneNear<AIBMConstructor>(player, position, sqrDistMin);
	}
	
	public static AIBMConstructor[] FindAllFor(AFPlayer player) {
		return FindAllFor<AIBMConstructor>(player);
	}	
}
