/*
 * Drives a computer-controlled unit. In Start the component destroys itself unless it sits on a
 * real, non-phantom Unit whose owner is not human and is handled by the local client. Otherwise it
 * joins a static registry and runs OnTick on a repeating timer. Each tick checks that the owner's
 * AI player still exists and is alive, and calls OnPlayerIsDead if not. Otherwise the tick sends
 * the unit back to the owner's first unit when ammunition, range, energy or health runs low and no
 * supply request succeeds. The static finders search the shared registry by owner and subtype, and
 * OnDestroy unregisters the component.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIBehaviour : MonoBehaviour
{
	private Unit subjectUnit;
	private float sleepTime = 10.0f;
	/// <summary>
	/// Time.time of the last help request; stays 0 until the first one, and limits requests to one
	/// every 10 seconds.
	/// </summary>
	private float timeHelpRequested = 0;

	/// <summary>
	/// Shared registry that the static finders read; created in Awake, filled in Start and emptied
	/// in OnDestroy.
	/// </summary>
	private static List<AIBehaviour> allAIB;

	
	/// AProperties
	public Unit SubjectUnit { get { return subjectUnit; } }
	public float SleepTime
	{
		get { return sleepTime; }
		set {
			// Out-of-range values are clamped, so 0.2 becomes 1 and 600 becomes 300; a running
			// timer is restarted with a 2 second delay, while before Start the new value is picked
			// up by Start itself.
			sleepTime = Mathf.Clamp(value, 1, 300);
			if (IsInvoking("OnTick"))
			{
				CancelInvoke("OnTick");
                InvokeRepeating("OnTick", 2.0f, sleepTime);
            }
		}
	}
	public float TimeHelpRequested { get { return timeHelpRequested; } }

	protected void Awake()
	{
		if (allAIB == null)
		{
			allAIB = new List<AIBehaviour>();
		}
	}

	protected void Start()
	{
		subjectUnit = transform.GetComponent<Unit>();

		// Each rejection returns before the component is registered; Destroy is deferred,
		// OnDestroy still runs, and removing an unregistered item from the list does nothing.
		if (subjectUnit == null || subjectUnit.IsPhantom())
		{
			UnityEngine.Object.Destroy(this);
			return;
		}
        if (subjectUnit.Owner.playerType == AFPlayer.Type.human)
        {
            UnityEngine.Object.Destroy(this);
            return;
        }
        if (!subjectUnit.Owner.IsHandledByLocalClient())
        {
            UnityEngine.Object.Destroy(this);
            return;
        }

        // First tick after 10 seconds, then one every sleepTime seconds.
        InvokeRepeating("OnTick", 10.0f, sleepTime);

        allAIB.Add(this);
	}

    private void OnDestroy()
    {
        CancelInvoke("OnTick");

        allAIB.Remove(this);
    }
	
	void Update()
	{
	}

    /// <summary>
    /// Returns false when the owner counts as dead, so overriding ticks can check the base result
    /// before doing their own work.
    /// </summary>
    protected virtual bool OnTick()
    {
        if (IsAIPlayerAlive() == false)
        {
            OnPlayerIsDead();
            return false;
        }

        CheckDroneRessources();

        return true;
    }

    protected bool IsAIPlayerAlive()
    {
        // Looks up the owner's AI player once and caches it on the owner; if none is found, the
        // player is treated as dead.
        if (SubjectUnit.Owner.aiPlayer == null) SubjectUnit.Owner.aiPlayer = AIPlayer.FindAIPlayerFor(SubjectUnit.Owner);
        if (SubjectUnit.Owner.aiPlayer == null)
            return false;

        return (SubjectUnit.Owner.PStatus != AFPlayer.Status.dead);
    }

    protected virtual void OnPlayerIsDead()
    {
        // Buffered RPCs are removed before the network object is destroyed, so they are not
        // replayed to peers that join later.
        Network.RemoveRPCs(networkView.viewID);
        Network.Destroy(networkView.viewID);
    }


	public virtual void OnUnderAttack()
	{
		// A friendly battle unit at any distance is accepted; if it is at least 40 units away
		// (1600 squared) and this unit can move, the unit heads there instead of asking for help.
		AIBBattleUnit friend = FindOneNear<AIBBattleUnit>(subjectUnit.Owner, transform.position, float.MaxValue);
		if(friend != null)
		{
			if ((friend.transform.position - this.transform.position).sqrMagnitude >= 1600.0f && subjectUnit.CanMove())
			{
				if (subjectUnit.getMovementTarget() != friend.SubjectUnit)
				{
					subjectUnit.setMovementTarget(friend.SubjectUnit);
				}
				return;
			}
		}
        // Throttles help requests: with a last request at t=0, a call at t=12 records a new one,
        // and a later call at t=15 is skipped because 10+12 > 15.
        if (timeHelpRequested + 10.0f <= Time.time)
        {
            timeHelpRequested = Time.time;
            subjectUnit.Owner.aiPlayer.lastHelpRequested = this;
        }
	}

    public void CheckDroneRessources()
	{
		// Skips every check while the unit is already heading to the owner's first unit, so the
		// order is not reissued.
		if (subjectUnit.getMovementTarget() == SubjectUnit.Owner.PlayerUnits[0])
		{
			return;
		}

		// Each check below sends the unit home only if the matching request call returns false;
		// several checks can repeat the same stop and move order.
		if (subjectUnit.HasWeapons() && subjectUnit.GetAmmunitionFactor() < 0.5f && !MReload.RequestReload(SubjectUnit) && subjectUnit.CanMove())
		{
			subjectUnit.stopAll();
			subjectUnit.setMovementTarget(SubjectUnit.Owner.PlayerUnits[0].gameObject);
		}

		if (subjectUnit.CanMove()) {
			// Compares squared values: a unit 30 units away with 25 range gives 900 > 625, so it
			// turns back unless refuelling is granted.
			if ((subjectUnit.Owner.PlayerUnits [0].transform.position - this.transform.position).sqrMagnitude > subjectUnit.RemainingRange * SubjectUnit.RemainingRange && !MRefuel.RequestRefuel(SubjectUnit)) {
				subjectUnit.stopAll();
				subjectUnit.setMovementTarget (SubjectUnit.Owner.PlayerUnits[0].gameObject);
			}
		}

		if (subjectUnit.GetActualEnergyFactor() < 0.5f && !MEnergy.RequestEnergy(SubjectUnit) && subjectUnit.CanMove())
		{
			subjectUnit.stopAll();
			subjectUnit.setMovementTarget (SubjectUnit.Owner.PlayerUnits[0].gameObject);
		}

		if (subjectUnit.GetActualHealthFactor() < 0.5f && !MRepair.RequestRepair(SubjectUnit) && subjectUnit.CanMove())
		{
			subjectUnit.stopAll();
			subjectUnit.setMovementTarget (SubjectUnit.Owner.PlayerUnits[0].gameObject);
		}
	}

	/// <summary>
	/// Filters FindAllFor further to idle units strictly inside the squared radius, keeping
	/// registry order.
	/// </summary>
	public static T[] FindAllIdle<T>(AFPlayer player, Vector3 position, float sqrDistMax) where T : AIBehaviour
	{
		T[] foundAIBs = FindAllFor<T>(player);

		List<T> foundAIBsIdle = new List<T>();
		foreach (T aib in foundAIBs)
		{
			if (aib.SubjectUnit.Owner.Equals(player) && aib.SubjectUnit.IsIdle())
			{
				if ((position - aib.transform.position).sqrMagnitude < sqrDistMax)
				{
					foundAIBsIdle.Add(aib);
				}
			}
		}

		return foundAIBsIdle.ToArray();
	}

	/// <summary>
	/// sqrDistMin is a squared upper bound that shrinks to each better match; it returns null if
	/// nothing is strictly closer, and on ties the earlier registry entry wins.
	/// </summary>
	public static T FindOneNear<T>(AFPlayer player, Vector3 position, float sqrDistMin = float.MaxValue) where T: AIBehaviour
	{
		T nearestAIB = null;

		foreach (AIBehaviour aib in allAIB)
		{
			if (aib.SubjectUnit.Owner.Equals(player) && (aib as T))
			{
				float distance = (position - aib.SubjectUnit.transform.position).sqrMagnitude;
				if (distance < sqrDistMin)
				{
					nearestAIB = aib as T;
					sqrDistMin = distance;
				}
			}
		}

		return nearestAIB;
	}

	public static T[] FindAllFor<T>(AFPlayer player) where T : AIBehaviour
	{
		List<T> foundAIBs = new List<T>();

		foreach (AIBehaviour aib in allAIB)
		{
			// In the condition, the cast uses Unity's object truth test, so it holds only for a
			// live instance of T.
			if (aib.SubjectUnit.Owner.Equals(player) && (aib as T))
			{
				foundAIBs.Add(aib as T);
			}
		}
		return foundAIBs.ToArray();
	}
}
