using UnityEngine;

public class SetUpMShipRoute : MonoBehaviour {
	
	[SerializeField]private GameObject movementTargetPrefab;
	[SerializeField]private Transform shipStart;
	[SerializeField]private GameObject shipTemplate;
	[SerializeField]private GameObject[] moveTargets;
	
	
	[SerializeField]GameObject mainMenuPanel;
	[SerializeField]UILabel lableVersion;
	
	[SerializeField]GameObject ship;
	
	// Use this for initialization
	void Awake () 
	{
		// Hidden in Awake so the menu is already off before any Start runs. Only showMenu turns it
		// on.
		mainMenuPanel.SetActive(false);
		
	}

	
	// Update is called once per frame
	void Update () 
	{
	}
	
	void Start () 
	{
		// Init runs before the version is read for the label.
		GameSettings.Init();	
		lableVersion.text = GameSettings.version;
		
	}
	
	private void showMenu()
	{
		mainMenuPanel.SetActive(true);
	}
	
	private void StartRoute()
	{
		// make an array of RouteItems from teh GameObjects in moveTargets
		RouteItem[] route = new RouteItem[this.moveTargets.Length];
		
		// One movement item per target, in array order, which is the order the ship follows.
		for (int i=0; i < this.moveTargets.Length; i++) 
		{
			route[i] = new RouteItem(RouteItem.RouteItemType.movement,this.moveTargets[i]);
		}
		Unit mship = ship.GetComponent<Unit>();
		
		mship.silentDestruction();
		// create _new_ route
		mship.createRoute(route, false);
		
		// and go !!
		mship.startRoute();	
		
		// and hide the clear point of the build module afterwards
		mship.getModulesWithAbility(Module.Abilitys.buildUnits)[0].GetComponent<MBuildUnits>().GetClearPoint().GetComponent<MovementTarget>().hide ();
	}

	public Unit GetDemoMShip()
	{
		return this.ship.GetComponent<Unit> ();
	}
}
