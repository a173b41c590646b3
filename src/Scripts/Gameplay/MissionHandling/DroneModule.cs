/*
 * Keeps a fixed set of drone slots stocked and hands queued target units to idle drones. Start
 * runs the setup on every client, but the module removes itself unless its owner is handled by the
 * local client. It schedules CheckForMissingDrone, which takes the drone build cost from the
 * parent unit's cargo and network-spawns a drone into the first empty slot. It also schedules
 * ProcessWaitingUnits, which gives the head of the waiting queue to each idle drone. QueueRequest
 * fills that queue, and QueueRequestToResponsibleModule calls it on the in-range module with the
 * shortest queue. Drones report back through OnDroneAtTarget, OnDroneReturned and
 * OnDroneDestroyed; units left over go to the virtual Request hook.
 */
using UnityEngine;

/// <summary>
/// A module that controlls Drones
/// </summary>
public class DroneModule : Module
{
    [SerializeField]
    private GameObject dronePrefab;
    [SerializeField]
    private Transform[] droneSlots;
    [SerializeField]
    private Transform droneArrivePoint;
    /// <summary>
    /// The point drones of this module arrive at.
    /// </summary>
    public Transform DroneArrivePoint
    {
        get
        {
            return droneArrivePoint;
        }
    }
    [SerializeField]
    private float range;
    /// <summary>
    /// Range within this module should be able to start the process.
    /// </summary>
    public float Range
    {
        get
        {
            return range;
        }
    }
    /// <summary>
    /// Square of range, computed once in Start and compared against squared distances in
    /// QueueRequestToResponsibleModule; changing range afterwards does not update it.
    /// </summary>
    protected float rangeSqr;
    [SerializeField]
    protected float processingTime = 2.0f; //one cycle
    [SerializeField]
    protected MCargo.CargoType processMaterial = MCargo.CargoType.Mass;
    /// <summary>
    /// The material type this module process and the parentUnit or its host will run out of.
    /// </summary>
    public MCargo.CargoType ProcessMaterial
    {
        get
        {
            return processMaterial;
        }
    }
    /// <summary>
    /// Should we fix allies?
    /// </summary>
    [SerializeField]
    private bool supplyAllies;
    /// <summary>
    /// Queue of units waiting for a drone; index 0 is served first.
    /// </summary>
    protected BetterList<Unit> waitingUnits;
    /// <summary>
    /// One entry per droneSlots index; a null entry is a free slot that CheckForMissingDrone can
    /// fill.
    /// </summary>
    private Drone[] drones;
    /// <summary>
    /// Number of spawned drones, raised on spawn and lowered in OnDroneDestroyed; spawning is only
    /// attempted while it is below the slot count.
    /// </summary>
    private int droneCount;

    protected void Start()
    {
        base.Start();
        // Destroy on a component is deferred to the end of the frame, so the rest of Start still
        // runs for a module that removes itself here.
        if (!ParentUnit.Owner.IsHandledByLocalClient())
        {
            Destroy(this);
        }
        drones = new Drone[droneSlots.Length];
        waitingUnits = new BetterList<Unit>();
        rangeSqr = range * range;

        // Looks for an empty slot after 1 second and then every 20 seconds, and serves the queue
        // every 30 seconds, in addition to the direct calls made on spawn, return and new
        // requests.
        InvokeRepeating("CheckForMissingDrone", 1, 20);
        InvokeRepeating("ProcessWaitingUnits", 30, 30);
    }

    void Update()
    {
    }
    protected void OnDestroy()
    {
        // When the parent unit still exists and is not handled by this client, nothing is handed
        // back or destroyed; if the parent is already gone the cleanup runs anyway.
        if (ParentUnit)
        {
            if (!ParentUnit.Owner.IsHandledByLocalClient())
            {
                return;
            }
        }
        CancelInvoke();
        if (waitingUnits != null)
        {
            // Each still-waiting unit is offered to the virtual Request; the base version returns
            // false and does nothing with it.
            foreach (Unit u in waitingUnits)
            {
                Request(u);
            }
        }
        if (drones != null)
        {
            foreach (Drone d in drones)
            {
                if (d != null)
                {
                    // Drones parented to this module are destroyed with it as children; only
                    // drones parented elsewhere are removed over the network.
                    if (d.transform.parent != transform)
                    {
                        Network.Destroy(d.networkView.viewID);
                    }
                }
            }
        }
    }

    private void CheckForMissingDrone()
    {
        // A phantom parent cancels every repeating invoke of this module, which ends both drone
        // spawning and queue processing.
        if (ParentUnit.IsPhantom())
        {
            CancelInvoke();
            return;
        }
        if (droneCount < droneSlots.Length)
        {
            if (Network.peerType == NetworkPeerType.Disconnected)
            {
                return;
            }
            int freeSlot = -1;
            // Picks the lowest-indexed null entry; the loop stops once freeSlot is set. Example:
            // drones {A, null, null} gives freeSlot 1.
            for (int i = 0; i < drones.Length && freeSlot == -1; i++)
            {
                if (drones[i] == null)
                {
                    freeSlot = i;
                }
            }
            if (freeSlot != -1)
            {
                // The build cost is negated before it is checked and transferred against the
                // parent's cargo; negating it again in the else branch gives back the positive
                // amounts for the message.
                MCargo.CargoBox[] neg = MCargo.Negate(dronePrefab.GetComponent<Drone>().BuildCost);
                if (ParentUnit.CargoCheck(neg))
                {
                    ParentUnit.CargoTransfer(neg);
                    droneCount++;
                    GameObject myDrone = (GameObject)Network.Instantiate(dronePrefab, droneSlots[freeSlot].position, droneSlots[freeSlot].rotation, (int)GameSettings.NetGroup.InGame);
                    // Other peers are told to mount the drone onto the parent unit's network view,
                    // while locally it is parented directly to this module's transform.
                    myDrone.networkView.RPC("MountOnto", RPCMode.Others, ParentUnit.networkView.viewID);
                    myDrone.transform.parent = transform;
                    drones[freeSlot] = myDrone.GetComponent<Drone>();
                    drones[freeSlot].Host = this;
                    drones[freeSlot].DockPosition = droneSlots[freeSlot];
                    drones[freeSlot].Owner = ParentUnit.Owner;
                    // Serves the queue at once so the new drone can take a waiting unit before the
                    // next 30-second tick.
                    ProcessWaitingUnits();
                }
                else
                {
                    MCargo.CargoBox[] missingCargo = MCargo.Negate(neg);
                    // The missing goods are appended after the message key and unit name, one
                    // entry per line with a two-space indent.
                    ParentUnit.Owner.MessageHandler("IGSM-DroneNMass|" + ParentUnit.unitName + "|" +
                        MCargo.GoodsToString(missingCargo, "\n  "), ParentUnit, missingCargo);
                }
            }
        }
    }

    /// <summary>
    /// Called from OnDestroy for each waiting unit and from OnDroneDestroyed for the lost drone's
    /// target; the base version takes nothing and returns false.
    /// </summary>
    public virtual bool Request(Unit target)
    {
        return false;
    }

    private void ProcessWaitingUnits()
    {
        if (ParentUnit.IsPhantom())
        {
            CancelInvoke();
            return;
        }
        if (waitingUnits.size == 0)
        {
            return;
        }
        // While the parent is disabled the queue stays untouched until a later call.
        if (ParentUnit.IsDisabled)
        {
            return;
        }
        // Walks the slots in order and gives each idle drone the queue head, stopping early once
        // the queue is empty. Example: three idle drones and two waiting units leave the third
        // drone idle.
        for (int i = 0; i < drones.Length && waitingUnits.size > 0; i++)
        {
            if (drones[i] != null)
            {
                if (drones[i].GetStatus() == Drone.Status.idle)
                {
                    drones[i].Target = waitingUnits[0];
                    waitingUnits.RemoveAt(0);
                }
            }
        }
    }

    public int QueueSteps()
    {
        // Rounds needed to serve the queue at one unit per slot, rounded up; it counts slots, not
        // living drones. Example: 5 waiting units and 2 slots give ceil(2.5) = 3.
        return Mathf.CeilToInt((float)waitingUnits.size / (float)droneSlots.Length);
    }

    public void QueueRequest(Unit target)
    {
        // Units handled by another client, or tagged CaUnit, are ignored.
        if (!target.Owner.IsHandledByLocalClient())
        {
            return;
        }
        if (target.tag == "CaUnit")
        {
            return;
        }
        // A unit that is already queued, or is already the target of one of this module's drones,
        // is not added again.
        foreach (Unit u in waitingUnits)
        {
            if (u == target)
            {
                return;
            }
        }
        foreach (Drone d in drones)
        {
            if (d != null)
            {
                if (d.Target == target)
                {
                    return;
                }
            }
        }
        waitingUnits.Add(target);
        ProcessWaitingUnits();

    }

    /// <summary>
    /// Virtual; the base version sends the drone straight back to its host without acting on the
    /// target.
    /// </summary>
    public virtual void OnDroneAtTarget(Drone d)
    {
        d.ReturnToHost();
    }

    public void OnDroneReturned(Drone d)
    {
        // Only a drone that belongs to this module is re-docked at its slot pose and reparented;
        // the queue is served in either case.
        for (int i = 0; i < drones.Length; i++)
        {
            if (drones[i] == d)
            {
                d.transform.position = d.DockPosition.position;
                d.transform.rotation = d.DockPosition.rotation;
                d.transform.parent = transform;
            }
        }
        ProcessWaitingUnits();
    }

    public void OnDroneDestroyed(Drone d)
    {
        // The lost drone's unfinished target goes to Request, and the count drops so a later
        // CheckForMissingDrone can rebuild. The drones entry is not cleared here: a destroyed
        // Drone compares equal to null under Unity's equality, so the slot search sees it as free.
        if (d.Target != null)
        {
            Request(d.Target);
        }
        droneCount--;
    }

    /// <summary>
    /// Tries to find the botter module to add the repair request
    /// </summary>
    /// <returns><c>true</c>, if responsible module was found, <c>false</c> otherwise.</returns>
    /// <param name="moduleList">Module list.</param>
    /// <param name="target">Target.</param>
    protected static bool QueueRequestToResponsibleModule(DroneModule[] moduleList, Unit target)
    {
        // Returns false without queuing when the target is not handled by this client or the list
        // is null or empty.
        if (!target.Owner.IsHandledByLocalClient())
        {
            return false;
        }
        if (moduleList == null)
        {
            return false;
        }
        if (moduleList.Length == 0)
        {
            return false;
        }

        // picked and listCount hold the best candidate so far; starting listCount at int.MaxValue
        // lets the first eligible module win.
        int picked = -1;
        int listCount = int.MaxValue;
        for (int i=0; i< moduleList.Length; i++)
        {
            DroneModule tmpRemod = moduleList[i];
            // A candidate needs a non-phantom parent with the same owner as the target, the target
            // within its own squared range, and a strictly shorter queue than the best so far, so
            // ties keep the earlier module. Example: queue steps {2, 1, 1} pick index 1.
            if (!tmpRemod.ParentUnit.IsPhantom() && tmpRemod.ParentUnit.Owner.Equals(target.Owner))
            {
                if ((tmpRemod.transform.position - target.transform.position).sqrMagnitude <= tmpRemod.rangeSqr && tmpRemod.QueueSteps() < listCount)
                {
                    // A candidate whose parent has none of its process material is not picked and
                    // reports a shortage of 50 of that material through OnNoMassAtParentUnit.
                    if (tmpRemod.ParentUnit.GetAmmountOf(tmpRemod.processMaterial) > 0)
                    {
                        picked = i;
                        listCount = tmpRemod.QueueSteps();
                    }
                    else
                    {
                        tmpRemod.OnNoMassAtParentUnit(MCargo.GoodsOf(tmpRemod.processMaterial, 50));
                    }
                }
            }
        }
        // Returns true once the request is handed over, even if QueueRequest then drops it as a
        // duplicate.
        if (picked != -1)
        {
            moduleList[picked].QueueRequest(target);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Raised, if the material needed by this module to work is missing. Does not trigger on start
    /// </summary>
    protected virtual void OnNoMassAtParentUnit(MCargo.CargoBox[] goods)
    {
        ParentUnit.Owner.MessageHandler("IGSM-DMNMass|" + ParentUnit.unitName, ParentUnit, goods);
    }
}
