using UnityEngine;

public class MRefuel : DroneModule
{
	
	private static BetterList<MRefuel> refuelmodules;//keeping trak of all refuel modules
	
	// Use this for initialization
	private void Start ()
	{
		base.Start();
		ability = Abilitys.refuel;//override to refuel ability
		
		if(refuelmodules == null)
		{
			refuelmodules = new BetterList<MRefuel>();	
		}
		refuelmodules.Add(this);
	}
	
	// Update is called once per frame
	private void Update ()
	{
	
	}
	
	void OnDestroy()//dequeue
	{
		refuelmodules.Remove(this);
		base.OnDestroy();
	}
	//--core functions for refuel queues--
	public static bool RequestRefuel(Unit target)
	{
		// If no refuel module ever started, this fails without a message.
		if(refuelmodules == null)
		{
			return false;	
		}
			
		// CaUnit-tagged targets report success without queueing a drone.
		if(target.tag == "CaUnit"){return true;}
		
		if(!QueueRequestToResponsibleModule(refuelmodules.ToArray(),target))
		{
			target.Owner.MessageHandler("IGSM-NFuelM|"+target.unitName,target,null);
			return false;//will return false if no module if ffound
		}
		
		return true;
	}
	
	public override bool Request(Unit target)
	{//called by the button script on the overlay
		return RequestRefuel(target);
	}
		
	public override void OnDroneAtTarget(Drone d)
	{
		float addedRange = d.Target.MaxRange - d.Target.RemainingRange;
		
		//request the required amount of fuel
		MCargo.CargoBox[] required = MCargo.GoodsOf(processMaterial, Mathf.CeilToInt(-d.Target.FuelToRange*addedRange));		
		// A full refill costs FuelToRange per missing range unit, rounded up. Example: 0.5 times
		// 35 gives 17.5, so 18 are withdrawn.
		if(parentUnit.CargoCheck(required))
		{
			parentUnit.CargoTransfer(required);//the full amount of fuel can be used
		
			d.Target.RemainingRange = d.Target.MaxRange;
		}
		else
		{//not enough fuel to get a full fuell up, but something at all
			int remainingMass = parentUnit.GetAmmountOf(processMaterial);
			//calculate the amount of fuel we used, change data:
			float remainingFuel = remainingMass/d.Target.FuelToRange;
			//remove the fuel which can be used entirely
			parentUnit.CargoTransfer(MCargo.GoodsOf(processMaterial, -remainingMass));
			//add the remaining fuel to remaining range
			d.Target.RemainingRange += remainingFuel;
			//Display a message about too less mass	
			parentUnit.Owner.MessageHandler("IGSM-FuelNMass|"+parentUnit.unitName, parentUnit, MCargo.Negate(required));
		}
		
		// Movement resumes only for a moving target that now has range left.
		if(d.Target.isMoving() && d.Target.RemainingRange >0)
		{
			d.Target.resumeMovement();	
		}
		
		d.Invoke("ReturnToHost",processingTime);//return after the given amount of time
	}
}
