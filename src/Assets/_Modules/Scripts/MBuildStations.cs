using UnityEngine;

/// <summary>
/// Zum bau aller möglichen genbäude
/// </summary>
public class MBuildStations : Module
{
	/// <summary>
	/// The ability is set in Awake, so it is already in place before any Start runs.
	/// </summary>
	private void Awake()
	{
		ability = Abilitys.buildStations;
	}

	[SerializeField]
	private GameObject[] buildableTemplates;

	// Use this for initialization
	void Start()
	{
		base.Start();

		//Wenn die Unit nicht dem Spieler Gehört, dann ist es ein computergesteuertes schiff und benötigt eine AI.
		if(ParentUnit.Owner.IsAI())
			gameObject.AddComponent<AIBMConstructor>();
	}

	// Update is called once per frame
	void Update(){}

	/// <summary>Liefert alle Template welche gebaut werden können.</summary>
	public GameObject[] GetBuildableTemplates()
	{
		return buildableTemplates;
	}

	/// <summary>Prüft ob das Template gebaut werden kann.</summary>
	public bool CanBuildTemplate(UnitTemplate unitTemplate)
	{
		if(buildableTemplates == null)
			return false;

		// Templates match by GameObject name only, so unitTemplate must not be null, and two
		// templates with the same name count as the same one.
		for(int i = 0; i < buildableTemplates.Length; i++)
			if(buildableTemplates[i].name == unitTemplate.name)
				return true;
		return false;
	}

	/// <summary>Order the construction of a given unit template at the specified position.</summary>
	/// <param name="unitTemplate">Template of the unit to build.</param>
	/// <param name="position">Target position of the build, search for free space near position.</param>
	public bool OrderTemplate(UnitTemplate unitTemplate, Vector3 position)
	{
		//Can this unit build that template?
		if(!CanBuildTemplate(unitTemplate))
			return false;

		// Every branch returns false when no site is found, so false can mean either an
		// unbuildable template or no room near the position.
		switch(unitTemplate.PositioningRule)
		{
		case UnitTemplate.PositioningRules.asteroid:
			//find an diposite asteroid
			Asteroid asteroid = FindBuildingsideAsteroidNear(position);
			if(asteroid == null)
				return false;
			return OrderPlatformTemplateAtAsteroid(unitTemplate, asteroid, position);

		case UnitTemplate.PositioningRules.nebula:
			//bring the waypoint in the nebula
			Nebula nebula = FindBuildingsideNebulaNear(position);
			if(nebula == null)
				return false;
			Vector3 v = position - nebula.transform.position;
			// A point outside the nebula is pulled onto the line to the centre at 80% of the
			// radius. For example, with radius 100, a point 150 away lands 80 from the centre.
			if(v.sqrMagnitude > nebula.Radius * nebula.Radius)
				position = nebula.transform.position + v.normalized * (nebula.Radius * 0.8f);
			//find free space
			position = FindBuildingsideFreeNear(position, unitTemplate.getUnitRadius());
			// Vector3.zero is the "not found" result of FindBuildingsideFreeNear, so a free spot
			// exactly at the origin also counts as failure.
			if(position == Vector3.zero)
				return false;

			return OrderTemplateAt(unitTemplate, position);

		case UnitTemplate.PositioningRules.free:
		default:
			//find free space
			position = FindBuildingsideFreeNear(position, unitTemplate.getUnitRadius());
			if(position == Vector3.zero)
				return false;

			return OrderTemplateAt(unitTemplate, position);
		}
	}

	/// <summary>Finds the nearest free asteroid.</summary>
	private Asteroid FindBuildingsideAsteroidNear(Vector3 position)
	{
		// Distances are squared, so this start value means asteroids farther than 1000 units are
		// never chosen.
		float nearest = 1e+06f;
		Asteroid asteroid = null;
		foreach(Asteroid current in Asteroid.Asteroids)
		{
			float dist = (current.transform.position-position).sqrMagnitude;
			// Asteroids without a free slot are skipped. The result is null when none qualifies.
			if(dist < nearest && current.GetFreeSlots() > 0)
			{
				nearest = dist;
				asteroid = current;
			}
		}
		return asteroid;
	}



	private Nebula FindBuildingsideNebulaNear(Vector3 position)
	{
		return Nebula.FindNearest(position, true);
	}

	/// <summary>Find free space near the position.</summary>
	private Vector3 FindBuildingsideFreeNear(Vector3 position, float templateUnitRadius)
	{
		// This tries at most 49 offsets, attNum 1 to 48 plus the first test, and returns
		// Vector3.zero if all are blocked.
		int attNum = 1;
		Vector3 shift = Vector3.zero;
		Vector3 shiftBuild = Vector3.forward;
		Vector3 result = Vector3.zero;
		while(result == Vector3.zero && attNum < 50)
		{
			// A spot is free when no collider in the layer mask overlaps a sphere of the template
			// radius there.
			if(!Physics.CheckSphere(position + shift, templateUnitRadius, -1025))
			{
				result = position + shift;
			}
			else
			{
				shift += shiftBuild;
				// The step flips sign on odd attempts and rotates its axes on even ones. Every 6th
				// attempt it resets to a longer forward step, e.g. attempt 6 gives length 1 +
				// 6*0.833 = 5.998.
				if(attNum % 2 == 0)
					shiftBuild = new Vector3(-shiftBuild.y, -shiftBuild.z, -shiftBuild.x);
				else shiftBuild = -shiftBuild;
				if(attNum % 6 == 0)
					shiftBuild = Vector3.forward * (1f + attNum * 0.833f);
			}
			attNum++;
		}
		return result;
	}

	/// <summary>Orders the unit template at a given position.</summary>
	public bool OrderTemplateAt(UnitTemplate unitTemplate, Vector3 position)
	{
		//Can this unit build that template?
		if(!CanBuildTemplate(unitTemplate))
			return false;
		//Spawn the Phanton at the destination
		GameObject phantomGameObject = (GameObject)Instantiate(UnitGUI.Instance.phantom, position, Quaternion.identity);
		
		//Set the Parameters for the Phantom to build the UnitTempalte
		phantomGameObject.GetComponent<Phantom>().setUnitToBuild(unitTemplate, Owner.ID);
		phantomGameObject.GetComponent<Phantom>().UnitPhantom.collider.enabled = true;
		
		//Create the route and order the Mission .. Building
		ParentUnit.addRoutetarget(new RouteItem(RouteItem.RouteItemType.buildStation,
		                                        phantomGameObject,
		                                        unitTemplate.GetCombinedBuildTime()));
		ParentUnit.startRoute();
		return true;
	}

	/// <summary>Orders the platform template at asteroid, near the given position.</summary>
	public bool OrderPlatformTemplateAtAsteroid(UnitTemplate unitTemplate, Asteroid asteroid, Vector3 nearPosition)
	{
		//Can this unit build that template?
		if(!CanBuildTemplate(unitTemplate))
			return false;

		//Error if no free slot on the asteroid found..
		if(asteroid.GetFreeSlots() == 0)
			return false;
		
		//Instantiate an Phantom
		GameObject phantomGameObject = (GameObject)Instantiate(UnitGUI.Instance.phantom, Vector3.forward, Quaternion.identity);
		
		//Set the Parameters for the Phantom to build the UnitTempalte
		phantomGameObject.GetComponent<Phantom>().setUnitToBuild(unitTemplate, Owner.ID);
		
		//Search available Asteroid Slot and Position the Phantom at the position
		GameObject targetPhantom = asteroid.addPhantom(phantomGameObject, asteroid.GetSlotIndexNear(nearPosition));
		
		//Check if there is an free slot it the position is ok
		if(targetPhantom)
		{
			//Create the route and order the Mission .. Building
			ParentUnit.addRoutetarget(new RouteItem(RouteItem.RouteItemType.buildStation,
		                                        targetPhantom,
		                                        unitTemplate.GetCombinedBuildTime()));
			ParentUnit.startRoute();
			return true;
		}
		// The phantom is only useful as a route target, so it is removed when the asteroid gives
		// no slot.
		Destroy(phantomGameObject);
		//in fall unit ersetzt wird existiert das alte Phantom noch und kann nicht als ziel dienen!!
		return false;
	}


}
