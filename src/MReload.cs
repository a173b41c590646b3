using UnityEngine;

public class MReload : DroneModule
{
	
	private static BetterList<MReload> reloadmodules;//keeping trak of all reload modules
	
	// Use this for initialization
	private void Start ()
	{
		base.Start();
		ability = Abilitys.reload;//override to reload ability
		
		if(reloadmodules == null)
		{
			reloadmodules = new BetterList<MReload>();	
		}
		reloadmodules.Add(this);
	}
	
	// Update is called once per frame
	private void Update ()
	{
	
	}
	
	void OnDestroy()//dequeue
	{
		reloadmodules.Remove(this);
		base.OnDestroy();
	}
	//--core functions for reload queues--
	public static bool RequestReload(Unit target)
	{
		if(reloadmodules == null)
		{
			return false;	
		}
			
		// CaUnit-tagged targets report success without queueing a drone.
		if(target.tag == "CaUnit"){return true;}
		
		if(!QueueRequestToResponsibleModule(reloadmodules.ToArray(),target))
		{
			target.Owner.MessageHandler("IGSM-NAmoM|"+target.unitName,target,null);
			return false;//will return false if no module if ffound
		}
		
		return true;
	}
	
	public override bool Request(Unit target)
	{//called by the button script on the overlay
		return RequestReload(target);
	}
		
	public override void OnDroneAtTarget(Drone d)
	{
		//request the required amount ammunition
		MCargo.CargoBox[] required = MCargo.GoodsOf(processMaterial, -d.Target.GetMassToReload());		
		
		// Reloading is all or nothing: with too little material nothing is taken. The drone
		// returns after processingTime either way.
		if(parentUnit.CargoCheck(required))
		{
			//reload the target
			parentUnit.CargoTransfer(required);
			d.Target.ReloadWeapons();
		}
		else
		{	
			//no loading because not enough mass
			parentUnit.Owner.MessageHandler("IGSM-AmoNMass|"+parentUnit.unitName, parentUnit, MCargo.Negate(required));
		}
		
		d.Invoke("ReturnToHost",processingTime);//return after the given amount of time
	}
}
