/*
 * Forwards hits on the visible shield body to the MShield on its parent object. It also exposes
 * the body's material alpha as a property whose setter shows the object when alpha rises above
 * zero and hides it at exactly zero.
 */
using UnityEngine;

// This class is just a "sub"-class for the shields actual physy things
public class MPartShield : MonoBehaviour
{
	private MShield parentModule;

	/*
	 * Members
	 */
	public AFPlayer Owner
	{
		get{ return this.parentModule.Owner; }
	}
	
	/*
	 * MonoBehaviour implementation
	 */
	private void Start ()
	{
		// Needs a parent transform that carries MShield, because Owner and ReceiveDmg both go
		// through this lookup.
		this.parentModule = this.transform.parent.GetComponent<MShield>();
		this.ShieldAlpha = 0;
	}

	private void Update ()
	{
	}
	
	/* 
	 * Methods
	 */
	public void ReceiveDmg(float amount, int shieldPenetration)
	{
		this.parentModule.ReceiveDmg(amount, shieldPenetration);
	}
	
	public float ShieldAlpha
	{
		get{ return this.gameObject.renderer.material.color.a; }
		set{ 
			this.gameObject.renderer.material.color = new Color(this.gameObject.renderer.material.color.r, 
			                                                this.gameObject.renderer.material.color.g, 
			                                                this.gameObject.renderer.material.color.b, 
			                                                value);

			if(value > 0 && !this.gameObject.activeSelf)
			{
				this.gameObject.SetActive(true);
			}
			if(value == 0 && this.gameObject.activeSelf)
			{
				this.gameObject.SetActive(false);
			}
		}
	}
}
