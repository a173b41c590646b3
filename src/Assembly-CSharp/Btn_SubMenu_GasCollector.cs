/*
 * Opens the sub-menu for a gas collector module, showing speed info and a gas-left label that
 * Update refreshes every frame. If the module can upgrade itself, an upgrade button is added that
 * messages OnSelfUpgrade on this object. That button is enabled only when the upgrade prefab's
 * size fits the slot the module occupies.
 */
using UnityEngine;

public class Btn_SubMenu_GasCollector : MonoBehaviour {

    public GameObject rootUIPanel;
    public GameObject subMenuUIPanel;
    public MGasCollector activeModule;

    private GUI_SubMenu subMenuGUI;
    private UILabel labGasLeftC;

    void Start()
    {
        subMenuGUI = subMenuUIPanel.GetComponent<GUI_SubMenu>();
    }

    void Update()
    {
        // Null until the first press creates the label.
        if(labGasLeftC)
            labGasLeftC.text = activeModule.GasLeft.ToString();
    }

    void OnPress(bool isPressed)
    {
        if (!isPressed)
            return;

        LevelEngine.IgnoreInputs();

        if (activeModule)
        { 
            subMenuGUI.Wipe();
            subMenuGUI.Open();

            //Gas Label
            subMenuGUI.AddLable("lab_GasInfo", new Vector2(-15, 20), "UUI-SM-GInfo|" + activeModule.Speed.ToString()).GetComponent<UILabel>().width = 200;
            labGasLeftC = subMenuGUI.AddLable("lab_GasLeft", new Vector2(90, 4), activeModule.GasLeft.ToString());

            if (activeModule.SelfUpgradeable)
            {
                Unit unit = activeModule.transform.parent.GetComponent<Unit>();
                
                Module newModuleScript = activeModule.UpgradeToPrefab().GetComponent<Module>();
                // Sizes are compared as ints: the upgrade is allowed when the new module's size is
                // at most the size derived from the tag of the slot holding this module.
                subMenuGUI.AddButtonModuleUpgrade(
                    this.gameObject,
                    "OnSelfUpgrade",
                    newModuleScript,
                    unit,
                    (int)newModuleScript.GetSize() <= (int)(Module.getSizeFromTag(unit.GetModuleSlots()[unit.GetModulSlotIndex(activeModule)].tag)),
                    Vector2.zero);
            }
        }
    }

    void OnDestroy()
    {

    }

    void OnSelfUpgrade() {
        // The module may be destroyed while the menu is still open.
        if (this.activeModule == null) { return; }
        this.activeModule.Upgrade();
    }
}
