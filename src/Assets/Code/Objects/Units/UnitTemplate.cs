/*
 * Holds a unit prefab plus engine, module and weapon prefabs, and either spawns a finished unit
 * from them or answers build questions by reading components on those prefabs without
 * instantiating anything. GetAssembledGlobalUnit spawns over the network and sends buffered RPCs
 * so that every client assigns the owner and then runs EquipGlobalUnit. GetAssembledLocalUnit
 * performs the same rename, assign and equip steps directly on one client. The cost, time and
 * ability queries skip null module and weapon slots. The static localization reference is shared
 * by all templates and is set in Start, so equipping before any Start has run uses the renamed
 * object name as the display name.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Blueprint of a unit, which doesn't exist in the game, but can be assembled to a unit which exist afterwards
/// </summary>
public class UnitTemplate : MonoBehaviour
{
	public enum PositioningRules
	{
		unit,caUnit,free,asteroid,nebula
	}
	
	[SerializeField]
	private string unitName;
	[SerializeField]
	private Unit.UnitTypes unitType;
	[SerializeField]
	private FormationPosition.Roles formationRole;
	[SerializeField]
	private PositioningRules positioningRule;
	[SerializeField]
	private GameObject unitPrefab;
	[SerializeField]
	private GameObject enginePrefab;
	[SerializeField]
	private GameObject[] modulesPrefabs;
	[SerializeField]
	private GameObject[] weaponsPrefabs;


	private BuildCondition[] buildConditionsMeet;
	
	//instantiate
	private GameObject assembledUnit;

	private static Localization localization;

	public PositioningRules PositioningRule
	{
		get{
			return positioningRule;
		}
	}
	

	void Start()
	{
		if (!localization) localization = Localization.instance;
	}
	
	void Update ()
	{
	}

	//Instantiates a unit designed as global, which will then be synced on all clients
	public GameObject GetAssembledGlobalUnit(Transform at, int afPlayerID)
	{
		// Spawns the prefab in the InGame network group, using the enum value's hash code as the
		// group number.
		assembledUnit = (GameObject)Network.Instantiate(unitPrefab, at.position, at.rotation,GameSettings.NetGroup.InGame.GetHashCode());
		
        // The check targets this template's own NetworkView, which needs a view ID before it can
        // send the EquipGlobalUnit RPC below; if none is set, one is allocated here.
        if (networkView.viewID == NetworkViewID.unassigned){
            networkView.viewID = Network.AllocateViewID();
			Debug.Log("No networkview ID assigned to: " + assembledUnit.name  + " now using NwVID: " + networkView.viewID);
		}
		// AllBuffered means clients that join later also replay this call, and it is buffered
		// before the equip call, so they replay the owner assignment first.
		assembledUnit.networkView.RPC("AssignToPlayer", RPCMode.AllBuffered, afPlayerID);
		
		// Sends the unit's view ID instead of the object, and each client resolves it back in
		// EquipGlobalUnit.
		gameObject.networkView.RPC("EquipGlobalUnit",RPCMode.AllBuffered,assembledUnit.networkView.viewID);
		
		return assembledUnit;
	}
		
	//RPC-method (global), which assembles the unitnetwork object on every client
	[RPC]
	public void EquipGlobalUnit(NetworkViewID unitNetViewId)
	{
		//Get all needed scripts
		NetworkView assembledUnitView = NetworkView.Find(unitNetViewId);
		// Runs on every client after the ID is resolved; the unit prefab must carry a Unit
		// component, or Equip is called on null.
		Unit unit = assembledUnitView.GetComponent<Unit>();
		
		//Rename unit
		unit.gameObject.name = "unit " + gameObject.name;
		
		// The display name comes from a localization lookup keyed by the template's object name,
		// e.g. Get("Cruiser"); with no localization it is "unit Cruiser".
		unit.Equip(localization != null ? localization.Get(gameObject.name) : unit.gameObject.name, unitType, formationRole, enginePrefab, modulesPrefabs, weaponsPrefabs);

	}
	
	//Instantiates a unit designed as local, which will appear only locale on the client
	public GameObject GetAssembledLocalUnit(Transform at, int afPlayerID)
	{
		// A plain Instantiate, so nothing is synced and the owner is assigned directly rather than
		// through an RPC.
		assembledUnit = (GameObject)Instantiate(unitPrefab,at.position, at.rotation);	
		Unit unit = assembledUnit.GetComponent<Unit>();
		//Rename unit
		unit.gameObject.name = "unit " + gameObject.name;
		
		unit.AssignToPlayer(afPlayerID);
		
		unit.Equip(localization != null ? localization.Get(gameObject.name) : unit.gameObject.name, unitType, formationRole, enginePrefab, modulesPrefabs, weaponsPrefabs);

		return assembledUnit;
	}

	//Returns which build conditions will be unmeet in the future
	public BuildCondition[] GetUnmeetConditions(BuildCondition[] buildConditionsMeet)
	{
		List<BuildCondition> FutureUnmeetCondition = new List<BuildCondition>();
		
		// The unit's own condition is always added, before the module and weapon conditions; null
		// entries among those are skipped.
		FutureUnmeetCondition.Add(unitPrefab.GetComponent<Unit>().GetBuildCondition());
		
		for(uint i = 0; i < modulesPrefabs.Length; i++)
		{
			if(modulesPrefabs[i] != null)
			{
				BuildCondition[] conditions = modulesPrefabs[i].GetComponent<Module>().getBuildConditions();
				for(int j = 0; j < conditions.Length; j++)
				{
					if(conditions[j] != null)
						FutureUnmeetCondition.Add(conditions[j]);
				}
			}
		}
		
		for(uint i = 0; i < weaponsPrefabs.Length; i++)
		{
			if(weaponsPrefabs[i] != null)
			{
				BuildCondition buildCondition = weaponsPrefabs[i].GetComponent<Weapon>().getBuildConditions();
				if(buildCondition != null)
					FutureUnmeetCondition.Add(buildCondition);
			}
		}
		
		
		
		// Each met condition removes every pending condition it satisfies. After RemoveAt, j--
		// keeps the index on the element that slid down: with [A,B] and A met, j returns to 0 and
		// then checks B.
		for(int i = 0 ; i < buildConditionsMeet.Length; i++)
		{
		for(int j = 0; j < FutureUnmeetCondition.Count ;j++)
		{
			if(FutureUnmeetCondition[j].isMeetBy(buildConditionsMeet[i]))
			{
				FutureUnmeetCondition.RemoveAt(j);
				j--;
			}
		}
		}
		
		//Check for doubles
		for(int i = 0; i < FutureUnmeetCondition.Count - 1; i++)
		{
			// Keeps the first of any Equals-equal conditions and removes the later ones, so each
			// pending condition is reported once.
			for(int j = i + 1; j < FutureUnmeetCondition.Count; j++)
			{
			if(FutureUnmeetCondition[i].Equals(FutureUnmeetCondition[j]))
			{
					FutureUnmeetCondition.RemoveAt(j);
					j--;
			}
			}
		}
		return FutureUnmeetCondition.ToArray();
		
	}

	//Returns if the unit can be build with the given build conditions
	public bool IsBuildable(BuildCondition[] buildConditionsMeet)
	{
		bool isBuildable = true;		
		
		// Unit
		BuildCondition unitBuildCondition = unitPrefab.GetComponent<Unit>().GetBuildCondition();
		// A unit condition with ability none needs nothing; otherwise any single matching met
		// condition is enough.
		if(unitBuildCondition.ability != Module.Abilitys.none)
		{
			bool unitConditionMet = false;
			for(int i = 0 ; i < buildConditionsMeet.Length && !unitConditionMet; i++)
			{
				if(unitBuildCondition.isMeetBy(buildConditionsMeet[i]))
				{
					unitConditionMet = true;
				}
			}
			isBuildable &= unitConditionMet;
		}
		
		// Modules
		for(uint i = 0; i < modulesPrefabs.Length && isBuildable; i++)
		{
			if(modulesPrefabs[i] != null)
			{
				// Each module decides for itself, and the loop condition stops at the first module
				// that fails.
				isBuildable &= modulesPrefabs[i].GetComponent<Module>().IsBuildable(buildConditionsMeet);
			}
		}
		
		// Weapons
		for(uint i = 0; i < weaponsPrefabs.Length && isBuildable; i++)
		{
			if(weaponsPrefabs[i] != null)
			{
				isBuildable &= weaponsPrefabs[i].GetComponent<Weapon>().IsBuildable(buildConditionsMeet);
			}
		}
		
		return isBuildable;		
	}
	
	// Get the unit radius
	public float getUnitRadius()
	{
		return unitPrefab.GetComponent<Unit>().Radius;
	}
	
	//get Unit category (Cruiser, carrier, harvester?)
	public Unit.UnitCategorys GetUnitCategory()
	{
		return unitPrefab.GetComponent<Unit>().GetUnitCategory();
	}
	
	//get Unit-Name
	public string GetUnitName()
	{
		return unitName;
	}

	public MCargo.CargoBox[] GetUnitBuildCost()
	{
		List<MCargo.CargoBox> cargo = new List<MCargo.CargoBox>();

		// Gathers every box from the unit, module and weapon costs, then hands the combined list
		// to MCargo.OneBoxPerType, which returns one box per cargo type.
		cargo.AddRange( unitPrefab.GetComponent<Unit>().BuildCost );

		if(modulesPrefabs != null)
		{
			for(uint i = 0; i < modulesPrefabs.Length; i++)
			{
				if(modulesPrefabs[i] != null)
					cargo.AddRange( modulesPrefabs[i].GetComponent<Module>().BuildCost );
			}
		}
		if(weaponsPrefabs != null)
		{
			for(uint i = 0; i < weaponsPrefabs.Length; i++)
			{
				if(weaponsPrefabs[i] != null)
					cargo.AddRange( weaponsPrefabs[i].GetComponent<Weapon>().BuildCost );
			}
		}
		return MCargo.OneBoxPerType(cargo.ToArray());
	}

	public float GetCombinedBuildTime()
	{
		// Sums the build times, e.g. a unit at 10 plus a module at 5 and a weapon at 2 gives 17.
		float buildTime = unitPrefab.GetComponent<Unit>().BuildTime;
		
		if(modulesPrefabs != null)
		{
			for(uint i = 0; i < modulesPrefabs.Length; i++)
			{
				if(modulesPrefabs[i] != null)
					buildTime += modulesPrefabs[i].GetComponent<Module>().BuildTime;
			}
		}

		if(weaponsPrefabs != null)
		{
			for(uint i = 0; i < weaponsPrefabs.Length; i++)
			{
				if(weaponsPrefabs[i] != null)
					buildTime += weaponsPrefabs[i].GetComponent<Weapon>().BuildTime;
			}
		}

		return buildTime;
	}

	public string[] GetUnitStats()
	{
		// Overwrites entries 2 and 4 of the prefab's stats, so GetStats must return at least five
		// entries.
		string[] stats = unitPrefab.GetComponent<Unit>().GetStats(gameObject.name);
		stats[2] = "UnitT-" + unitType.ToString();
		stats[4] = formationRole.ToString();
		
		return stats;
	}
	
	public Module.Abilitys[] GetFutureAbilitys()
	{
		// One entry is added per non-null module, so repeated abilities appear more than once.
		BetterList<Module.Abilitys> futureAbilitys = new BetterList<Module.Abilitys>();
		
		if(modulesPrefabs != null)
		{
			for(uint i = 0; i < modulesPrefabs.Length; i++)
			{
				if(modulesPrefabs[i] != null)
					futureAbilitys.Add(modulesPrefabs[i].GetComponent<Module>().getAbility());
			}
		}

		return futureAbilitys.ToArray();
		
	}

	public bool WillHaveAbility(Module.Abilitys ability)
	{
		if(modulesPrefabs != null)
		{
			for(uint i = 0; i < modulesPrefabs.Length; i++)
			{
				// The null check runs first and short-circuits before GetComponent is called on an
				// empty slot.
				if(modulesPrefabs[i] != null &&  modulesPrefabs[i].GetComponent<Module>().getAbility() == ability)
					return true;
			}
		}
		return false;
	}
}
