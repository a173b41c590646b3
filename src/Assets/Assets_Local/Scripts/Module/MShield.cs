/*
 * Runs a unit's shield. Strength regenerates linearly toward its maximum, and hits passed on by
 * the MPartShield body drain it. While the shield is up, Update fades the body's alpha toward a
 * level tied to the remaining strength and draws unit energy. The shield only comes up when
 * ShallBeActive is set, strength is above 10% and the unit is not moving. The locally handled
 * owner decides activation and strength and sends both to other clients by RPC.
 */
using UnityEngine;

public class MShield : Module
{
	[SerializeField]
	private MPartShield shield;

	[SerializeField]
	private float maxStrength = 120;

	[SerializeField]
	private float secToRegenerate = 120;

	private float actualStrength;
	private float lastSyncedActualStrength;
	private float maxVisualChangePerSecound = 0.4f;

	private bool activated;
	private bool shallBeActive;

	private float lastTimeHit;

	[SerializeField]
	private int resistance = 10;

	[SerializeField]
	private float energyUsagePerSecound = 0.5f;

	/*
	 * Members
	 */
	public float MaxStrength
	{
		get { return this.maxStrength; }
	}

	public int Resistance
	{
		get{ return this.resistance; }
	}

	public float ActualStrength
	{
		get{ return this.actualStrength; }
		set{ this.actualStrength = Mathf.Clamp(value, 0f, this.maxStrength); }
	}

	[RPC]
	private void SyncActualStrength(float strength)
	{
		this.ActualStrength = strength;
	}

	public float GetActualStrengthFactor()
	{
		return this.actualStrength / this.maxStrength;
	}

	private bool Activated
	{
		get{ return this.activated; }
		set{
			// Only the owner's client changes the flag, and only on a real change, so each switch
			// sends one RPC. On other clients this setter does nothing, and SyncActivated writes
			// the field instead.
			if(this.Owner.IsHandledByLocalClient() && this.activated != value)
			{
				this.activated = value;
				this.networkView.RPC("SyncActivated", RPCMode.Others, value);
			}
		}
	}

	[RPC]
	private void SyncActivated(bool status)
	{
		if(this.Owner.IsHandledByLocalClient()){ return; }
		this.activated = status;
	}

	public bool ShallBeActive
	{
		get{ return this.shallBeActive; }
		set{ this.shallBeActive = value; }
	}

	public AFPlayer Owner
	{
		get{ return this.ParentUnit.Owner; }
	}

	/**
	 * MonoBehaviour implementation
	 */
	private void Awake()
	{
		this.ability = Abilitys.shield;
	}

	private void Start () 
	{
		base.Start();
		this.shallBeActive = false;
		this.Activated = false;
		this.actualStrength = this.maxStrength;
	}
	
	private void Update ()
	{
		if(this.ParentUnit.IsDisabled || !this.ParentUnit.IsOperational())
		{
			if(this.Activated)
			{
				this.Activated = false;
			}
			if(this.shield.ShieldAlpha > 0)
			{
				this.shield.ShieldAlpha = 0;	// a disabled unit's shield breaks down at once
			}
		}
		else
		{
			// Coming back up needs more than 10% strength, for example above 12 of the default
			// 120, so a shield broken at 0 stays down while it regenerates.
			if(!this.Activated && this.shallBeActive && this.actualStrength > this.maxStrength * 0.1f && !this.ParentUnit.isMoving())
			{
				this.Activated = true;
			}

			if(this.Activated && (!this.shallBeActive || this.ParentUnit.isMoving()))
			{
				this.Activated = false;
			}

			if(this.actualStrength < this.maxStrength)
			{
				this.ActualStrength += this.maxStrength / this.secToRegenerate * Time.deltaTime;
			}

			if(this.Activated)
			{
				if(!this.shield.gameObject.activeSelf)
				{
					this.shield.gameObject.SetActive(true);
				}

				this.ParentUnit.ActualEnergy -= this.energyUsagePerSecound * Time.deltaTime;

				// alpha-value
				float aim = 0.1f + 0.9f * this.GetActualStrengthFactor();

				// aim runs from 0.1 at zero strength to 1.0 at full strength, so half strength
				// gives 0.55. Alpha moves toward it by at most 0.4 per second and is clamped so it
				// does not overshoot.
				if(this.shield.ShieldAlpha < aim)
				{
					this.shield.ShieldAlpha = Mathf.Clamp(this.shield.ShieldAlpha + this.maxVisualChangePerSecound * Time.deltaTime, 0, aim);
				}
				else if(this.shield.ShieldAlpha > aim)
				{
					this.shield.ShieldAlpha = Mathf.Clamp(this.shield.ShieldAlpha - this.maxVisualChangePerSecound * Time.deltaTime, aim, 1);
				}
			}
			else if(this.shield.ShieldAlpha > 0)
			{
				// When the shield is off, the fade stops at 0.1 rather than 0, and the body is
				// then hidden directly, so the setter's hide-at-zero is not what ends this fade.
				this.shield.ShieldAlpha = Mathf.Clamp(this.shield.ShieldAlpha - this.maxVisualChangePerSecound * Time.deltaTime, 0.1f, 1);

				if(this.shield.ShieldAlpha <= 0.1f)
				{
					this.shield.gameObject.SetActive(false);
				}
			}
		}

		if(this.ParentUnit.Owner.IsHandledByLocalClient())
		{
			// Strength is sent only after it drifts more than 5 from the last sent value, or when
			// it reaches 0, so other clients see a breakdown at once.
			if(Mathf.Abs(this.actualStrength - this.lastSyncedActualStrength) > 5 || 
			   (this.actualStrength == 0 && this.lastSyncedActualStrength != 0))
			{
				this.networkView.RPC("SyncActualStrength", RPCMode.Others, this.actualStrength);
				this.lastSyncedActualStrength = this.actualStrength;
			}
		}
	}

	// Container for received damage
	public void ReceiveDmg(float amount, int shieldPenetration)
	{
		if(!this.Owner.IsHandledByLocalClient()){ return; }
		if(this.actualStrength == 0){ return; }

		// Warns the owner at most once per 60 seconds; a lastTimeHit of 0 means no hit has been
		// recorded yet.
		if(this.lastTimeHit == 0 || this.lastTimeHit + 60 < Time.time)
		{
			this.lastTimeHit = Time.time;
			this.ParentUnit.Owner.MessageHandler("IGSM-UnderAttack|" + this.ParentUnit.unitName, this.ParentUnit, null);
		}

		// calcuation for the reduction of the ActualStrength
		this.ActualStrength -= amount * ((float)shieldPenetration / (float)this.resistance);

		// Damage is scaled by penetration over resistance: 30 damage at penetration 5 against the
		// default resistance of 10 removes 15. Because the setter clamps at 0, an exact 0 here
		// drops the shield.
		if(this.actualStrength == 0)
		{
			this.Activated = false;
		}
	}

}
