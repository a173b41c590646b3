using UnityEngine;

/// <summary>Cargo module for converting energy and stuff into other cargo types.</summary>
public class MCargoConverter : Module
{
	[SerializeField]
	private MCargo.CargoBox[] resources;
	[SerializeField]
	private MCargo.CargoBox[] products;
	[SerializeField]
	private ProdType productionType;
	private int productIndex;
	[SerializeField]
	private float energyUsagePerSecound = 0.2f;
	public ProdType ProductionType { get { return productionType; } }
	/// <summary>The capacity of the cargo where this module is connected to. Used in endless production mode.</summary>
	[SerializeField]
	private int endlessProdBoxCap = 1;
	/// <summary>
	/// The value is kept at 1 or more.
	/// </summary>
	public int EndlessProdBoxCap { get { return endlessProdBoxCap; } set { endlessProdBoxCap = Mathf.Clamp(value, 1 , int.MaxValue); } }
	[SerializeField]
	private float conversionTime = 2f;
	private float nextTimeActive;
	private float lastTimeActive; //for tracking blocke times. If it is to long, then inform the player.
	public int ProductIndex { get { return productIndex; } set { productIndex = Mathf.Clamp(value, 0, products.Length - 1); } }

	[SerializeField]
	private int production = -1; //count down this before deactivating. -1 = inifinite.
	public MCargo.CargoBox[] ProductList
	{
		get { return MCargo.GetGoodsCopy(products); }
	}

	public MCargo.CargoBox[] Feedstock
	{
		get
		{
			// Here resources and products pair by index, and only the selected pair is used.
			if(productionType == ProdType.OptionalProduction)
				return MCargo.GoodsOf(resources[productIndex].type, resources[productIndex].Amount);
			return MCargo.GetGoodsCopy(resources);
		}
	}

	public MCargo.CargoBox[] Products
	{
		get
		{
			// InOut produces every product. The other modes produce only the selected one.
			if(productionType == ProdType.InOut)
				return MCargo.GetGoodsCopy(products);
			return MCargo.GoodsOf(products[productIndex].type, products[productIndex].Amount);
		}
	}

	public int Production
	{
		get { return production; }
		set
		{
			production = value;
			// A new order waits a full conversionTime before its first batch.
			nextTimeActive = Time.time + conversionTime;
		}
	}

	public enum ProdType { InOut, OptionalProduct, OptionalProduction }

	void Start()
	{
		base.Start();

		if(productionType == ProdType.OptionalProduction && products.Length != resources.Length)
			Debug.Log("Invalid ressources to products number.");

		ability = Abilitys.cargoConvert;
		// Destroy takes effect after the current frame, so the rest of Start still runs.
		if(!ParentUnit.Owner.IsHandledByLocalClient())
			Destroy(this); //Only process module on local instance.

		//wait until first conversion.
		nextTimeActive = Time.time + conversionTime;
		lastTimeActive = Time.time;
		//make sure resource is properly signed.
		if(!MCargo.IsRequest(resources))
			resources = MCargo.Negate(resources);
		//make sure the product are properly signed
		if(!MCargo.IsOffer(products))
			products = MCargo.Negate(products);
	}

	private void Update()
	{
		if(nextTimeActive <= Time.time && production != 0 && ParentUnit != null)
		{
			// The timer resets before the state checks, so a blocked unit retries once every
			// conversionTime.
			nextTimeActive = Time.time + conversionTime;
			//only when its ready
			if(ParentUnit.IsPhantom()) 
				return;
			//only when its functional.
			if(ParentUnit.IsDisabled || !ParentUnit.IsOperational()) 
				return;

			//can it consume the resources - the current selected resources.
			MCargo.CargoBox[] needed = Feedstock;
			if(ParentUnit.CargoCheck(needed))
			{
				MCargo.CargoBox[] added = Products;
				// In endless mode production stops once stock plus one batch reaches box size
				// times endlessProdBoxCap. For example, 450 + 50 >= 250*2.
				if(production < 0) //figure out wheter to stop if in availability production mode.
				{
					for(int i=0; i< added.Length; i++)
						if(ParentUnit.GetAmmountOf(added[i].type) + added[i].Amount >= ParentUnit.GetCargoBoxSize() * endlessProdBoxCap)
							return;
				}
				//can it store the generated products.
				if(ParentUnit.CargoCheck(added))
				{
					//reduce amountes
					if(production > 0)
						production--;
					//reduce energy
					ParentUnit.ActualEnergy -= energyUsagePerSecound * conversionTime;
					//update the cargo
					ParentUnit.CargoTransfer(needed);
					ParentUnit.CargoTransfer(added);
					//update block timing.
					lastTimeActive = Time.time;
				}
				//the generated products cannot be stored.
				else if(Time.time - lastTimeActive > 120f)
				{
					lastTimeActive = Time.time;
					//produce a message that the cargoconversion will not start because not enough cargo is free.
					ParentUnit.Owner.MessageHandler("IGSM-ConNSpace|" + ParentUnit.unitName, ParentUnit);
				}
			}
			//ressources are not available
			else if(Time.time - lastTimeActive > 120f)
			{
				lastTimeActive = Time.time;
				//produce a message that the cargoconversion will not start because the resources are missing.
				MCargo.CargoBox[] goods = MCargo.Negate(needed);
				ParentUnit.Owner.MessageHandler("IGSM-ConNCargo|" + ParentUnit.unitName + "|" 
				                                + MCargo.GoodsToString(goods), ParentUnit, goods); 
			}
		}
	}
}
