/*
 * Lets the player place a new station for the active unit. A press opens the placement mode only
 * if the unit can move and the root panel is not already waiting for a target. StartItf creates a
 * phantom at the camera centre plus an offset and, after 0.2 seconds, switches to asteroid-slot
 * ("mounted") or free placement according to the template's PositioningRule. Update drives the
 * chosen mode. When a placement is confirmed, it adds a buildStation route item, starts the route
 * and calls stopBuildSItf, which restarts placement if AppendOrderMod is held.
 */
using UnityEngine;

public class Btn_BuildSHandler : MonoBehaviour
{
    /// <summary>
    /// Extra clearance added to the phantom's radius in the free-placement overlap test. For
    /// example, a radius of 15 gives a test sphere of 25.
    /// </summary>
    private const float stationMargin = 10f;
    public GameObject rootUIPanel;
    public GameObject cammera;
    public GameObject phantomPrefab;
    public GameObject templateToBuildGO;
    private UnitTemplate templateToBuild;
    /// <summary>
    /// Static, so a single phantom is shared across all instances. StartItf destroys any existing
    /// phantom before making a new one, and handing the phantom to a route sets this to null so
    /// stopBuildSItf will not destroy it.
    /// </summary>
    private static Phantom actualPhantom;
    private GameObject activeUnit;
    private Unit activeUnitUnit;
    private enum BuildItfStatus {idle, free, mounted};
    /// <summary>
    /// Stays idle until the delayed Invoke in StartItf sets mounted or free, and stopBuildSItf
    /// returns it to idle.
    /// </summary>
    private BuildItfStatus buildtItfStatus;
    private bool trackY;
    private int localEscLevel;
    /// <summary>
    /// Accumulates cursor movement in free mode and is not reset here. A later placement therefore
    /// starts at the same offset from the camera centre.
    /// </summary>
    private Vector3 newStationOffsetVector = Vector3.zero;

    // Use this for initialization
    void Start()
    {
        templateToBuild = templateToBuildGO.GetComponent<UnitTemplate>();
        activeUnit = rootUIPanel.GetComponent<UnitGUI>().getActiveUnit();
        if (activeUnit)
        {
            activeUnitUnit = activeUnit.GetComponent<Unit>();
        }

        GameSettings.Init();
    }

    // Update is called once per frame
    void Update()
    {
        // Escape or a lost unit cancels with mayRepeat false, so the append modifier cannot
        // restart placement.
        if (LevelEngine.EscLevelReached(localEscLevel) || activeUnit == null)
        {
            this.stopBuildSItf(false); // also done in base
        }
        if (buildtItfStatus != BuildItfStatus.idle)
        {
            if (buildtItfStatus == BuildItfStatus.mounted)
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit rayhit;
                if (Physics.Raycast(ray, out rayhit, 1000, -1025))
                {
                    GameObject target = rayhit.collider.gameObject;
                    if (target.tag == "Asteroid")
                    {
                        Asteroid targetAsteroid = target.GetComponent<Asteroid>();
                        int slotIndex = targetAsteroid.GetSlotIndexNear(rayhit.point);
                        // A negative index means there is no usable slot near the hit point, and
                        // the phantom is hidden.
                        if (slotIndex >= 0)
                        {
                            if (!actualPhantom.gameObject.activeSelf){ actualPhantom.gameObject.SetActive(true); }
                            // Re-parented every frame so the phantom follows the slot under the
                            // cursor.
                            targetAsteroid.ParentToSlotIndex(actualPhantom.transform, slotIndex);
                            if (KeyCombinationsHandler.Check("SelectTarget", KeyCombination.WhenEvent.OnPress) || KeyCombinationsHandler.Check("SelectTargetQueue", KeyCombination.WhenEvent.OnPress))
                            {
                                LevelEngine.IgnoreInputs();// also done in base

                                if (!KeyCombinationsHandler.Check("AppendOrderMod"))
                                {
                                    activeUnitUnit.clearRoute();
                                }

                                actualPhantom.gameObject.SetActive(true);

                                // If no movement target comes back, nothing is queued. The phantom
                                // is then still referenced and is destroyed by stopBuildSItf.
                                GameObject newMovementTarget = targetAsteroid.addPhantom(actualPhantom.gameObject, slotIndex);

                                if (newMovementTarget)
                                {
                                    activeUnitUnit.addRoutetarget(new RouteItem(RouteItem.RouteItemType.buildStation, newMovementTarget, templateToBuild.GetCombinedBuildTime()));
                                    activeUnitUnit.startRoute();
                                    // The route now owns the phantom, so the static reference is
                                    // dropped before stopBuildSItf runs.
                                    actualPhantom = null;
                                }
                                stopBuildSItf(true);
                            }
                        } else
                        {
                            if (actualPhantom.gameObject.activeSelf) { actualPhantom.gameObject.SetActive(false); }
                        }
                    } else
                    {
                        if (actualPhantom.gameObject.activeSelf) { actualPhantom.gameObject.SetActive(false); }
                    }
                } else
                {
                    if (actualPhantom.gameObject.activeSelf) { actualPhantom.gameObject.SetActive(false); }
                }
            }
            if (buildtItfStatus == BuildItfStatus.free)
            {
                // The phantom's position is the camera centre plus the summed deltas, so it tracks
                // both camera and cursor movement.
                newStationOffsetVector += LevelEngine.GetPositionDelta();
                actualPhantom.transform.position = CamMovement.Instance.getCenter() + newStationOffsetVector;
                
                // Blocked when any collider on the mask lies within radius plus margin. Under the
                // nebula rule, it is also blocked when no nebula is found in range.
                bool isBlocked = Physics.CheckSphere(actualPhantom.transform.position, actualPhantom.Radius + Btn_BuildSHandler.stationMargin, -1025);
                if (!isBlocked && templateToBuild.PositioningRule == UnitTemplate.PositioningRules.nebula)
                {
                    isBlocked = Nebula.FindOneInRange(actualPhantom.transform.position, true) == null;
                }

                if (isBlocked)
                {
                    actualPhantom.IsBlocked(true);
                     
                } else
                {
                    actualPhantom.IsBlocked(false);

                    // The press is only consumed here. Placement happens on the release below,
                    // which is checked independently.
                    if (KeyCombinationsHandler.Check("SelectTarget", KeyCombination.WhenEvent.OnPress) || KeyCombinationsHandler.Check("SelectTargetQueue", KeyCombination.WhenEvent.OnPress))
                    {
                        LevelEngine.IgnoreInputs();
                    }
                    if (KeyCombinationsHandler.Check("SelectTarget", KeyCombination.WhenEvent.OnRelease) || KeyCombinationsHandler.Check("SelectTargetQueue", KeyCombination.WhenEvent.OnRelease))
                    {
                        if (!KeyCombinationsHandler.Check("AppendOrderMod"))
                        {
                            activeUnitUnit.clearRoute();
                        }
                        // The phantom's collider is switched on only once it is committed as a
                        // build target.
                        actualPhantom.UnitPhantom.collider.enabled = true;

                        activeUnitUnit.addRoutetarget(new RouteItem(RouteItem.RouteItemType.buildStation, actualPhantom.gameObject, templateToBuild.GetCombinedBuildTime()));
                        activeUnitUnit.startRoute();
                        actualPhantom = null;

                        stopBuildSItf(true); // also done in base
                    }
                }
            }
        }
    }

    void OnPress(bool isPressed)
    {
        if (!isPressed)
            return;

        LevelEngine.IgnoreInputs();

        // A unit that cannot move gets a message, and no placement starts.
        if (!activeUnitUnit.CanMove())
        {
            activeUnitUnit.Owner.MessageHandler("IGSM-NMove", activeUnitUnit);
            return;
        }

        // Only one action-target interface may be open at a time, as tracked by the root panel.
        if (rootUIPanel.GetComponent<UnitGUI>().isWaitingForActionTarget())
        {
            return;
        }

        StartItf();

    }

    private void StartItf()
    {
        rootUIPanel.GetComponent<UnitGUI>().waitForActionTarget(true);
        if (localEscLevel==0)
            localEscLevel = LevelEngine.EscLevelUp();
        if (actualPhantom)
        {
            Destroy(actualPhantom.gameObject);
        }
        actualPhantom = ((GameObject)Instantiate(phantomPrefab, CamMovement.Instance.getCenter() + newStationOffsetVector, Quaternion.identity)).GetComponent<Phantom>();
        actualPhantom.setUnitToBuild(templateToBuild, activeUnitUnit.Owner.ID);
        switch (templateToBuild.GetComponent<UnitTemplate>().PositioningRule)
        {
            case UnitTemplate.PositioningRules.asteroid:
                {
                    // The phantom stays hidden until Update finds an asteroid slot under the
                    // cursor.
                    Invoke("BuildItfStatusM", 0.2f);
                    actualPhantom.gameObject.SetActive(false);
                }
                break;
            case UnitTemplate.PositioningRules.nebula:
            case UnitTemplate.PositioningRules.free:
                {
                    trackY = false;
                    Invoke("BuildItfStatusF", 0.2f);

                    break;
                }
            // An unknown rule destroys the phantom and, after the delay, goes back to idle.
            default:
                {
                    Debug.Log("Btn_BuildSHandler.cs:OnClick() unkown unitCategory");
                    Invoke("BuildItfStatusI", 0.2f);
                    Destroy(actualPhantom.gameObject);
                }
                break;
        }
    }
    private void BuildItfStatusM()
    {
        UIMouseCursor.Set(UIMouseCursor.Mode.selectAsteroid);
        this.buildtItfStatus = BuildItfStatus.mounted;
    }
    private void BuildItfStatusF()
    {
        UIMouseCursor.Set(UIMouseCursor.Mode.hide);
        this.buildtItfStatus = BuildItfStatus.free;
    }
    private void BuildItfStatusI()
    {
        UIMouseCursor.Set(UIMouseCursor.Mode.standart);
        this.buildtItfStatus = BuildItfStatus.idle;
    }

    /// <summary>
    /// Destroying the button cancels any placement in progress without repeating it.
    /// </summary>
    void OnDestroy()
    {
        this.stopBuildSItf(false);
    }

    private void stopBuildSItf(bool mayRepeat)
    {
        if (actualPhantom)
        {
            Destroy(actualPhantom.gameObject);
        }
        UIMouseCursor.Set(UIMouseCursor.Mode.standart);
        this.buildtItfStatus = BuildItfStatus.idle;
        rootUIPanel.GetComponent<UnitGUI>().waitForActionTarget(false);
        this.localEscLevel = 0;

        // Placement restarts only after a confirmed placement (mayRepeat) while AppendOrderMod is
        // held.
        if (KeyCombinationsHandler.Check("AppendOrderMod") && mayRepeat)
        {
            StartItf();
        }
    }
}
