using UnityEngine;

/// <summary>
///  Implements AI-Behaviour of Cargo-Moduls
/// </summary>
public class AIBMCargo : AIBModule {
	
	// Use this for initialization
	void Start () {
		base.Start();
	}
	
	protected override void OnTick() {
		base.OnTick();		
	}

	/// <summary>
	/// Returns the player's nearest cargo behaviour whose squared distance is below sqrDistMin, or
	/// null.
	/// </summary>
	public static AIBMCargo FindOneNear(AFPlayer player, Vector3 position, float sqrDistMin = float.MaxValue) {
		return FindOneNear<AIBMCargo>(player, position, sqrDistMin);
	}
	
	public static AIBMCargo[] FindAllFor(AFPlayer player) {
		return FindAllFor<AIBMCargo>(player);
	}	
}
