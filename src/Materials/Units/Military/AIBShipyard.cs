/*
 * Gives a unit an AI that, one second after starting, collects every module with the buildUnits
 * ability, or removes itself if there are none. Other code can then ask for a module's spawn point
 * or clear point by index. Before Init has run, both queries return null.
 */
using UnityEngine;

/// <summary>
/// Military Shipyard AI.
/// Holding the unit building role of player station.
/// </summary>
public class AIBShipyard : AIBehaviour
{
    MBuildUnits[] subjectModules;

    void Start()
    {
        base.Start();

        Invoke("Init", 1f);
    }

    void Init()
    {
        Module[] mods = SubjectUnit.getModulesWithAbility(Module.Abilitys.buildUnits);
        if (mods.Length < 1)
        {
            Destroy(this);
            return;
        }
        subjectModules = new MBuildUnits[mods.Length];

        for (int i = 0; i < mods.Length; i++)
        {
            subjectModules[i] = (MBuildUnits)mods[i];
        }
    }

    protected override bool OnTick()
    {
        return true;
    }

    public Transform GetSpawnPointOf(int moduleIndex)
    {
        if (subjectModules == null)
        {
            return null;
        }
        // The index is clamped, so with 2 modules index 5 gives module 1 and -1 gives module 0.
        return subjectModules[Mathf.Clamp(moduleIndex, 0, subjectModules.Length - 1)].GetSpawnPoint();
    }

    public GameObject GetClearPointOf(int moduleIndex)
    {
        if(subjectModules == null)
        {
            return null;
        }
        return subjectModules[Mathf.Clamp(moduleIndex, 0, subjectModules.Length - 1)].GetClearPoint();
    }

    public static new AIBShipyard FindOneNear(AFPlayer player, Vector3 position, float sqrDistMin = float.MaxValue)
    {
        return AIBehaviour.FindOneNear<AIBShipyard>(player, position, sqrDistMin);
    }

    /// <summary>
    /// Hides the inherited static and returns every shipyard behaviour for the player.
    /// </summary>
    public static new AIBShipyard[] FindAllFor(AFPlayer player)
    {
        return AIBehaviour.FindAllFor<AIBShipyard>(player);
    }
}
