using UnityEngine;

/// <summary>Gebäude zum bau von Schiffen und Stationseinheiten.</summary>
public class MBuildUnits : Module
{
	[SerializeField]
	private GameObject[] buildableTemplates;
	[SerializeField]
	private Transform spawnPoint;
	[SerializeField]
	private GameObject[] clearPointPath; //the last element is the waypoint with unit spawn reaction.
	[SerializeField]
	private GameObject phantomPrefab;
	
	
	private void Awake()
	{
		ability = Abilitys.buildUnits;
	}

	// Use this for initialization
	void Start()
	{
		base.Start();

		//Wenn die Unit nicht dem Spieler Gehört, dann ist es ein computergesteuertes schiff und benötigt eine AI.
		if(ParentUnit.Owner.IsAI())
			gameObject.AddComponent<AIBMShipyard>();
	}

	// Update is called once per frame
	void Update(){}

	/// <summary>
	/// Returns an array with all templates this unit can build.
	/// </summary>
	public GameObject[] GetBuildableTemplates()
	{
		return buildableTemplates;
	}

	/// <summary>
	/// Checks whether the specified Unit Template can be built.
	/// </summary>
	public bool CanBuildTemplate(UnitTemplate unitTemplate)
	{
		if(buildableTemplates == null)
			return false;

		// Templates match by name only, and unitTemplate must not be null.
		for(int i = 0; i < buildableTemplates.Length; i++)
			if(buildableTemplates[i].name == unitTemplate.name)
				return true;
		return false;
	}

	/// <summary>
	/// Where to spawn the units.
	/// </summary>
	public Transform GetSpawnPoint()
	{
		return spawnPoint;
	}

	public GameObject[] GetClearPointPath()
	{
		// The caller gets fresh instances plus one extra slot. With fewer than 2 path points that
		// last slot stays null.
		GameObject[] wp = new GameObject[clearPointPath.Length+1];
		int i = 0;
		for(; i < clearPointPath.Length; i++)
		{
			wp[i] = (GameObject)Instantiate(clearPointPath[i], 
			                                clearPointPath[i].transform.position,
			                                Quaternion.identity);
			wp[i].GetComponent<MovementTarget>().SetType(MovementTarget.MovementType.single);
		}
		// The last waypoint moves to the end, and a new one is placed 75% of the way from the
		// second-to-last point. For example, points at x=0 and x=10 give an inserted point at
		// x=7.5.
		if(clearPointPath.Length > 1)
		{
			//move the last waipont to the end.
			wp[i] = wp[i -1];
			//now create a new one with a smal offset to force the last point to be the one in the middle.
			wp[i-1] = (GameObject)Instantiate(clearPointPath[i - 1],
			                                  clearPointPath[i - 2].transform.position + (clearPointPath[i - 1].transform.position -
			                                  clearPointPath[i -2].transform.position) * 0.75f,
			                                  Quaternion.identity);
			wp[i-1].GetComponent<MovementTarget>().SetType(MovementTarget.MovementType.single);
		}
		return wp;
	}

	public GameObject GetClearPoint()
	{
		// This needs at least one element, and it returns the template object itself, not an
		// instance.
		return clearPointPath[clearPointPath.Length-1];
	}

	public GameObject GetPhantomPrefab()
	{
		return phantomPrefab;
	}


	/// <summary>
	/// Order the construction of a given unit template.
	/// </summary>
	/// <returns><c>true</c>, if order was accepted, <c>false</c> otherwise.</returns>
	/// <param name="unitTemplate">The template to build.</param>
	public bool OrderTemplate(UnitTemplate unitTemplate)
	{
		//Can this unit build that template?
		if(!CanBuildTemplate(unitTemplate))
			return false;

		//Create the route and order the building
		ParentUnit.addRoutetarget(new RouteItem(RouteItem.RouteItemType.buildUnit,
		                                        unitTemplate.gameObject,
		                                        unitTemplate.GetCombinedBuildTime(),
		                                        this));
		ParentUnit.startRoute();
		return true;
	}
}
