/*
 * Queues a module build into the slot chosen in the Btn_SubMenu_BuildM sub-menu. On a press with a
 * valid target and slot, it creates an inactive copy of the module prefab at that slot. It then
 * adds two route items to the active unit, a wait of the module's BuildTime followed by a
 * buildModule item carrying the copy, the build module and the slot index as a string, and starts
 * the route.
 */
using UnityEngine;

public class Btn_BuildMHandler : MonoBehaviour
{
    public MBuildModules activeModule;
    public GameObject moduleToBuild;
    private GameObject activeUnit;
    public GameObject phantomPrefab;
    public Btn_SubMenu_BuildM submenu;
    private Unit activeUnitUnit;
    private GameObject MovementTargetPrefab;
    /// <summary>
    /// Static, so the cooldown is shared by every instance. After an accepted press without the
    /// append modifier, another such press is ignored until BuildTime has passed. For example,
    /// BuildTime 5 at t=10 next allows a press at t=15.
    /// </summary>
    private static float nextBuildTime = 0;

    // Use this for initialization
    void Start()
    {
        activeUnit = activeModule.transform.parent.gameObject;
        if (activeUnit)
            activeUnitUnit = activeUnit.GetComponent<Unit>();
    }

    void OnPress(bool isPressed)
    {
        if (!isPressed)
            return;

        LevelEngine.IgnoreInputs();

        Unit target = submenu.GetTargetUnit();
        int slotIndex = submenu.GetTargetModuleSlotIndex();

        // The sub-menu reports -1 when no slot is chosen.
        if (target != null && slotIndex !=-1)
        {
            // Holding AppendOrderMod skips both the cooldown and the route clearing, so the build
            // is appended to the existing route.
            if (!KeyCombinationsHandler.Check("AppendOrderMod"))
            {
                if (nextBuildTime > Time.time)
                    return;
                nextBuildTime = Time.time + this.moduleToBuild.GetComponent<Module>().BuildTime;
                activeUnitUnit.clearRoute();
            }

            Transform slot = target.GetComponent<Unit>().GetModuleSlots()[slotIndex];
            GameObject phantom = (GameObject)Instantiate(moduleToBuild, slot.position, slot.rotation);
            // Parenting to the slot's parent keeps the inactive copy at the slot's pose as the
            // target unit moves.
            phantom.transform.parent = slot.parent;
            phantom.SetActive(false);
            activeUnitUnit.AddRouteBlock(
                new RouteItem(moduleToBuild.GetComponent<Module>().BuildTime),
                new RouteItem(RouteItem.RouteItemType.buildModule, phantom, 0, this.activeModule, slotIndex.ToString())
            );
            activeUnitUnit.startRoute();
        }
    }
}
