/*
 * Runs the hangar sub-menu. On press it lists a slot button for every carried-unit slot (filled,
 * or an empty marker), a build button per buildable template, and buttons to deploy all, recall
 * all and set the defenders' target. UpdateSlots replaces only the slot buttons whose content
 * changed, by adding a new button and swapping it into that slot's index. The defend-target button
 * either starts a target-picking mode, which Update serves by raycasting clicks until a valid
 * target is picked or Esc or loss of the module ends it, or cycles the defender formation. The
 * current formation is shown by a sprite cloned onto that button.
 */
using UnityEngine;

public class Btn_SubMenu_Hangar : MonoBehaviour {
    public UnitGUI unitGUI;
    public GameObject subMenuUIPanel;

    private Unit activeUnitUnit;
    public MHangar activeModule;

    private GameObject btnDefTarget;
    /// <summary>
    /// Picking-mode state; localEscLevel 0 means no escape level is held by this menu.
    /// </summary>
    private bool waitForNewDefTarget = false;
    private int localEscLevel = 0;
    public GUI_SubMenu subMenuGUI;

    void Start()
    {
        subMenuGUI = subMenuUIPanel.GetComponent<GUI_SubMenu>();

        // Captured once at Start and used for the friend-or-enemy check when picking a target.
        activeUnitUnit = unitGUI.getActiveUnit().GetComponent<Unit>();
    }


    void Update()
    {
        // Ends picking when Escape reaches this menu's level or the hangar module is gone.
        if (waitForNewDefTarget && (LevelEngine.EscLevelReached(localEscLevel) || activeModule == null))
            StopSelectDefT();

        if (waitForNewDefTarget && KeyCombinationsHandler.Check("SelectTarget", KeyCombination.WhenEvent.OnPress))
        {
            LevelEngine.IgnoreInputs();

            Ray ray         = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            // Excludes layer 10 only; colliders on every other layer within 1000 units can be hit.
            int layerMask = ~(1 << 10);
            if(Physics.Raycast (ray, out hit, 1000, layerMask))
            {
                GameObject hitObject = hit.collider.gameObject;
                // Asteroids and mission objects are accepted as they are, and units only if their
                // owner is not an enemy of the hangar unit's owner. Any other hit keeps the mode
                // waiting.
                if(hitObject.tag == "Asteroid" || hitObject.tag == "MissionObject")
                {
                    activeModule.DefTarget = hitObject.transform;
                    StopSelectDefT();
                }
                else if(hitObject.tag == "Unit")
                {
                    Unit targetUnit = hitObject.GetComponent<Unit>();
                    if(targetUnit != null && !targetUnit.Owner.IsEnemyOf(activeUnitUnit.Owner))
                    {
                        activeModule.DefTarget = hitObject.transform;
                        StopSelectDefT();
                    }
                }
            }
        }
    }


    void OnDestroy()
    {
        // Resets the cursor and UnitGUI's waiting state if the menu is destroyed mid-pick.
        StopSelectDefT();
    }

    void OnPress(bool isPressed)
    {
        if (!isPressed)
            return;

        LevelEngine.IgnoreInputs();
        if (activeUnitUnit)
        {
            // Slot buttons are added first and in slot order, matching UpdateSlots, which
            // addresses slot i through GetButton(i).
            subMenuGUI.Wipe();
            
            // Add slot buttons
            CaUnit[] caUnits = activeModule.CaUnits;
            for (int i = 0; i < caUnits.Length; i++)
            {
                if (caUnits[i] != null)
                {
                    // The second argument is the unit object's name without its first five
                    // characters.
                    GameObject btn = subMenuGUI.AddButton("btn_CaUSlot" + caUnits[i].name, caUnits[i].name.Substring(5), true);
                    Btn_CaUnitSlotHandler caSlotHand = btn.AddComponent<Btn_CaUnitSlotHandler>();
                    caSlotHand.activeModule = activeModule;
                    caSlotHand.activeCaUnitUnit = caUnits[i];
                    caSlotHand.GetComponent<ToolTip>().Text = "UUI-SM-HCaUSTT|" + caSlotHand.activeCaUnitUnit.unitName;
                }
                else
                {
                    GameObject btn = subMenuGUI.AddButton("btn_CaUSlotEmpty" + i, "btn_EmptyFrame", false);
                    btn.GetComponent<ToolTip>().Text = "UUI-SM-HCaUSETT";
                    UnitGUI.MakeMarker(btn);
                }
            }


            // Add Build buttons
            UnitTemplate[] templates = activeModule.BuildableTemplates;
            for (int i = 0; i < templates.Length; i++ )
            {
                GameObject btn = subMenuGUI.AddButton("btn_buildCaU" + templates[i].name, templates[i].name, true);
                btn.GetComponent<ToolTip>().Text
                    = "UUI-SM-HCaUBuild"
                    + "|" + MCargo.GoodsToString(templates[i].GetUnitBuildCost(), "\n  ")
                    + "|" + templates[i].GetCombinedBuildTime()
                    + "|" + templates[i].name;
                Btn_CaUnitBuildHandler caUBuild = btn.AddComponent<Btn_CaUnitBuildHandler>();
                caUBuild.btn_SubmenuHangar = this;
                caUBuild.activeModule = activeModule;
                caUBuild.templateIndex = i;
                // Build buttons sit 40 px apart from x=120 on row y=-80; the third is at (200,
                // -80). The deploy, recall and target buttons fill x = 0, 40 and 80 on the same
                // row.
                subMenuGUI.PositionElement(btn, new Vector2(120 + 40 * i, -80));
            }


            //Deploy all
            GameObject btnDelpoyAll = subMenuGUI.AddButton("btn_DeployAll", "btn_HangarDeloy", false);
            btnDelpoyAll.GetComponent<ToolTip>().Text = "UUI-SM-HCaUDeployAllTT";
            UIButtonMessage dAUBM = btnDelpoyAll.AddComponent<UIButtonMessage>();
            dAUBM.target = this.gameObject;
            dAUBM.functionName = "DeployAll";
            subMenuGUI.PositionElement(btnDelpoyAll, new Vector2(0, -80));
            
            //Recall all
            GameObject btnRecallAll = subMenuGUI.AddButton("btn_RecallAll", "btn_HangarRecall", false);
            btnRecallAll.GetComponent<ToolTip>().Text = "UUI-SM-HCaURecallAllTT";
            UIButtonMessage rAUBM = btnRecallAll.AddComponent<UIButtonMessage>();
            rAUBM.target = this.gameObject;
            rAUBM.functionName = "RecallAll";
            subMenuGUI.PositionElement(btnRecallAll, new Vector2(40, -80));
            
            //defTarget
            btnDefTarget = subMenuGUI.AddButton("btn_DefTarget", "btn_DefTarget", false);
            btnDefTarget.GetComponent<ToolTip>().Text = "UUI-SM-HCaUDefTargetTT";
            UIButtonMessage dTUBM = btnDefTarget.AddComponent<UIButtonMessage>();
            dTUBM.target = this.gameObject;
            dTUBM.functionName = "OnBtnDefTarget";
            // OnPress trigger, so OnBtnDefTarget can read which key combination is held.
            dTUBM.trigger = UIButtonMessage.Trigger.OnPress;
            subMenuGUI.PositionElement(btnDefTarget, new Vector2(80, -80));
            // The target button is hidden while the hangar has no defenders.
            btnDefTarget.SetActive(activeModule.HasDefenders());

            //Create a indicator Formation
            GameObject btnDefFormInd = NGUITools.AddChild(btnDefTarget, btnDefTarget.transform.FindChild("BG").gameObject);
            btnDefFormInd.GetComponent<UISprite>().depth++;
            btnDefFormInd.name = "indDefForm";
            UpdateFormationInd();

            subMenuGUI.Open();
        }
    }

    public void UpdateSlots()
    {
        CaUnit[] caUnits = activeModule.CaUnits;
        for (int i = 0; i < caUnits.Length; i++)
        {
            if (caUnits[i] != null)
            {
                // A filled slot gets a new button only if the current one has no slot handler (it
                // was empty) or points to a different unit.
                Btn_CaUnitSlotHandler caSlotHand = subMenuGUI.GetButton(i).GetComponent<Btn_CaUnitSlotHandler>();
                if (caSlotHand == null)
                {
                    GameObject btn = subMenuGUI.AddButton("btn_CaUSlot" + caUnits[i].name, caUnits[i].name.Substring(5), true);
                    Btn_CaUnitSlotHandler caNewSlotHand = btn.AddComponent<Btn_CaUnitSlotHandler>();
                    caNewSlotHand.activeModule = activeModule;
                    caNewSlotHand.activeCaUnitUnit = caUnits[i];
                    caNewSlotHand.GetComponent<ToolTip>().Text = "UUI-SM-HCaUSTT|" + caNewSlotHand.activeCaUnitUnit.unitName;
                    subMenuGUI.ReplaceWithLastAddedButton(i);
                }
                else if (caSlotHand.activeCaUnitUnit != caUnits[i])
                {
                    GameObject btn = subMenuGUI.AddButton("btn_CaUSlot" + caUnits[i].name, caUnits[i].name.Substring(5), true);
                    Btn_CaUnitSlotHandler caNewSlotHand = btn.AddComponent<Btn_CaUnitSlotHandler>();
                    caNewSlotHand.activeModule = activeModule;
                    caNewSlotHand.activeCaUnitUnit = caUnits[i];
                    caNewSlotHand.GetComponent<ToolTip>().Text = "UUI-SM-HCaUSTT|" + caNewSlotHand.activeCaUnitUnit.unitName;
                    subMenuGUI.ReplaceWithLastAddedButton(i);
                }
            }
            else if (subMenuGUI.GetButton(i).GetComponent<Btn_CaUnitSlotHandler>() != null)
            {
                GameObject btn = subMenuGUI.AddButton("btn_CaUSlotEmpty" + i, "btn_EmptyFrame", false);
                btn.GetComponent<ToolTip>().Text = "UUI-SM-HCaUSETT";
                UnitGUI.MakeMarker(btn);
                subMenuGUI.ReplaceWithLastAddedButton(i);
            }
        }
        // Slot changes can add or remove defenders, so the visibility of the target button and the
        // indicator are refreshed.
        btnDefTarget.SetActive(activeModule.HasDefenders());
        UpdateFormationInd();
    }


    public void DeployAll()
    {
        activeModule.DeployCaUnits();
    }


    public void RecallAll()
    {
        activeModule.RecallCaUnits();
    }


    public void OnBtnDefTarget()
    {
        if (KeyCombinationsHandler.Check("SelectTarget", KeyCombination.WhenEvent.While))
        {
            // The escape level is claimed only once; repeated presses while waiting reuse it, and
            // StopSelectDefT releases it by resetting to 0.
            if (localEscLevel == 0)
                localEscLevel = LevelEngine.EscLevelUp();
            waitForNewDefTarget = true;
            UIMouseCursor.Set(UIMouseCursor.Mode.selectUnitAsteroid);
            unitGUI.waitForActionTarget(true);
        }
        else if (KeyCombinationsHandler.Check("UnitIToggleMode", KeyCombination.WhenEvent.While))
        {
            // Sphere wraps back to wall; any other formation moves to the next enum value.
            if (activeModule.DefFormation == MHangar.DefFormations.sphere)
                activeModule.DefFormation = MHangar.DefFormations.wall;
            else
                activeModule.DefFormation++;
            UpdateFormationInd();
        }
    }


    private void UpdateFormationInd()
    {
        UISprite defFormInd = btnDefTarget.transform.FindChild("indDefForm").GetComponent<UISprite>();
        // Only two sprites exist: sphere, or the wall sprite for every other formation.
        defFormInd.spriteName = activeModule.DefFormation == MHangar.DefFormations.sphere ? "ind_DefFormSph" : "ind_DefFormWall";
        defFormInd.MakePixelPerfect();
    }


    private void StopSelectDefT()
    {
        // Resets all picking state, and also runs when no pick is active, as from OnDestroy.
        UIMouseCursor.Set(UIMouseCursor.Mode.standart);
        waitForNewDefTarget = false;
        unitGUI.waitForActionTarget(false);
        localEscLevel = 0;
    }
}
