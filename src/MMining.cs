using UnityEngine;

public class MMining : Module
{
	[SerializeField]
	private float energyUsagePerSecound;//values how much energy the unit looses if it is deployed
	[SerializeField]
	private int miningSpeed;//value how many mass the unit carry home per second'
	
	private float timeToMine=0;
	private Asteroid asteroid;
	private float mineTic = 10;
	
		// Use this for initialization
	void Awake ()
	{
		ability = Abilitys.mine;
		timeToMine = 0;
	}
	
	public void mountToAsteroid ()
	{
		parentUnit = transform.parent.GetComponent<Unit>();
		// The asteroid is expected on the grandparent; either lookup failing leaves mining off.
		asteroid = transform.parent.parent.gameObject.GetComponent<Asteroid>();
		
		if(ParentUnit==null || asteroid == null)
		{//modularbug
			timeToMine=0;
		}
		else if(ParentUnit.Owner.IsHandledByLocalClient())
		{
			timeToMine = Time.time + mineTic;
			SetParticleSystem(true);
		}
		else
		{
			timeToMine = 0;	
		}
	}
	
		// Update is called once per frame
	void Update ()
	{
		// A timeToMine of 0 means mining is off; any other value is the time of the next tick.
		// Energy drains every frame while it is on, even during the pauses below.
		if(timeToMine>0)
		{	
			ParentUnit.ActualEnergy -= energyUsagePerSecound*Time.deltaTime;
			
			if(timeToMine <= Time.time){
				timeToMine = Time.time + mineTic;
				
				// A disabled unit or one without energy stops the effect and retries after mineTic
				// plus 2 seconds, 12 by default.
				if(ParentUnit.IsDisabled){
					SetParticleSystem(false);
					timeToMine += 2;
					return;
				}
				
				if(ParentUnit.ActualEnergy <= 0){
					SetParticleSystem(false);
					timeToMine += 2;
					return;
				}
				
				int freeMassInAsteroid = asteroid.mineMass(miningSpeed);
				
				if(freeMassInAsteroid == 0){
					//disable the miningmodule if the asteroid has no recource/mass left
					timeToMine = 0;
					SetParticleSystem(false);
					return;
				}
					
				//try to seperate amount of available free space from mass	
				ParentUnit.CargoDefrag();
				MCargo.CargoBox[] minedMass = ParentUnit.CargoTransfer(MCargo.GoodsOf(MCargo.CargoType.Mass, freeMassInAsteroid));
				
				//return the unprocessed unit
				asteroid.returnMass(minedMass[0].Amount);
				//Stop the mining process until the CargoHold is free enough again
				if(minedMass[0].Amount!=0){
					SetParticleSystem(false);	
				}
				else if(!gameObject.particleSystem.isPlaying)
				{
					SetParticleSystem(true);
				}
			}
		}
	}
	
	private void SetParticleSystem(bool active)
	{
		if(active != particleSystem.isPlaying)
		{
			if(active)
			{
				particleSystem.Play();
				ParentUnit.SendMsgToModule(this,"StartPS",true);
			}
			else
			{
				particleSystem.Stop();
				ParentUnit.SendMsgToModule(this,"StopPS",true);
			}
		}
	}
	
	//--synchronisation--
	public void StartPS()
	{
		particleSystem.Play();		
	}
	
	public void StopPS()
	{
		particleSystem.Stop();		
	}
	
	public int GetMiningSpeed()
	{
		return miningSpeed;
	}
	
	public int GetUnminedMass()
	{
		return asteroid.GetUnminedMass();
	}
}
