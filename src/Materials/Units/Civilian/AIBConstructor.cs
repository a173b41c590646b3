/*
 * Gives a constructor unit an AI that, one second after starting, checks the unit has a
 * station-building module and can move, and removes itself if either check fails. For basic units
 * whose owner is not a computer pirate, it then schedules two one-off orders: mining units mounted
 * on the asteroid nearest the unit, then one free-standing unit that can build units, placed by a
 * spiral search for clear space. Both orders take the first buildable template with the wanted
 * ability, spawn a phantom in front of the unit, queue a buildMount route item for it and start
 * the route. OnTick does no per-tick work.
 */
using UnityEngine;

/// <summary>
/// Civilian Construction Ship AI.
/// Basic AI for assigning construction commands to players constructor ships.
/// </summary>
public class AIBConstructor : AIBehaviour
{
    /// <summary>
    /// Set by Init from the first module with the buildStations ability; the build helpers read it,
    /// so they must not run before Init.
    /// </summary>
    private MBuildStations subjectModule;       //the ability to build stations

    void Start()
    {
        base.Start();

        Invoke("Init", 1f);
    }

    void Init()
    {
        Module[] mod = SubjectUnit.getModulesWithAbility(Module.Abilitys.buildStations);
        // Each failed check destroys only this behaviour component, not the unit.
        if (mod.Length < 1)
        {
            Destroy(this);
            return;
        }
        subjectModule = (MBuildStations)mod[0];
        if (subjectModule == null)
        {
            Destroy(this);
            return;
        }

        if (!SubjectUnit.CanMove())
        {
            Destroy(this);
            return;
        }

        // Both orders run once each, at 3 and 4 seconds after Init.
        if (SubjectUnit.Owner.playerType != AFPlayer.Type.CompPirate && SubjectUnit.GetUnitType() == UnitTemplate.UnitType.basic)     //the pirates handle their own building
        {
            Invoke("OnMinerNeeded", 3f);
            Invoke("OnShipyardNeeded", 4f);
        }
    }

    protected override bool OnTick()
    {
        return true;
    }

    /// <summary>
    /// Returns the first template in the module's buildable list whose WillHaveAbility is true, or
    /// null if none has it; the loop stops at the first match, so the list order decides which one
    /// is used.
    /// </summary>
    private UnitTemplate GetBuildableTemplateWithAbility(Module.Abilitys ability)
    {
        UnitTemplate buildTemplate = null;
        GameObject[] buildable = subjectModule.GetBuildableTemplates(); //get player specific templates
        for (int i = 0; i < buildable.Length && buildTemplate == null; i++)
        {
            UnitTemplate template = buildable[i].transform.GetComponent<UnitTemplate>();
            if (template != null)
            {
                if(template.WillHaveAbility(ability) == true)
                {                    
                    buildTemplate = template;
                }
            }
        }
        return buildTemplate;
    }

    /// <summary>
    /// Returns how many phantoms were queued, which may be fewer than count.
    /// </summary>
    private int BuildMountedWithAbility(Vector3 destination, Module.Abilitys ability, int count)
    {
        int count_done = 0;

        // Only asteroids within a squared distance of 1000000 (1000 units) that have at least two
        // free slots are candidates, and the nearest one is chosen.
        float sqrDist = 1000000f;
        Asteroid target = null;
        foreach (Asteroid a in Asteroid.Asteroids)
        {
            if ((a.transform.position - destination).sqrMagnitude < sqrDist && a.GetFreeSlots() >= 2)
            {
                sqrDist = (a.transform.position - destination).sqrMagnitude;
                target = a;
            }
        }
        if (target != null)
        {
            UnitTemplate buildTemplate = GetBuildableTemplateWithAbility(ability);

            if (buildTemplate != null)
            {
                // Stops when the asteroid has no free slots or count is reached; with count 20 and
                // 3 free slots, at most 3 phantoms are queued.
                while (target.GetFreeSlots() > 0 && count_done < count)
                {
                    GameObject phantom = (GameObject)Instantiate(UnitGUI.Instance.phantom, SubjectUnit.transform.position + SubjectUnit.transform.forward * (SubjectUnit.Radius + buildTemplate.getUnitRadius()), Quaternion.identity);
                    phantom.GetComponent<Phantom>().setUnitToBuild(buildTemplate.gameObject, SubjectUnit.Owner.ID);
                    GameObject mine_phantom = target.addPhantom(phantom, target.GetSlotIndexNear(destination));    //create associated phantoms
                    if(mine_phantom)
                    {
                        SubjectUnit.addRoutetarget(new RouteItem(RouteItem.RouteItemType.buildMount, mine_phantom, buildTemplate.GetCombinedBuildTime()));      //build new units
                        count_done++;
                    }
                }
                // Starts the route once, after every mount has been queued.
                SubjectUnit.startRoute();
            }
        }

        return count_done;
    }

    /// <summary>
    /// Returns 1 when a phantom is placed and queued, or 0 when there is no matching template or no
    /// clear spot is found within 49 tries.
    /// </summary>
    private int BuildFreeWithAbility(Vector3 destination, Module.Abilitys ability)
    {
        int tries = 1;

        UnitTemplate buildTemplate = GetBuildableTemplateWithAbility(ability);

        if (buildTemplate != null)
        {
            GameObject phantom = (GameObject)Instantiate(UnitGUI.Instance.phantom, SubjectUnit.transform.position + SubjectUnit.transform.forward * (SubjectUnit.Radius + buildTemplate.getUnitRadius()), Quaternion.identity);
            phantom.GetComponent<Phantom>().setUnitToBuild(buildTemplate.gameObject, SubjectUnit.Owner.ID);

            Vector3 ofs = Vector3.zero;
            Vector3 dir = Vector3.forward;
            Vector3 target = Vector3.zero;
            // target stays Vector3.zero until a clear spot is found, and both this loop and the
            // check after it treat zero as not found.
            while (target == Vector3.zero && tries < 50)                        //try to find new places in a spiral
            {
                // The mask -1 - (1 << 10) hits every layer except layer 10; the sphere uses the
                // radius of the unit the phantom shows.
                if (!Physics.CheckSphere(destination + ofs, phantom.GetComponent<Phantom>().UnitPhantom.GetComponent<Unit>().Radius, -1 - (1 << 10)))
                {
                    target = destination + ofs;
                }
                else
                {
                    ofs += dir;
                    // Trace from forward (0,0,1): a failed try 1 steps ofs to (0,0,1) and reverses
                    // dir; try 2 steps back to (0,0,0) and rotates dir to (0,1,0); try 3 reaches
                    // (0,1,0).
                    if (tries % 2 == 0)     //switch direction every second run
                    {
                        dir = new Vector3(-dir.y, -dir.z, -dir.x);
                    }
                    else
                    {
                        dir = -dir;
                    }
                    if (tries % 6 == 0)     //create circle arcs
                    {
                        // Every sixth failed try resets dir to forward, scaled by 1 + tries*0.833,
                        // so at try 6 it is about 5.998 and later probes reach farther out.
                        dir = Vector3.forward * (1f + tries * 0.833f);
                    }
                }
                tries++;
            }
            if (target != Vector3.zero)         //success
            {
                phantom.transform.position = target;
                SubjectUnit.addRoutetarget(new RouteItem(RouteItem.RouteItemType.buildMount, phantom, buildTemplate.GetCombinedBuildTime()));      //build new units
                SubjectUnit.startRoute();
                return 1;
            }
            else                            //place is not clear, give up
            {
                // The phantom was created before the search, so it is destroyed here instead of
                // being left in the scene.
                Destroy(phantom);
                return 0;
            }
        }

        return 0;
    }

    public void OnMinerNeeded()
    {        
        // Uses the unit's own position as the destination and asks for up to 20 miners.
        BuildMountedWithAbility(SubjectUnit.transform.position, Module.Abilitys.mine, 20);
    }

    public void OnShipyardNeeded()
    {
        BuildFreeWithAbility(SubjectUnit.transform.position, Module.Abilitys.buildUnits);
    }

    /// <summary>
    /// Hides the inherited static and forwards to the generic search, typed for this behaviour.
    /// </summary>
    public static new AIBConstructor FindOneNear(AFPlayer player, Vector3 position, float sqrDistMin = float.MaxValue)
    {
        return AIBehaviour.FindOneNear<AIBConstructor>(player, position, sqrDistMin);
    }

    public static new AIBConstructor[] FindAllFor(AFPlayer player)
    {
        return AIBehaviour.FindAllFor<AIBConstructor>(player);
    }
}
