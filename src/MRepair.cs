using UnityEngine;

public class MRepair : DroneModule
{	
	private static BetterList<MRepair> repairmodules;//keeping trak of all repair modules

	[SerializeField]
	private float health2Mass=0.5f;//tells how much ammount is consumed per repaired hp
	
	// Use this for initialization
	private void Start ()
	{
		base.Start();
		ability = Abilitys.repair;//override to repair ability
		
		if(repairmodules == null)
		{
			repairmodules = new BetterList<MRepair>();	
		}
		repairmodules.Add(this);
	}
	
	// Update is called once per frame
	private void Update ()
	{
	
	}
	
	void OnDestroy()//dequeue
	{
		// Guarded because the static list may never have been created.
		if(repairmodules!=null){
			repairmodules.Remove(this);
		}
		base.OnDestroy();
	}
	//--core functions for repair queues--
	public static bool RequestRepair(Unit target)
	{
		if(repairmodules == null)
		{
			return false;	
		}
			
		if(target.tag == "CaUnit"){return true;}
		
		if(!QueueRequestToResponsibleModule(repairmodules.ToArray(),target))
		{
			target.Owner.MessageHandler("IGSM-NRepM|"+target.unitName,target,null);
			return false;//will return false if no module if ffound
		}
		
		return true;
	}
	
	public override bool Request(Unit target)
	{//called by the button script on the overlay
		return RequestRepair(target);
	}

	public override void OnDroneAtTarget (Drone d)
	{
		//repair the target
		float processingTimeFactor = 1;
			//first check for destroyed module or low structure hit-points to repair
		float massRequired = d.Target.MaxHealth - d.Target.ActualHealth;
		
		if(massRequired>0)
		{
			// The cost is health2Mass per missing hp, rounded up. Example: 25 hp missing at 0.5
			// costs 13.
			MCargo.CargoBox[] required = MCargo.GoodsOf(processMaterial, Mathf.CeilToInt(-health2Mass*massRequired));
				//check for the required mass
			if(parentUnit.CargoCheck(required))
			{
				//handover the mass
				parentUnit.CargoTransfer(required);
				
				// The delay starts at 1 second and grows with the fraction repaired. Example:
				// processingTime 4 with 50 of 200 hp missing gives 2 seconds.
				processingTimeFactor += processingTime*(massRequired/d.Target.MaxHealth);
				//prepare the repaired target
				d.Target.ActualHealth = d.Target.MaxHealth;
				//send the target information to all other players by update the local resource(s)
				d.Target.networkView.RPC ("SyncDmg", RPCMode.OthersBuffered, d.Target.ActualHealth);//send this value to all other dps
			}
			else
			{//Not enough mass
				int remainingMass = parentUnit.GetAmmountOf(processMaterial);
				
				// Partial repair: all remaining material is spent. Example: 5 units at 0.5 per hp
				// restore 10 hp.
				float massToMaxHealth = remainingMass/health2Mass;//means 'the maximum that can be repaired with this'
				processingTimeFactor += processingTime*(massToMaxHealth/d.Target.MaxHealth);
				
				parentUnit.CargoTransfer(MCargo.GoodsOf(processMaterial,-remainingMass));
				
				d.Target.ActualHealth += massToMaxHealth;
					d.Target.networkView.RPC ("SyncDmg", RPCMode.OthersBuffered, d.Target.ActualHealth);//send this value to all other dps
				
				//display message		
				parentUnit.Owner.MessageHandler("IGSM-RepNMass|"+parentUnit.unitName, parentUnit, MCargo.Negate(required));
			}
		}

		//Reset disable & movement speed debuff
		if(d.Target.IsDisabled)
		{
			processingTimeFactor +=processingTime*0.5f;
			d.Target.IsDisabled = false;	
		}
		
		if(d.Target.MovementFactor!=1)
		{
			processingTimeFactor+=processingTime*(1-d.Target.MovementFactor);
			d.Target.MovementFactor = 1;	
		}
		
		d.Invoke("ReturnToHost",processingTimeFactor);//return after the given amount of time
	}
}
