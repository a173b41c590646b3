/*
 * Latches onto a GamePiece and drags it behind the unit. Connect checks the target against the
 * weight limit and the can-tow flags, then places the connect point. Update steps through a state
 * machine: rotate toward the target, drive to it if it is out of reach, then tow it while draining
 * energy. SetTowingSpeed and Release add and remove the same movementSlowdown from the unit's
 * MovementFactor. The module is kept only on the owner's client.
 */
using UnityEngine;

public class MTow : Module
{
	[SerializeField]
	private Transform connectPoint;

	[SerializeField]
	private bool canTowUnits = true;

	[SerializeField]
	private bool canTowEnemyUnits = false;

	[SerializeField]
	private bool canTowMissionObjects = true;

	[SerializeField]
	private bool canTowAsteroids = false;

	[SerializeField]
	private int maxTowWeight = 2000;

	[SerializeField]
	private float minSlowdown = 0.3f;

	[SerializeField]
	private float variableSlowdown = 0.6f;

	[SerializeField]
	private float energyUsagePerSecound = 0.2f;

	private GamePiece target;
	private Unit targetUnit;
	private Asteroid targetAsteroid;
	private Status status;
	private GamePiece originalMvtTarget;
	private Vector3 targetForward;

	private float movementSlowdown;
	private float lastTimeTargetWasMoved;

	private enum Status
	{
		idle,
		rot2Target,
		mvt2Target,
		towing
	}

	/*
	 * Members 
	 */

	public bool CanTowUnits
	{
		get{ return this.canTowUnits; }
	}
	
	public bool CanTowEnemyUnits
	{
		get{ return this.canTowEnemyUnits; }
	}

	public bool CanTowMissionObjects
	{
		get{ return this.canTowMissionObjects; }
	}

	public bool CanTowAsteroids
	{
		get{ return this.canTowAsteroids; }
	}

	public int MaxTowWeight
	{
		get{ return this.maxTowWeight; }
	}

	/**
	 * MonoBehaviour implementation
	 */
	private void Start () 
	{
		base.Start();

		if(!this.ParentUnit.Owner.IsHandledByLocalClient())
		{
			// Destroy takes effect at the end of the frame, so the rest of Start still runs.
			Destroy(this);
		}

		this.targetForward = new Vector3(0, 1, -1);

		// These clamps cap the total slowdown at 1: minSlowdown is at most 0.5, and
		// variableSlowdown is at most whatever is left.
		this.minSlowdown = Mathf.Clamp(this.minSlowdown, 0, 0.5f);
		this.variableSlowdown = Mathf.Clamp(this.variableSlowdown, 0, 1 - this.minSlowdown);
	}

	private void OnDestroy()
	{
		if(this.target != null)
		{
			this.Release();
		}
	}

	private void Update ()
	{
		if(this.target)
		{	
			if(!this.ParentUnit.IsOperational())
			{
				this.Release();
				return;
			}

			this.ParentUnit.ActualEnergy -= this.energyUsagePerSecound * Time.deltaTime;

			// Get vetor of the moveingTarget
			Vector3 worldConnectPoint = this.connectPoint.position - this.target.transform.position;

			// alignmentprogress
			if(this.status == Status.rot2Target && !this.ParentUnit.isMoving())
			{
				// Keeps rotating until RotateTowards returns 0.2 or less; until then the rest of
				// this frame's towing is skipped.
				if(this.ParentUnit.RotateTowards(this.target.transform, Vector3.forward) > 0.2f)
				{
					return;
				}

				// if far away than move to it
				if((this.transform.parent.position - this.target.transform.position).magnitude > this.connectPoint.localPosition.z + 5)
				{
					if(this.status != Status.mvt2Target)
					{
						this.status = Status.mvt2Target;
						// The unit's own movement target is saved so it can be restored once the
						// tow target is reached.
						this.originalMvtTarget = this.ParentUnit.getMovementTarget();
						this.ParentUnit.setMovementTarget(this.target);
						this.particleSystem.Stop();
					}

					return;
				}
				else // towing
				{
					this.status = Status.towing;
					this.SetTowingSpeed();
					this.particleSystem.Play();
				}
			}
			
			if(this.status == Status.mvt2Target)
			{
				// Reach is the connect point's z, which is the sum of both radii set in Connect,
				// plus 5; radii of 10 and 6 allow 21 units.
				if((this.transform.parent.position - this.target.transform.position).magnitude < this.connectPoint.localPosition.z + 5)
				{
					this.status = Status.towing;
					this.SetTowingSpeed();

					if(this.originalMvtTarget)
					{
						this.ParentUnit.setMovementTarget(this.originalMvtTarget);
					}
					else
					{
						this.ParentUnit.stopMovement();
					}
					this.originalMvtTarget = null;
					
					this.particleSystem.Play();
				}
			}
			
			if(this.targetUnit)
			{
				this.targetUnit.RotateTowards(this.transform, this.targetForward);
			}
			
			// MoveTargetBy stamps lastTimeTargetWasMoved, so automatic towing pauses for 2 seconds
			// after a manual move.
			if(this.status == Status.towing && this.lastTimeTargetWasMoved + 2 <= Time.time)
			{
				if(this.ParentUnit.isMoving())
				{
					this.target.transform.position = this.connectPoint.position;
				}
				else
				{
					// While the unit stands still, the target eases in by a third of its offset
					// per second, and it snaps into place once it is within 0.1 units.
					if(worldConnectPoint.sqrMagnitude > 0.01f)
					{
						this.target.transform.position = this.target.transform.position + (worldConnectPoint * Time.deltaTime * 0.33f);
					}
					else
					{
						this.target.transform.position = this.connectPoint.position;
					}
				}
			}
		}
	}

	public bool Connect(GameObject newTarget)
	{
		GamePiece gp = newTarget.GetComponent<GamePiece>();
		if(gp != null)
		{
			return this.Connect(gp);
		}

		return false;
	}

	public bool Connect(GamePiece newTarget)
	{
		if(newTarget == null){ return false; }
		if(newTarget == this.transform.parent){ return false; }

		if(!newTarget.IsTowable || newTarget.IsTowed || this.maxTowWeight < newTarget.Weight)
		{
			this.target = null;
			return false;
		}

		this.status = Status.rot2Target;
		this.target = newTarget;

		this.targetUnit = this.target as Unit;
		this.targetAsteroid = this.target as Asteroid;

		if(this.targetUnit)
		{
			// Platforms are never towed, and units owned by an enemy of the local player need
			// canTowEnemyUnits. A rejection goes through Release to reset the status and target
			// fields.
			if(this.targetUnit.GetUnitCategory() == Unit.UnitCategorys.Platform || 
			   (!this.canTowUnits && !this.canTowEnemyUnits) || 
			   (!this.canTowEnemyUnits && this.targetUnit.Owner.IsEnemyOf(NetworkMaster.LocalPlayer)))
			{
				this.Release();
				return false;
			}
			
			this.targetUnit.stopAll();
		}
		else if(this.targetAsteroid)
		{
			if(!this.canTowAsteroids)
			{
				this.Release();
				return false;
			}
		}
		else if(newTarget is MissionObject)
		{
			if(!this.canTowMissionObjects)
			{
				this.Release();
				return false;
			}
		}

		newTarget.IsTowed = true;

		// The connect point sits straight ahead at the sum of both radii, for example 10 + 6 = 16
		// units; the particle size follows it, 16 / 20 = 0.8.
		this.connectPoint.localPosition = new Vector3(0, 0, this.ParentUnit.Radius + newTarget.Radius);

		this.particleSystem.startSize = this.connectPoint.localPosition.z / 20;

		return true;
	}

	private void SetTowingSpeed()
	{
		if(this.target.Weight > this.maxTowWeight)
		{
			this.movementSlowdown = 0.98f;
			Debug.LogWarning("target.Weight>maxTowWeight");
		}
		// Slowdown grows linearly with weight. With the defaults, a 1000-weight target gives 0.3 +
		// 0.6 × 0.5 = 0.6, and a 2000-weight target gives 0.9.
		this.movementSlowdown = this.minSlowdown + this.variableSlowdown * ((float)this.target.Weight / (float)this.maxTowWeight);

		this.ParentUnit.MovementFactor -= this.movementSlowdown;
	}

	public void Release()
	{
		this.status = Status.idle;

		this.target.IsTowed = false;
		this.target = null;
		this.targetUnit = null;
		this.targetAsteroid = null;

		// Adds back exactly what SetTowingSpeed took away. movementSlowdown is 0 if towing never
		// started, so the factor is then unchanged.
		this.ParentUnit.MovementFactor += this.movementSlowdown;
		this.movementSlowdown = 0;

		this.particleSystem.Stop();
	}

	public bool IsTowing()
	{
		return this.target != null;
	}

	public void MoveTargetBy(Vector3 d)
	{
		if(this.target == null)
		{
			return;
		}

		this.lastTimeTargetWasMoved = Time.time;

		float noCollideDistance = this.ParentUnit.Radius;
		if(this.targetAsteroid != null)
		{
			noCollideDistance += this.targetAsteroid.Radius;
		}

		if(this.targetUnit != null)
		{
			noCollideDistance += this.targetUnit.Radius;
		}

		// The move is applied only if the target's new offset from the unit stays inside the
		// combined radii. A target that is neither a unit nor an asteroid counts only the unit's
		// own radius.
		if((this.target.transform.position - this.ParentUnit.transform.position + d).sqrMagnitude < noCollideDistance * noCollideDistance)
		{
			this.target.transform.position = target.transform.position + d;
		}
	}
	

}
