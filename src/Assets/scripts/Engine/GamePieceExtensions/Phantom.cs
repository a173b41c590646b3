using UnityEngine;

/// <summary>
/// A build placeholder that shows the assembled unit with phantom materials, with no collider or
/// rigidbody, until makeReal swaps in the networked unit.
/// </summary>
public class Phantom : GamePiece {
    // the normal phantom material 
    [SerializeField]
    private Material phantomMat;
    [SerializeField]
    // is used while the phantom is blocked
    private Material phantomMatBlocked;

    // the template of the Unit to be built
    private UnitTemplate unitTemplateToBuilt;
    // the instance to build == visible body
    private GameObject unitPhantom;

    // is used to avoid re aplying materials 
    private bool isBlocked;


    public GameObject UnitPhantom {
	get {
	    return unitPhantom;
	}
    }

    void Awake() {
	radius = 2;
	base.Awake();
    }

    void Update() {
    }


    // is responable for the phantom material of a phantom
    public void IsBlocked(bool status) {
	// Before setUnitToBuild there is no body to tint.
	if (unitPhantom == null) {
	    return;
	}

	// Only a change of state rewrites the materials of the whole hierarchy.
	if (isBlocked == status) {
	    return;
	}

	isBlocked = status;

	SetHirachieMatsTo(unitPhantom.transform, 
			  status ? phantomMatBlocked : phantomMat);
    }

    /// <summary>
    /// Recursive: every slot of every renderer below t gets newMat, and each renderer keeps its
    /// slot count so all sub-meshes are covered.
    /// </summary>
    private void SetHirachieMatsTo(Transform t, Material newMat) {
	// avoid crushes for non existing renderers ( Parents of META-MODULES for example ), their children still get the material
	if (t.renderer != null) {
	    Material[] newMats = new Material[t.renderer.sharedMaterials.Length];
	    for (int i = 0; i < t.renderer.sharedMaterials.Length; i++)
		newMats[i] = newMat;
	    
	    t.renderer.sharedMaterials = newMats;
	}

	foreach (Transform child in t) {
	    SetHirachieMatsTo(child, newMat);
	}
    }

    private void setAllMatsTo(Renderer objRenderer, Material newMat) {
	Material[] newMats = new Material[objRenderer.sharedMaterials.Length];
	for (int i = 0; i < objRenderer.sharedMaterials.Length; i++)
	    newMats[i] = newMat;

	objRenderer.sharedMaterials = newMats;
    }

    public void setUnitToBuild(UnitTemplate unitTemplate, int afPlayerID) {
	unitTemplateToBuilt = unitTemplate;
	unitPhantom = unitTemplateToBuilt.GetAssembledLocalUnit(gameObject.transform, afPlayerID);
	unitPhantom.transform.parent = transform;

	// turn it into a phantom
	Unit unit = unitPhantom.GetComponent<Unit>();
	unit.SetToPhantom();
	unit.silentDestruction();
	// Without collider and rigidbody the phantom neither collides nor is moved by physics.
	unit.collider.enabled = false;
	Destroy(unit.rigidbody);

	// set radius to fit the unit
	radius = unit.Radius;

	// set material as phantom
	SetHirachieMatsTo(unitPhantom.transform, phantomMat);
    }

    private void OnDestroy() {
	Destroy(unitPhantom);
    }

    public GameObject makeReal(int afPlayerID) {
	GameObject realUnit = unitTemplateToBuilt.GetAssembledGlobalUnit(transform, afPlayerID);	

	Unit unit = realUnit.GetComponent<Unit>();
	if (transform.parent != null) {
	    // AllBuffered makes clients that join later reparent the unit too. The parent must carry
	    // an Asteroid and a networkView.
	    unit.networkView.RPC("MakeChildOf", RPCMode.AllBuffered, transform.parent.networkView.viewID);
	    transform.parent.gameObject.GetComponent<Asteroid>().replaceStation(gameObject, realUnit);
	
	    // mount the modes of a station to a asteroid
	    Module[] mineModes = realUnit.GetComponent<Unit>().getModulesWithAbility(Module.Abilitys.mine);
	    if (mineModes != null) {
		// Every module with the mine ability must be an MMining, or this cast throws.
		foreach (MMining miningMode in mineModes) {
		    miningMode.mountToAsteroid();
		}
	    }
	}
    
	// ignore Collisions for 4 seconds
	unit.PauseCollision(4);

	Destroy(gameObject);
	return realUnit;
    }

    // returns a array with Cargo-Boxes ("ressources")
    public MCargo.CargoBox[] GetBuildCost() {
		// Needs setUnitToBuild first, otherwise unitPhantom is null.
		return unitPhantom.GetComponent<Unit>().BuildCost;
    }
}
