using UnityEngine;

[System.Serializable]
//Bedingungen die erfüllt sein müssen damit ein Module in ein Unit eingefügt werden kann
public class BuildCondition{
	public Module.Abilitys ability;
	public Module.Sizes size;
	
	public BuildCondition() {
		this.ability = Module.Abilitys.none;
		this.size = Module.Sizes.none;
	}
	
	public bool Equals(BuildCondition b) {
		return this.ability == b.ability && this.size == b.size;
	}
	
	/// <summary>
	/// A condition with ability none is met by anything. Otherwise the ability must match and b's
	/// size must be at least this size, by enum order.
	/// </summary>
	public bool isMeetBy(BuildCondition b) {
		if(ability == Module.Abilitys.none) {
			return true;
		}else{ 
			return this.ability == b.ability && this.size <= b.size;
		}
	}
}
