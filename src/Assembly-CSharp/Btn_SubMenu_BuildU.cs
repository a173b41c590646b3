/*
 * Fills the shared sub-menu panel with build buttons for the active build module's unit templates
 * when this button is pressed. Each template button gets a Btn_BuildUHandler bound to the module
 * and a '|'-separated tooltip string made of a localization key, build cost, build time, name and
 * stats. A template whose build conditions the selected unit does not meet is disabled and gets a
 * second tooltip listing the missed conditions. A reset button sends clicks back to
 * OnResetGatheringPoint. The module's clear point marker is shown while the menu is built and
 * hidden again when this component is destroyed.
 */
using UnityEngine;

public class Btn_SubMenu_BuildU : MonoBehaviour {

    public GameObject   rootUIPanel;
    public GameObject   subMenuUIPanel;

    /// <summary>
    /// Refreshed from the root panel's UnitGUI on every press, so it follows the currently selected
    /// unit rather than the one present at Start.
    /// </summary>
    private Unit     activeUnit;
    public MBuildUnits activeModule;

    public GameObject   phantomPrefab;

    private GUI_SubMenu subMenuGUI;

    /// <summary>
    /// Local z distance the clear point is moved back to by the reset button; with 30 it lands at
    /// (0, 0, 30) relative to its parent.
    /// </summary>
    public float defaultGPDist = 30f;

    public Btn_SubMenu_BuildU()
    {
    }

    private void Start()
    {
        // Cached once; OnPress uses it without a check, so subMenuUIPanel must carry a GUI_SubMenu
        // before the first press.
        subMenuGUI = subMenuUIPanel.GetComponent<GUI_SubMenu>();
    }



    private void Update()
    {

    }


    private void OnPress(bool isPressed)
    {
        // Only the press-down call builds the menu; the release call returns at once, so one click
        // builds the menu once.
        if (!isPressed)
            return;
        LevelEngine.IgnoreInputs();


        activeUnit   = rootUIPanel.GetComponent<UnitGUI>().getActiveUnit().GetComponent<Unit>();

        if (activeUnit)
        {
            // Wiping first keeps buttons from an earlier menu from piling up with the ones added
            // below.
            subMenuGUI.Wipe();

            subMenuGUI.Open();

            GameObject[] buildableTemplates = activeModule.GetBuildableTemplates();
            foreach (GameObject currT in buildableTemplates)
            {
                GameObject btn = subMenuGUI.AddButton("btn_buildU" + currT.name, currT.name, true);
                Btn_BuildUHandler buildUHandler = btn.AddComponent<Btn_BuildUHandler>();
                buildUHandler.activeModule      = activeModule;
                buildUHandler.templateToBuild   = subMenuGUI.GetTemplate(currT.name);
                UnitTemplate tempScript         = currT.GetComponent<UnitTemplate>();
                btn.GetComponent<ToolTip>().Text
                    = "UUI-SM-BUTT"
                    + "|" + MCargo.GoodsToString(tempScript.GetUnitBuildCost(), activeUnit, "\n  ")
                    + "|" + tempScript.GetCombinedBuildTime()
                    + "|" + currT.name
                    + "|" + ToolTip.Parse(Localization.instance.Get("UUI-StatsU"), tempScript.GetUnitStats(), Localization.instance);

                // The same met-conditions set drives both the enabled state here and the list of
                // missed conditions built below.
                bool buildable = tempScript.IsBuildable(activeUnit.getBuildConditionsMeet());
                UIButton uib = btn.GetComponent<UIButton>();
                uib.isEnabled = buildable;
                if(!buildable)
                {
                    //Add a extra Collider to the normal button, so the disabled button can produce tooltips.
                    GameObject disabledButton = btn.transform.FindChild("BG").gameObject;
                    BoxCollider newCol = disabledButton.AddComponent<BoxCollider>();
                    newCol.size = new Vector3(40, 40, 1);

                    //create tooltip, to explain why disabled.
                    string disableReasonText = string.Empty;
                    BuildCondition[] missedConditions = tempScript.GetUnmeetConditions(activeUnit.getBuildConditionsMeet());
                    for(int i=0; i<missedConditions.Length; i++)
                    {
                        // Each missed condition adds a line "- size ability", both parts localized
                        // from their enum names; two missed conditions give two lines, each
                        // starting with a newline.
                        disableReasonText += "\n- " + Localization.instance.Get(missedConditions[i].size.ToString()) + " " + Localization.instance.Get(missedConditions[i].ability.ToString());
                    }

                    ToolTip disabledToolTip = disabledButton.AddComponent<ToolTip>();
                    disabledToolTip.parseValues = true;
                    disabledToolTip.Text
                        = "UUI-SM-BUNTT"
                        + "|" + MCargo.GoodsToString(tempScript.GetUnitBuildCost(), "\n  ")
                        + "|" + tempScript.GetCombinedBuildTime()
                        + "|" + currT.name
                        + "|" + disableReasonText
                        + "|" + ToolTip.Parse(Localization.instance.Get("UUI-StatsU"), tempScript.GetUnitStats(), Localization.instance);
                }
            }


            // UIButtonMessage calls back by method name, so OnResetGatheringPoint must keep that
            // exact name.
            GameObject btnCollectGasUp = subMenuGUI.AddButton("btn_ResetGP", "btn_ResetGP", false);
            btnCollectGasUp.GetComponent<ToolTip>().Text = "UUI-SM-BURGPTT";
            UIButtonMessage cgidUBM = btnCollectGasUp.AddComponent<UIButtonMessage>();
            cgidUBM.trigger = UIButtonMessage.Trigger.OnClick;
            cgidUBM.target = this.gameObject;
            cgidUBM.functionName = "OnResetGatheringPoint";
            subMenuGUI.PositionElement(btnCollectGasUp, new Vector2(353, -82));

            // Show clearPoint
            activeModule.GetClearPoint().GetComponent<MovementTarget>().show();
        }
    }

    private void OnDestroy()
    {
        // activeModule is a public field that may be unset, hence the check before hiding the
        // marker shown in OnPress.
        if (activeModule) activeModule.GetClearPoint().GetComponent<MovementTarget>().hide();
    }


    private void StopSubMenuBuildSItf()
    {
        // Undoes what OnPress set up: closes the panel and hides the clear point marker.
        subMenuGUI.Close();
        if (activeModule) activeModule.GetClearPoint().GetComponent<MovementTarget>().hide();
    }


    private void OnResetGatheringPoint()
    {
        LevelEngine.IgnoreInputs();
        // The position is local to the clear point's parent, so the reset places it defaultGPDist
        // along that parent's z axis.
        activeModule.GetClearPoint().transform.localPosition = new Vector3(0, 0, defaultGPDist);
    }
}
