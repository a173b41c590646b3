/*
 * Base component for modules mounted on a unit. It holds build and upgrade settings, finds its
 * parent Unit in Start, and checks its build conditions against those a unit already meets.
 * AbilityOrderIndex turns the ability into a sort key. Upgrade schedules a delayed call with
 * Invoke; when it fires, the unit relays UpgradeDo, which on the owner's client pays the new
 * module's cost, puts it in the same slot and destroys the old object.
 */
using UnityEngine;
using System.Collections.Generic;

public class Module : MonoBehaviour {

	public enum ReplaceModes
	{
		free,
		upgradeOnly,
		none
	}

	[SerializeField]
	private int orderIndexModifier;

	[SerializeField]
	protected Abilitys ability;

	[SerializeField]
	protected bool selfUpgradeable;

	[SerializeField]
	protected GameObject upgradeToPrefab;

	[SerializeField]
	protected ReplaceModes replaceMode;

	public BuildCondition[] buildConditions;

	[SerializeField]
	protected int buildMassCost;

	[SerializeField]
	protected MCargo.CargoBox[] buildCost;

	[SerializeField]
	private float buildTime = 2;

	[SerializeField]
	protected string buttonSpriteName = "btn_Empty";

	protected Unit parentUnit;

	/// <summary>
	/// Every value is given explicitly, and MAXP1 is one past the last ability.
	/// </summary>
	[System.Serializable]
	public enum Abilitys
	{
		// Psst, dont change ist around
		none = 0,
		holdCargo = 1,
		buildStations = 2,
		buildUnits = 3,
		buildModules = 4,
		mine = 5,
		tow = 6,
		scanOre = 7,
		scanProximity = 8,
		SupportMechanic = 9,
		SupportTechnic = 10,
		SupportWeapon = 11,
		SupportArmor = 12,
		refuel = 13,
		repair = 14,
		reload = 15,
		energy = 16,
		hangar = 17,
		weapon = 18,
		shield = 19,
		cargoConvert = 20,
		collectGas = 21,
		
		MAXP1 = 22
	}

	[System.Serializable]
	public enum Sizes
	{
		none = 0,
		SizeS,
		SizeN,
		SizeL,
		
		/// <summary>
		/// Evaluates to 4, one past the last size.
		/// </summary>
		MAXP1
	}

	public int AbilityOrderIndex()
	{	
		// The modifier is clamped to 0..9 and written back, so it only reorders modules within one
		// ability's block of ten; tow with modifier 3 gives 83. none sorts last, and unlisted
		// values sort first.
		this.orderIndexModifier = Mathf.Clamp(this.orderIndexModifier, 0, 9);
		switch(this.ability)
		{
		case Abilitys.holdCargo: 			return 10 + this.orderIndexModifier;
		case Abilitys.buildStations:		return 20 + this.orderIndexModifier;
		case Abilitys.buildUnits:			return 30 + this.orderIndexModifier;
		case Abilitys.buildModules:			return 40 + this.orderIndexModifier;
		case Abilitys.cargoConvert:			return 50 + this.orderIndexModifier;
		case Abilitys.mine:					return 60 + this.orderIndexModifier;
		case Abilitys.collectGas:			return 70 + this.orderIndexModifier;
		case Abilitys.tow:					return 80 + this.orderIndexModifier;
		case Abilitys.scanOre:				return 90 + this.orderIndexModifier;
		case Abilitys.scanProximity:		return 100 + orderIndexModifier;
		case Abilitys.SupportMechanic:		return 110 + this.orderIndexModifier;
		case Abilitys.SupportTechnic:		return 120 + this.orderIndexModifier;
		case Abilitys.SupportWeapon:		return 130 + this.orderIndexModifier;
		case Abilitys.SupportArmor:			return 140 + this.orderIndexModifier;		
		case Abilitys.refuel:				return 150 + this.orderIndexModifier;	
		case Abilitys.repair:				return 160 + this.orderIndexModifier;	
		case Abilitys.reload:				return 170 + this.orderIndexModifier;	
		case Abilitys.energy:				return 180 + this.orderIndexModifier;	
		case Abilitys.hangar:				return 190 + this.orderIndexModifier;	
		case Abilitys.weapon:				return 200 + this.orderIndexModifier;	
		case Abilitys.shield:				return 210 + this.orderIndexModifier;			
		case Abilitys.none:				return int.MaxValue;
		default:							return 0;
		}
	}

	public MCargo.CargoBox[] BuildCost
	{
		get{ return MCargo.GetGoodsCopy(this.buildCost); }
	}

	public float BuildTime
	{
		get{ return this.buildTime; }
	}

	public string ButtonSpriteName
	{
		get{ return this.buttonSpriteName; }
	}

	public bool SelfUpgradeable
	{
		get{ return this.selfUpgradeable; }
	}

	public ReplaceModes ReplaceMode
	{
		get{ return this.replaceMode; }
	}

	public Unit ParentUnit
	{
		get{ return this.parentUnit; }
	}

	public AFPlayer Owner
	{
		get{ return parentUnit.Owner; }
	}
	
	/**
	 * MonoBehaviour implementation
	 */
	protected void Start () 
	{
		// Without an upgrade prefab the module is never self-upgradeable, whatever the inspector
		// says. Subclasses call this through base.Start(), and parentUnit stays null until it
		// runs, so ParentUnit and Owner depend on it.
		if(this.upgradeToPrefab == null)
		{
			this.selfUpgradeable = false;
		}

		this.parentUnit = this.transform.parent.GetComponent<Unit>();
	}

	private void Update ()
	{
	
	}

	/**
	 * Getter
	 */
	public Abilitys getAbility()
	{
		return this.ability;
	}

	public Sizes GetSize()
	{
		// Size comes from the GameObject's tag; any tag other than the three size tags gives
		// Sizes.none.
		return Module.getSizeFromTag(this.gameObject.tag);
	}

	public static Sizes getSizeFromTag(string tag)
	{
		switch(tag)
		{
			case "SizeS":
				return Sizes.SizeS;
			case "SizeN":
				return Sizes.SizeN;
			case "SizeL":
				return Sizes.SizeL;
			default:
				return Sizes.none;
		}
		
	}
	
	public BuildCondition[] getBuildConditions()
	{
		return this.buildConditions;
	}

	public BuildCondition[] GetUnmeetConditions(BuildCondition[] buildConditionsMeet)
	{
		// Starts from the non-null required conditions, removes each one met by any supplied
		// condition, then removes duplicates by Equals. The j-- after RemoveAt stops the scan from
		// skipping the element that shifts into place.
		List<BuildCondition> unsatisfiedConditions = new List<BuildCondition>();

		for(int i = 0; i < this.buildConditions.Length; i++)
		{
			if(this.buildConditions[i] != null)
			{
				unsatisfiedConditions.Add(this.buildConditions[i]);
			}
		}

		for(int i = 0; i < buildConditionsMeet.Length; i++)
		{
			for(int j = 0; j < unsatisfiedConditions.Count; j++)
			{
				if(unsatisfiedConditions[j].isMeetBy(buildConditionsMeet[i]))
				{
					unsatisfiedConditions.RemoveAt(j);
					j--;
				}
			}
		}

		// Antidups
		for(int i = 0; i < (unsatisfiedConditions.Count - 1); i++)
		{
			for(int j = i + 1; j < unsatisfiedConditions.Count; j++)
			{
				if(unsatisfiedConditions[i].Equals(unsatisfiedConditions[j]))
				{
					unsatisfiedConditions.RemoveAt(j);
					j--;
				}
			}
		}

		return unsatisfiedConditions.ToArray();
	}

	public bool IsBuildable(BuildCondition[] buildConditionsMeet)
	{
		bool isbuildable = true;
		// Stops at the first required condition that no supplied condition meets. Null entries
		// count as met, and an empty condition array gives true.
		for(int i = 0; i < this.buildConditions.Length && isbuildable; i++)
		{
			bool condIsMeet = this.buildConditions[i] == null;
			for(int j = 0; j < buildConditionsMeet.Length && !condIsMeet; j++)
			{
				if(this.buildConditions[i].isMeetBy(buildConditionsMeet[j]))
				{
					condIsMeet = true;
				}
			}

			if(!condIsMeet)
			{
				isbuildable = false;
			}
		}

		return isbuildable;
	}

	public GameObject UpgradeToPrefab()
	{
		return this.upgradeToPrefab;
	}

	public bool IsUpgrading()
	{
		// A module counts as upgrading while its delayed Upgradeing call is still pending.
		return IsInvoking("Upgradeing");
	}
	
	public void Upgrade()
	{
		if(!this.selfUpgradeable)
		{
			return;
		}	
		else if(this.replaceMode == ReplaceModes.none)
		{
			return;
		}
		else if(this.upgradeToPrefab == null)
		{
			return;
		}

		Module newModule = this.upgradeToPrefab.GetComponent<Module>();

		// The delay is the new module's build time, read from the prefab.
		Invoke("Upgradeing", newModule.BuildTime);
	}
	
	private void Upgradeing()
	{
		// Hands the step to the unit's SendMsgToModule by the name UpgradeDo instead of calling it
		// directly.
		this.transform.parent.GetComponent<Unit>().SendMsgToModule(this, "UpgradeDo", false);
	}
	
	private void UpgradeDo()
	{
		Unit unit = this.transform.parent.GetComponent<Unit>();

		if(!unit.Owner.IsHandledByLocalClient())
		{
			return;
		}

		Module newModule = this.upgradeToPrefab.GetComponent<Module>();

		// The cost is negated, and the same negated amounts are first checked with CargoCheck and
		// then applied with CargoTransfer.
		MCargo.CargoBox[] cost = MCargo.Negate(newModule.BuildCost);
		if(unit.CargoCheck(cost))
		{
			unit.CargoTransfer(cost);

			Module[] modulesInSlotsArray = unit.getModules();
			int currentSlot = unit.GetModulSlotIndex(this);
			if (currentSlot >= 0)
			{
				// A cargo module's contents are read before it is replaced. They are transferred
				// back after the new module is in the slot and build conditions are refreshed.
				MCargo.CargoBox[] keptCargoBoxes = null;
				if(this.ability == Abilitys.holdCargo)
				{
					keptCargoBoxes = ((MCargo)this).GetAmount();
				}

				modulesInSlotsArray[currentSlot] = ((GameObject)Instantiate(this.upgradeToPrefab)).GetComponent<Module>();
				modulesInSlotsArray[currentSlot].transform.parent = this.transform.parent;
				modulesInSlotsArray[currentSlot].transform.localPosition = this.transform.localPosition;
				modulesInSlotsArray[currentSlot].transform.rotation = this.transform.rotation;

				unit.refreshBuildConditionsMeet();

				if(keptCargoBoxes != null)
				{
					unit.CargoTransfer(keptCargoBoxes);
				}

				Destroy(this.gameObject);
			}
		}
		else
		{
			// On failure, the owner gets a message that lists the cost as positive amounts.
			unit.Owner.MessageHandler("IGSM-ConNCargo|" + unit.unitName + "|" + MCargo.GoodsToString(MCargo.Negate(cost), "\n  "), unit, null);
		}
	}
}
