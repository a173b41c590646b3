/*
 * Lets AI code order units from a production module. Start keeps the component only when the
 * module is an MBuildUnits, and its tick does nothing. The static OrderTemplate hands a template
 * to the nearest shipyard of the player that can build it, judged by squared distance alone with
 * no penalty for queued work. The spawn and clear points of the attached module are also exposed.
 */
using UnityEngine;

public class AIBMShipyard : AIBModule {
	private MBuildUnits subjectMBSModule;
	
	// Use this for initialization
	void Start () {
		base.Start();
		if(SubjectModule != null) {
			subjectMBSModule = SubjectModule as MBuildUnits;
			if(subjectMBSModule == null) {
				Destroy(this);
				return;
			}
		}
	}
	
	protected override void OnTick() {

	}
	
	// Orders a Unit to build a UnitTemplate
	public static bool OrderTemplate(AFPlayer player, UnitTemplate unitTemplate, Vector3 position) {
		AIBMShipyard[] AIBs = FindAllFor(player);
		AIBMShipyard AIB = null;
		float minDist = float.MaxValue;
		for (int i=0; i < AIBs.Length; i++) {
			if(AIBs[i].subjectMBSModule.CanBuildTemplate(unitTemplate)) {
				float dist = (AIBs[i].transform.position-position).sqrMagnitude;
				if(minDist > dist) {
					minDist = dist;
					AIB = AIBs[i];
				}
			}
		}
		if(AIB != null)
			return AIB.subjectMBSModule.OrderTemplate(unitTemplate);
				
		return false;
	}
	
	/// <summary>
	/// moduleIndex does not affect the result, which always comes from the one attached module.
	/// Before Start assigns the module, this returns null.
	/// </summary>
	public Transform GetSpawnPointOf(int moduleIndex) {
		if(subjectMBSModule == null)
			return null;
		return subjectMBSModule.GetSpawnPoint();
	}
	
	public GameObject GetClearPointOf(int moduleIndex) {
		if(subjectMBSModule == null)
			return null;
		return subjectMBSModule.GetClearPoint();
	}
	
	public static AIBMShipyard FindOneNear(AFPlayer player, Vector3 position, float sqrDistMin = float.MaxValue) {
		return FindOneNear<AIBMShipyard>(player, position, sqrDistMin);
	}
	
	public static AIBMShipyard[] FindAllFor(AFPlayer player) {
		return FindAllFor<AIBMShipyard>(player);
	}	
}
