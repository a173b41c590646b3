/*
 * Opens the mining sub-menu for one mining module and keeps its unmined-mass figure current. A
 * press wipes and reopens the shared panel, then adds a label for the mining speed and a label for
 * the remaining mass, which Update rewrites every frame once it exists. For a self-upgradeable
 * module, it also adds an upgrade button that calls OnSelfUpgrade by name.
 */
using UnityEngine;

public class BtnSubMenu_Mine : MonoBehaviour
{
    public GameObject rootUIPanel, subMenuUIPanel;
    public MMining activeModule;
    private GUI_SubMenu subMenuGUI;
    private UILabel labMassLeftC;

    void Start()
    {
        subMenuGUI = subMenuUIPanel.GetComponent<GUI_SubMenu>();
    }

    void Update()
    {
        if (labMassLeftC)
        {
            labMassLeftC.text = activeModule.GetUnminedMass().ToString();
        }
    }

    void OnPress(bool isPressed)
    {
        if (!isPressed)
            return;

        LevelEngine.IgnoreInputs();

        if (this.activeModule)
        {
            this.subMenuGUI.Wipe();
            this.subMenuGUI.Open();
            // The label text is the localization key, then "|", then the current mining speed.
            this.subMenuGUI.AddLable("lab_MassInfo", new Vector2(-15, 20), "UUI-SM-MInfo|"+this.activeModule.GetMiningSpeed());
            this.labMassLeftC = this.subMenuGUI.AddLable("lab_MassLeft", new Vector2(60, 4), this.activeModule.GetUnminedMass().ToString());

            if (this.activeModule.SelfUpgradeable)
            {
                Unit unit = this.activeModule.transform.parent.GetComponent<Unit>();
                Module upgradedMinigModule = this.activeModule.UpgradeToPrefab().GetComponent<Module>();
                // The last flag before the offset is true when the upgraded prefab's size fits the
                // size read from the tag of the slot the current module occupies.
                this.subMenuGUI.AddButtonModuleUpgrade(this.gameObject, "OnSelfUpgrade", upgradedMinigModule, unit, upgradedMinigModule.GetSize() <= Module.getSizeFromTag(unit.GetModuleSlots()[unit.GetModulSlotIndex(this.activeModule)].tag), Vector2.zero);
            }
        }
    }

    void OnDestroy()
    {
    }

    void OnSelfUpgrade() {
        if (this.activeModule == null) { return; } //in case the hud doesnt update an the host changes the unit inbetween
        this.activeModule.Upgrade();
    }
}
