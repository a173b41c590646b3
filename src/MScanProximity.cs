/*
 * Each frame, unless the parent unit is phantom, disabled or out of energy, drains energy and
 * checks every collider within range. Objects tagged "UnitShadow" are destroyed when the owner is
 * the local player, and "ScannerTarget" objects are marked seen by the owner.
 */
using UnityEngine;

public class MScanProximity : Module
{
	[SerializeField]
	private float energyUsagePerSecound;
	[SerializeField]
	private int range;
	
	//--functions--
	public float Range
	{
		get{
			return range;
		}	
	}
	
	// Use this for initialization
	void Awake ()
	{
		ability = Abilitys.scanProximity;
	}
	
	void Start()
	{
		 base.Start();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if(ParentUnit.IsPhantom())
		{
			return;
		}
		
		if(ParentUnit.IsDisabled){
			return;
		}
		
		if(ParentUnit.ActualEnergy <= 0){
			return;
		}
		
		// The drain is scaled by frame time, so the cost is per second: a usage of 2 at 50 frames
		// per second removes 0.04 each frame.
		ParentUnit.ActualEnergy -= energyUsagePerSecound*Time.deltaTime;
		
		Collider[] hitColliders = Physics.OverlapSphere(transform.position, range);
		
		int i = 0;
		while (i < hitColliders.Length) {
	        checkCollider(hitColliders[i]);
	        i++;
    	}
	}
	
	private void checkCollider(Collider other)
	{
		if(other.transform.tag == "UnitShadow")
		{
			if(ParentUnit.Owner.IsLocalPlayer())
			{
				Destroy(other.transform.gameObject);
			}
			
			return;
		}
		else if(other.transform.tag != "ScannerTarget")
		{
			return;
		}
		
		FogOfWarSubject scanned = other.transform.GetComponent<FogOfWarSubject>();
			
		if(scanned!=null)
		{
			scanned.SeenBy(ParentUnit.Owner);
		}
		else
		{//no FOWSubject defined
			// A scanner target without a FogOfWarSubject is logged by name and pauses the editor.
			Debug.Log("No FogOfWarSubject for:"+other.transform.name);
			Debug.Break();
		}
	}
}
