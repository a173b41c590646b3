using System;
using UnityEngine;

/// <summary>Cargo fähiges Module.</summary>
public class MCargo : Module
{
	/// <summary>Der natürliche cargo ordering Parameter. Kleinere Werte kommen nach oben</summary>
	public static int CargoSortPrio(CargoType t)
	{
		// Order follows this priority, not the enum values. Unlisted types, including empty and
		// the dummies, get 100 and sort last.
		switch(t)
		{
		case CargoType.Mass:		return 1;
		case CargoType.Gas:			return 2;
		case CargoType.Stemmater:	return 3;
		case CargoType.Chemical:	return 4;
		case CargoType.Alloy:		return 5;
		case CargoType.Composite:	return 6;
		case CargoType.ModuleParts:	return 7;
		case CargoType.ShipParts:	return 8;
		case CargoType.StationParts:return 9;
		case CargoType.TechParts:	return 10;
		case CargoType.MechParts:	return 11;
		case CargoType.WeaponPartsT1:return 12;
		case CargoType.WeaponPartsT2:return 13;
		case CargoType.WeaponPartsT3:return 14;
		case CargoType.ArmorPartsT1:return 15;
		case CargoType.ArmorPartsT2:return 16;
		case CargoType.ArmorPartsT3:return 17;
		default:					return 100;
		}
	}

	/// <summary>
	/// There is no range check, so any int casts, even outside the enum.
	/// </summary>
	public static CargoType CTypeFrom(int i){ return (CargoType)i; }
	public static CargoType CTypeFrom(string s)
	{
		// The match is exact and case-sensitive. Unknown strings fall back to Mass, not empty.
		for(int i=(int)CargoType.empty;i<(int)CargoType.MAX;i++)
			if(((CargoType)i).ToString() == s)
				return (CargoType)i;
		return CargoType.Mass;
	}

	/// <summary>The different Cargo types. Old goods have been replaced.</summary>
	public enum CargoType { empty, Mass, Stemmater, Alloy, Chemical,
	/*           5    */	Composite, ShipParts, StationParts, TechParts, dummy1, dummy2,
	/*   11             */	MechParts, dummy3, dummy4, WeaponPartsT1,
	/*   15   */			WeaponPartsT2, WeaponPartsT3, ArmorPartsT1, ArmorPartsT2, ArmorPartsT3,
	/*   20 */				ModuleParts, Gas, MAX }

	/// <summary>Ein Cargo-Box. Besteht aus dem Goodstype und der Anzahl. Max Größe: 2^31</summary>
	[Serializable]
	public class CargoBox
	{
		/// <summary>The Type Of the Good.</summary>
		public CargoType type = CargoType.empty;
		/// <summary>The Number of this Type in the CargoBox.</summary>
		[SerializeField] //actually not needed, but in interface header field.
		private int amount = 0;

		/// <summary>Creates an empty cargobox.</summary>
		public CargoBox(){}

		/// <summary>Copy Constructor.</summary>
		public CargoBox(CargoBox a){ type = a.type; amount = a.amount; }

		/// <summary>Creates an new CargoBox with type and amount.</summary>
		/// <param name="type"></param>
		/// <param name="amount"></param>
		public CargoBox(CargoType type, int amount)
		{
			this.type = type;
			this.amount = amount;
		}

		/// <summary>Returns or sets the amount of this Cargobox. (setting zero complete this cargobox by removing the type).</summary>
		public int Amount
		{
			get { return amount; }
			// Only exactly zero clears the type. A negative amount keeps it.
			set { amount = value; if(amount == 0) type = CargoType.empty; }
		}

		/// <summary>Change Amount of this box. Clamped to [0, capacity].</summary>
		public int Transfer(int val, int capacityPerBox)
		{
			// An untyped box takes nothing and hands val back, so callers must set the type first.
			if(type == CargoType.empty)
			{
				Debug.Log("cargotype not set before transfer!");
				return val;
			}

			int rest = 0;
			// This returns the signed part that did not fit. With capacity 250: amount 200 plus 80
			// fills to 250 and returns 30, while amount 50 minus 80 empties the box and returns
			// -30.
			if(amount + val > capacityPerBox)
			{
				rest = val - (capacityPerBox - amount);
				Amount = capacityPerBox;
			}
			else if(amount + val < 0)
			{
				rest = val + amount;
				Amount = 0;
			}
			else Amount += val;

			return rest;
		}

		/// <summary>Returns the amount of this box after the transfer. Goods will not be changed!!</summary>
		public int TransferCheck(int val, int capacityPerBox)
		{
			// An untyped box is treated as a fresh empty box for positive values. Like Transfer,
			// this returns the remainder.
			if(type == CargoType.empty && val > 0)
				return Mathf.Max(val - capacityPerBox, 0);

			int rest = 0;
			if(amount + val > capacityPerBox)
			{
				rest = val - (capacityPerBox - amount);
			}
			else if(amount + val < 0)
			{
				rest = val + amount;
			}
			return rest;
		}

		public string ToTrString(string format = "{0,5} {1}")
		{
			return string.Format(format, amount, Localization.instance.Get(type.ToString()));
		}

		public string ToTrString(int minAmount, string formatOK = "{0,5} {1}", string formatNOK = "[FF0000]{0,5}[-] {1}")
		{
			// formatOK is used when amount is at most minAmount.
			return string.Format(amount <= minAmount ? formatOK : formatNOK, amount, Localization.instance.Get(type.ToString()));
		}
	}

	private CargoBox[] cargoBoxes;
	[SerializeField]
	private int capacityPerBox = 250;
	[SerializeField]
	private int capacityBoxes = 4;
	public int CapacityPerBox{ get { return capacityPerBox; } }
	public int CapacityBoxes{ get { return capacityBoxes; } }

	private void Awake()
	{
		ability = Abilitys.holdCargo;
		// The box count is fixed here, and capacityBoxes is not read again for sizing.
		cargoBoxes = new CargoBox[capacityBoxes];
		for(int i=0; i< cargoBoxes.Length; i++)
			cargoBoxes[i] = new CargoBox();
	}

	void Update(){}
	
	// Get copy of goods array. (for iterating over copy)
	public static CargoBox[] GetGoodsCopy(CargoBox[] original)
	{
		CargoBox[] copy = new CargoBox[original.Length];
		for(int i=0;i < original.Length; i++)
			copy[i] = new CargoBox(original[i]);
		return copy;
	}
	//get array of goods that is stored in this cargo.
	public CargoBox[] GetAmount()
	{
		// These are copies, so changing them does not touch the cargo.
		return GetGoodsCopy(cargoBoxes);
	}
	//get number of a specific good type in this cargo.
	public int GetAmountOf(CargoType type)
	{
		int i = 0;
		foreach(CargoBox current in cargoBoxes)
			if(current.type == type)
				i+= current.Amount;
		return i;
	}
	//Returns the maximum number of all types in this cargo.
	public int GetMaxCapacity()
	{
		return capacityPerBox * capacityBoxes;
	}
	//Returnes the maximum number of a given type in this cargo.
	public int GetMaxCapacityOf(CargoType type)
	{
		int i = 0;
		foreach(CargoBox current in cargoBoxes)
			if(current.type == type || current.type == CargoType.empty)
				i+= capacityPerBox;
		return i;
	}
	//transfers the ammount of goods into the cargo and returns a remainder.
	public int Transfer(CargoType type, int amount)
	{
		// Boxes are visited in array order with the running remainder. An empty box that comes
		// before a partly filled box of the same type is claimed first. Negative amounts only
		// drain boxes of that type.
		foreach(CargoBox current in cargoBoxes)
		//transfer all amount (also the amount is only 0 to recognize cargo for transporting).
			if(current.type == type && type != CargoType.empty)
				amount = current.Transfer(amount, capacityPerBox);
			else if(current.type == CargoType.empty && amount > 0) //also always transfer positve goods to empty when comming from outside (for cargo transport missions).
			{
				current.type = type;
				amount = current.Transfer(amount, capacityPerBox);
			}
		return amount;
	}
	//Transfer all goods inside the given array.
	public CargoBox[] Transfer(CargoBox[] goods)
	{
		//go sequentiel over all requested goods..
		foreach(CargoBox currentCargoAmount in goods)
		//go sequentiel over all cargo boxes
			foreach(CargoBox currentCargoBox in cargoBoxes)
				//test if the current good is already in this cargobox
				if(currentCargoBox.type == currentCargoAmount.type && currentCargoAmount.type != CargoType.empty)
					//transfer goodsbox into this cargo. The remainder is then written back into the array.
					currentCargoAmount.Amount = currentCargoBox.Transfer(currentCargoAmount.Amount, capacityPerBox);
				else if(currentCargoBox.type == CargoType.empty && currentCargoAmount.Amount > 0)
				{
					currentCargoBox.type = currentCargoAmount.type;
					//transfer goodsbox into this cargo. The remainder is then written back into the array.
					currentCargoAmount.Amount = currentCargoBox.Transfer(currentCargoAmount.Amount, capacityPerBox);
				}
		return goods;
	}
	//Same as transfer, except it will not change the goods.
	public int TransferCheck(CargoType type, int amount)
	{
		// No copy is made here, so each empty box can absorb up to capacityPerBox for this one
		// type.
		foreach(CargoBox current in cargoBoxes)
			if(current.type == type || current.type == CargoType.empty)
				amount = current.TransferCheck(amount, capacityPerBox);
		return amount;
	}
	//Same as transfer, except it will not change the goods.
	public CargoBox[] TransferCheck(CargoBox[] goods)
	{
		//copy of the cargo boxes, so that an empty box taken by one good is not offered to the next
		CargoBox[] boxes = GetGoodsCopy(cargoBoxes);
		//go sequentiel over all requested goods..
		foreach(CargoBox currentCargoAmount in goods)
		//go sequentiel over all cargo boxes
			foreach(CargoBox currentCargoBox in boxes)
				//test if the current good is already in this cargobox
				if(currentCargoBox.type == currentCargoAmount.type || currentCargoBox.type == CargoType.empty)
				{
					if(currentCargoBox.type == CargoType.empty && currentCargoAmount.Amount > 0)
						currentCargoBox.type = currentCargoAmount.type;
					//transfer goodsbox into this cargo. The remainder is then written back into the array.
					currentCargoAmount.Amount = currentCargoBox.TransferCheck(currentCargoAmount.Amount, capacityPerBox);
				}
		// Goods now holds the remainders. If every entry is zero, all of it fits.
		return goods;
	}


	/// <summary>Create a good array with only one cargo box.</summary>
	public static CargoBox[] GoodsOf(CargoType type, int amount)
	{
		CargoBox[] goods = new CargoBox[1];
		goods[0] = new CargoBox(type, amount);
		return goods;
	}

	/// <summary>
	/// Returns a string representing the contents of the given goods array.
	/// </summary>
	/// <param name="goods">cargo box array (for example obtained via unit.getCargo() )</param>
	/// <param name="seperator">configurable line seperator.</param>
	/// <returns>
	/// A string representing the goods.
	/// </returns>
	public static string GoodsToString(CargoBox[] goods, string seperator = "\n  ")
	{
		if(Localization.instance == null)
			return string.Empty;
		string res = string.Empty;

		foreach(CargoBox current in goods)
			res += seperator + current.ToTrString();

		// Substring(1) drops only the first character of the first separator. With the default,
		// the text starts with two spaces.
		return res.Length > 0 ? res.Substring(1) : string.Empty;
	}



	public static string GoodsToString(CargoBox[] goods, Unit u, string seperator = "\n  ")
	{
		if(Localization.instance == null || u == null)
			return string.Empty;
		string res = string.Empty;
		
		foreach(CargoBox current in goods)
			res += seperator + current.ToTrString(u.GetAmmountOf(current.type));
		
		return res.Length > 0 ? res.Substring(1) : string.Empty;
	}

	/// <summary>
	/// Merges the goods into one CargoBox. (if there are two CargoBox of the same type in the array)
	/// </summary>
	/// <param name="goods">The goodsarray to process.</param>
	/// <returns>A new array where each good is only listed once.</returns>
	public static CargoBox[] OneBoxPerType(CargoBox[] goods)
	{
		// The input boxes are changed too: a merged entry is transferred down to 0, which makes it
		// empty. Entries with amount 0 are left out.
		System.Collections.Generic.List<CargoBox> res = new System.Collections.Generic.List<CargoBox>();

		foreach(CargoBox current in goods)
		{
			//merge current into the already existing boxes
			foreach(CargoBox added in res)
				if(added.type == current.type)
					current.Amount = added.Transfer(current.Amount, int.MaxValue);
			//add current if not already deleted
			if(current.Amount != 0)
				res.Add(new CargoBox(current.type, current.Amount));
		}
		return res.ToArray();
	}

	/// <summary>
	/// Removes Empty entries from the array.
	/// </summary>
	/// <param name="goods">The goodsarray to process.</param>
	/// <returns>A new array with only valid entries.</returns>
	public static CargoBox[] RemoveEmpty(CargoBox[] goods)
	{
		System.Collections.Generic.List<CargoBox> res = new System.Collections.Generic.List<CargoBox>();
		
		foreach(CargoBox current in goods)
		{
			//add current if not already deleted
			if(current.type != CargoType.empty)
				res.Add(current);
		}
		return res.ToArray();
	}

	/// <summary>
	/// Sorts the array, using CargoSortPrio().
	/// </summary>
	/// /// <param name="goods">The goodsarray to process.</param>
	public static CargoBox[] SortGoods(CargoBox[] goods)
	{
		// This sorts in place, returns the same array and is not stable for equal priorities.
		if(goods.Length < 2)
			return goods;
		for(int i=0; i< goods.Length-1;i++)
		{
			int t0 = CargoSortPrio(goods[i].type);
			for(int a=i+1; a < goods.Length; a++)
			{
				int t1 = CargoSortPrio(goods[a].type);
				
				if(t0 > t1)
				{
					CargoBox tmp = goods[i];
					goods[i] = goods[a];
					goods[a] = tmp;
					// t0 follows the box now at i, so later comparisons use it.
					t0=t1;
				}
			}
		}
		return goods;
	}

	/// <summary>
	/// Changes the sign of all Goods.
	/// </summary>
	/// <param name="goods">The goodsarray to process.</param>
	public static CargoBox[] Negate(CargoBox[] goods)
	{
		foreach(CargoBox current in goods)
			current.Amount = -current.Amount;
		return goods;
	}
	
	/// <summary>
	/// Multiply the amount with the multiplier.
	/// </summary>
	/// <param name="goods">The goodsarray to process.</param>
	/// <param name="f">The multiplier.</param>
	public static CargoBox[] Multiply(CargoBox[] goods, int f)
	{
		foreach(CargoBox current in goods)
			current.Amount *= f;
		return goods;
	}
	
	/// <summary>
	/// Multiply the amount with the multiplier.
	/// </summary>
	/// <param name="goods">The goodsarray to process.</param>
	/// <param name="f">The multiplier.</param>
	public static CargoBox[] Multiply(CargoBox[] goods, float f)
	{
		foreach(CargoBox current in goods)
			current.Amount = Mathf.CeilToInt(current.Amount * f);
		return goods;
	}

	/// <summary>Sum two goods array together and return the new one.</summary>
	public static CargoBox[] Sum(CargoBox[] goodsA, CargoBox[] goodsB)
	{
		// New boxes are made, so neither input is changed, and duplicates inside goodsA are merged
		// as well. An entry that sums to zero becomes empty and no longer matches its type.
		System.Collections.Generic.List<CargoBox> res = new System.Collections.Generic.List<CargoBox>();

		foreach(CargoBox current0 in goodsA)
		{
			bool isContained = false;
			foreach(CargoBox current1 in res)
				if(current1.type == current0.type)
				{
					current1.Amount += current0.Amount;
					isContained = true;
				}
			if(!isContained)
				res.Add(new CargoBox(current0.type, current0.Amount));
		}
		foreach(CargoBox current0 in goodsB)
		{
			bool isContained = false;
			foreach(CargoBox current1 in res)
				if(current1.type == current0.type)
				{
					current1.Amount += current0.Amount;
					isContained = true;
				}
			if(!isContained)
				res.Add(new CargoBox(current0.type, current0.Amount));
		}

		return res.ToArray();
	}
	//returns true, if each cargo has an amount of zero.
	public static bool IsEmpty(CargoBox[] goods)
	{
		// An empty array gives true here and in IsRequest and IsOffer alike.
		bool res = true;
		foreach(CargoBox current in goods)
			res &= current.Amount == 0;
		return res;
	}
	//returns true, if each cargo has a negative amount.
	public static bool IsRequest(CargoBox[] goods)
	{
		bool res = true;
		foreach(CargoBox current in goods)
			res &= current.Amount < 0;
		return res;
	}
	//returns true, if each cargo has a positive amount.
	public static bool IsOffer(CargoBox[] goods)
	{
		bool res = true;
		foreach(CargoBox current in goods)
			res &= current.Amount > 0;
		return res;
	}
}
