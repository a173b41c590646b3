/*
 * Marks the module as a weapon ability and binds to the Weapon component on the same object,
 * removing itself if there is none.
 */
using UnityEngine;

public class MWeapon : Module {

	private Weapon weapon;

	/*
	 * Members
	 */
	public Weapon ModulWeapon
	{
		get{ return this.weapon; }
	}

	/**
	 * MonoBehaviour implementation
	 */
	private void Start () 
	{
		base.Start();

		this.ability = Abilitys.weapon;

		this.weapon = this.gameObject.GetComponent<Weapon>();

		if(this.weapon == null)
		{
			Debug.Log("No Weapon found");
			Destroy(this);
		}
	}
}
