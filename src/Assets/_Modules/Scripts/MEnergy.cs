using UnityEngine;



public class MEnergy : DroneModule
{
	/// <summary>
	/// This list is shared by all instances and created on the first Start.
	/// </summary>
	private static BetterList<MEnergy> energymodules;
	[SerializeField]
	private float energy2Mass = 0.5f;
	
	
	void Start()
	{
		base.Start();
		ability = Abilitys.energy;
		if(energymodules == null)
			energymodules = new BetterList<MEnergy>();
		energymodules.Add(this);
	}
	
	void Update(){}
	
	void OnDestroy()
	{
		energymodules.Remove(this);
		base.OnDestroy();
	}

	public static bool RequestEnergy(Unit target)
	{
		if(energymodules == null)
			return false;
		// Units tagged "CaUnit" always succeed without queueing a drone.
		if(target.tag == "CaUnit")
			return true;
		//take the energymodules and select the nearest with no queue or the one with lowest queue.
		if(!QueueRequestToResponsibleModule(energymodules.ToArray(), target)) 
		{
			target.Owner.MessageHandler("IGSM-NEnergyM|" + target.unitName, target);
			return false;
		}
		return true;
	}

	public override bool Request(Unit target)
	{
		return RequestEnergy(target);
	}

	public override void OnDroneAtTarget(Drone d)
	{
		float am = d.Target.MaxEnergy - d.Target.ActualEnergy;
		// The cost is negative, and CeilToInt rounds it toward zero, e.g. -0.5*3 = -1.5 gives -1.
		MCargo.CargoBox[] engCost = MCargo.GoodsOf(processMaterial, Mathf.CeilToInt(-energy2Mass * am)); //zv in Mass
		if(parentUnit.CargoCheck(engCost)) //is the cargo correct.
		{
			//then everything is ok.
			parentUnit.CargoTransfer(engCost);
			d.Target.ActualEnergy = d.Target.MaxEnergy;
		}
		else //otherwise deliver the maximum choose AI
		{
			int mstored = parentUnit.GetAmmountOf(processMaterial);
			// All stored material is used up here, giving 1/energy2Mass energy per unit, e.g. 10
			// at 0.5 gives 20. The target may stay below max.
			float energyForm = mstored / energy2Mass;
			//take certain amount from the station and give energy.
			parentUnit.CargoTransfer(MCargo.GoodsOf(processMaterial, -mstored));
			d.Target.ActualEnergy += energyForm;
			//produce an ai message that this module is low on its refill source.
			parentUnit.Owner.MessageHandler("IGSM-EnergyNMass|" + parentUnit.unitName, parentUnit, MCargo.Negate(engCost));
		}
		d.Invoke("ReturnToHost", processingTime);
	}
}
