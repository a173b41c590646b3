using UnityEngine;

/// <summary>Sammelt Gas in einer nebula.</summary>
public class MGasCollector : Module
{
	[SerializeField]
	private float energyUsagePerSecound; //energy for mining per second
	[SerializeField]
	private int speed; //amount of gas per second

	private float timeToMine;
	private Nebula target;
	private float mineTic = 10f;
	public int Speed{ get { return speed; } }
	public int GasLeft{ get { return target != null ? target.UnminiedGas : 0;} }


	private void Awake()
	{
		ability = Abilitys.collectGas;
		// Zero means inactive. Only the local client sets a time in Start, so no other instance
		// mines.
		timeToMine = 0;
	}

	// Use this for initialization
	void Start()
	{
		base.Start();
		if(ParentUnit.Owner.IsHandledByLocalClient())
			timeToMine = Time.time + mineTic;
	}
	
	// Update is called once per frame
	void Update()
	{
		//not needed when not initialized, need enough energy to start.
		if(timeToMine > 0 && !ParentUnit.IsPhantom())
		{
			//mine if energy is enough
			ParentUnit.ActualEnergy -= energyUsagePerSecound * Time.deltaTime;
			if(timeToMine <= Time.time)
			{
				//update timer for next run..
				timeToMine = Time.time + mineTic;

				////////stop if any blocking situation is on..
				if(ParentUnit.IsDisabled)
				{
					SetParticleSystem(false);
					// Adding 2 on top of the 10 s tick means 12 s until the next try.
					timeToMine += 2; //if disabled wait longer
					return;
				}
				if(ParentUnit.IsTowed)
				{
					SetParticleSystem(false);
					timeToMine += 2; //if towed wait longer
					target = null;
					return;
				}
				if(ParentUnit.ActualEnergy <= 0)
				{
					SetParticleSystem(false);
					timeToMine += 2; //if out of energy wait longer
					return; //not enough energy.
				}



				//if no target then search for another one.
				if(target == null)
				{
					target = Nebula.FindOneInRange(ParentUnit.transform.position, true);
					if(target == null)
					{
						// This waits 20 s.
						timeToMine = Time.time + mineTic * 2f; //if nothing found wait longer.
						return;
					}
					particleSystem.startColor = target.NebulaColor;
				}

				//only start if nebula in range.
				if(!target.IsInRange(ParentUnit.transform.position))
				{
					target = null;
					timeToMine = Time.time + mineTic * 2f;
					SetParticleSystem(false);
					return; //not in range
				}

				//mine
				int mined = Mathf.Min(speed, ParentUnit.GetCargoCapacityLeft(MCargo.CargoType.Gas));
				if(mined> 0)
				{
					//minus the amount in the gas cloud and for the next run..
					int gasMined = target.CollectGas(mined);
					if(gasMined == 0)
					{
						target = null;
						timeToMine = Time.time + mineTic * 2f;
						SetParticleSystem(false);
						return; //nebula is empty
					}
					ParentUnit.CargoDefrag();
					//cargo transfer goods
					ParentUnit.CargoTransfer(MCargo.GoodsOf(MCargo.CargoType.Gas, gasMined));
					if(!particleSystem.isPlaying) //try to open particle systems.
					{
						SetParticleSystem(true);
					}
				}
				else
				{
					SetParticleSystem(false);
				}
			}
		}
	}



	private void SetParticleSystem(bool active)
	{
		// This only acts on a change of state, so the message goes out once per switch.
		if(active != particleSystem.isPlaying)
		{
			if(active)
			{
				particleSystem.Play();
				ParentUnit.SendMsgToModule(this, "StartPS", true);
			}
			else
			{
				particleSystem.Stop();
				ParentUnit.SendMsgToModule(this, "StopPS", true);
			}
		}
	}

	//functions for external access on events
	public void StartPS()
	{
		particleSystem.Play();
	}

	public void StopPS()
	{
		particleSystem.Stop();
	}
}
