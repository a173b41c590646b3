/*
 * Orders unit builds from a build module. Without AppendOrderMod, a press clears the unit's route
 * and is subject to a static cooldown of the template's combined build time, so presses within
 * that time are dropped. With the modifier, the order is added without waiting.
 */
using UnityEngine;

public class Btn_BuildUHandler : MonoBehaviour
{
    public MBuildUnits activeModule;
    public GameObject templateToBuild;
    private GameObject activeUnit;
    private Unit activeUnitUnit;
    private static float nextBuildTime;
    /// <summary>
    /// Static, but reset to true in every Start. After that, only the first button destroyed hides
    /// the module's clear point, and later destructions skip it.
    /// </summary>
    private static bool hideClearpoint = true;

    void Start()
    {
        activeUnit = activeModule.transform.parent.gameObject;
        if (activeUnit)
            activeUnitUnit = activeUnit.GetComponent<Unit>();
        hideClearpoint = true;
    }

    void OnPress(bool isPressed)
    {
        if (!isPressed)
            return;

        LevelEngine.IgnoreInputs();

        if (!KeyCombinationsHandler.Check("AppendOrderMod"))
        {
            if (nextBuildTime > Time.time) return;
            nextBuildTime = Time.time + this.templateToBuild.GetComponent<UnitTemplate>().GetCombinedBuildTime();
                    
            activeUnitUnit.clearRoute();
        }

        activeModule.OrderTemplate(templateToBuild.GetComponent<UnitTemplate>());
    }

	void OnDestroy(){
        if (this.activeModule && hideClearpoint)
        {
            hideClearpoint = false;
            activeModule.GetClearPoint().GetComponent<MovementTarget>().hide();
        }
	}
}
