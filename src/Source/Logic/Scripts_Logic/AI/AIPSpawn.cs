/*
 * Computer player that spawns units itself instead of ordering them. When its queue is empty, a
 * tick picks the first spawnable unit of the current tier in random order and queues it with its
 * combined build time. A delayed SpawnNext later assembles that unit at the shipyard's spawn point
 * and sends it to a new copy of the shipyard's clear-point marker. The queue is shared by both
 * methods, and only one SpawnNext call is kept pending at a time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AIPSpawn : AIPlayer
{
    private AIBMShipyard shipyard;

	public AIBMShipyard Shipyard
	{
		get
		{
		    // Searches for the shipyard nearest to the owner's first unit whenever the cached
		    // value is null or destroyed, so a lost shipyard is replaced on a later access.
		    if (shipyard == null)
		    {
		        shipyard = AIBMShipyard.FindOneNear(subjectPlayer, subjectPlayer.PlayerUnits[0].transform.position);
		    }
		    return shipyard;
		}
	}

    private void Awake()
    {
        base.Awake();
		templatesToSpawn = new List<AIPlayer.TierTemplateID>();
    }

	protected override void OnTick()
	{
		base.OnTick();

        // Refilling only when the queue is empty, together with the early return below, means at
        // most one entry is added per tick.
        if (templatesToSpawn.Count == 0)
		{
			MatchUnitCountTarget();
		}
    }

	private void OnDestroy()
	{
		templatesToSpawn.Clear();
        base.OnDestroy();
	}

    private void MatchUnitCountTarget()
    {
        if (!initialized)
        {
            return;
        }

        int[] array = new int[tiers[tierIndex].tierUnits.Length];

        for (int k = 0; k < array.Length; k++)
        {
            array[k] = k;
        }

        // Randomize
        for (int k = 0; k < array.Length; k++)
        {
            // Performs array.Length swaps of two random positions, which may be the same position,
            // so the checking order changes from tick to tick.
            int i1 = UnityEngine.Random.Range(0, array.Length);
            int i2 = UnityEngine.Random.Range(0, array.Length);

            int tmp = array[i1];
            array[i1] = array[i2];
            array[i2] = tmp;
        }

        for(int i = 0; i < tiers[tierIndex].tierUnits.Length; i++)
        {
			AIPlayerTierUnit tierUnit = tiers[tierIndex].tierUnits[array[i]];
			if(tierUnit.CanSpawn(subjectPlayer, tiers[tierIndex].unitLimit, timeInTier))
			{
				// Stores the tier and the entry index so SpawnNext can check the entry again; the
				// wait equals the template's combined build time.
				templatesToSpawn.Add(new TierTemplateID(tierIndex, array[i], tierUnit.unitTemplate.GetCombinedBuildTime()));
				if (!IsInvoking("SpawnNext"))
				{
					Invoke("SpawnNext", templatesToSpawn[0].constructTime);
				}
                return;
			}
		}
    }
	
	private void SpawnNext()
	{
		if (templatesToSpawn.Count == 0)
		{
			return;
		}

		#region reaload shipyard
		// Without a shipyard the queue is kept, and the method tries again every 0.5 seconds.
		if (Shipyard == null)
		{
			if (!IsInvoking("SpawnNext"))
			{
			    Invoke("SpawnNext", 0.5f);
			}
			return;
		}
		#endregion
		
		Unit spawenedUnit = null;

		#region Process template selection
		AIPlayerTierUnit tierUnitEntry = tiers[templatesToSpawn[0].tierIndex].tierUnits[templatesToSpawn[0].tierUnitIndex];
		// Spawn limits are checked again because they can change during the build wait; if the
		// check fails or the template is missing, the entry is still removed below.
		if(tierUnitEntry.CanSpawn(subjectPlayer, tiers[templatesToSpawn[0].tierIndex].unitLimit, timeInTier))
		{
			UnitTemplate copyTemplate = LevelEngine.GetNwITemplate(tierUnitEntry.unitTemplate.name);

			if (copyTemplate != null)
			{
				spawenedUnit = copyTemplate.GetAssembledGlobalUnit(Shipyard.GetSpawnPointOf(0), subjectPlayer.ID).GetComponent<Unit>();

				tierUnitEntry.unitsSpawend++;
			}
		}
		#endregion

		// Process MovementTarget Setting
		if (spawenedUnit != null)
		{
			// A new marker is instantiated for each spawned unit and set to a single movement
			// target.
			GameObject g = Shipyard.GetClearPointOf(0);
			MovementTarget target = ((GameObject)Instantiate(g, g.transform.position, g.transform.rotation)).GetComponent<MovementTarget>();
			target.SetType(MovementTarget.MovementType.single);
			spawenedUnit.setMovementTarget(target.gameObject);
		}

		templatesToSpawn.RemoveAt(0);
		// Chains the next queued entry after its own build time.
		if (!IsInvoking("SpawnNext") && templatesToSpawn.Count > 0)
		{
			Invoke("SpawnNext", templatesToSpawn[0].constructTime);
		}
    }
}
