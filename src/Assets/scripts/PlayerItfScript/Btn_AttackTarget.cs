/*
 * Drives the attack controls for the selected unit. SetActiveUnit swaps the unit and syncs the
 * attack-mode and broadside indicators and the attacking and manual-target indicators. While the
 * button is idle, Update turns hotkeys into target selection, broadside switching or attack-mode
 * cycling. While waitForTarget is set, a raycast on a click picks the target and sends it to every
 * client as a buffered "SetTarget" RPC. StartItf and StopItf always change the same four things
 * together: the wait flag, the cursor, the root panel's waiting state and the escape level.
 */
using UnityEngine;

public class Btn_AttackTarget : MonoBehaviour
{
    [SerializeField]
    private UnitGUI rootUIPanel;
    [SerializeField]
    private GameObject ind_Attacking;
    [SerializeField]
    private GameObject ind_ManualTarget;
    [SerializeField]
    private UISprite ind_Broadside;
    [SerializeField]
    private UISprite ind_AttackMode;
    private Unit activeUnitUnit;
    private bool waitForTarget;
    /// <summary>
    /// Zero means no escape level is held. StartItf takes a new level only when this is zero, so
    /// repeated starts do not stack levels, and StopItf sets it back to zero.
    /// </summary>
    private int localEscLevel;

    // Use this for initialization
    void Start()
    {
    }

    public void SetActiveUnit(Unit newActiveUnitUnit)
    {
        // Ends a pending target selection so that it cannot apply to the newly selected unit.
        if (waitForTarget)
            StopItf();
        // A null unit clears the reference, and Update and OnPress then return at once.
        if (!newActiveUnitUnit)
        {
            activeUnitUnit = null;
            return;
        }
        activeUnitUnit = newActiveUnitUnit;
        ind_Attacking.SetActive(activeUnitUnit.Attacking());
        ind_ManualTarget.SetActive(activeUnitUnit.ManualAttackTarget != null);
        UpdateIndAttackMode();
        UpdateIndBroadside();
    }

    void Update()
    {
        if (activeUnitUnit == null)
        {
            return;
        }
        if (!waitForTarget)
        {
            if (KeyCombinationsHandler.Check("UnitIAttack", KeyCombination.WhenEvent.OnPress))
            {
                StartItf();
            }
            else if (KeyCombinationsHandler.Check("UnitISBroadside", KeyCombination.WhenEvent.OnPress))
            {
                SwitchBroadside();
            }
            else if (KeyCombinationsHandler.Check("UnitISFireMode", KeyCombination.WhenEvent.OnPress))
            {
                SwitchAttackMode();
            }
        }
        else
        {
            if (LevelEngine.EscLevelReached(localEscLevel)){ StopItf(); return; } // also done in base
            if (KeyCombinationsHandler.Check("SelectTarget", KeyCombination.WhenEvent.OnPress))
            {
                LevelEngine.IgnoreInputs();// also done in base

                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;

                // Casts up to 1000 units along the cursor ray, with the same layer mask the
                // station placement uses.
                if (Physics.Raycast(ray, out hit, 1000, -1025))
                {
                    GameObject target = hit.collider.gameObject;
                    if (target.tag == "Unit" || target.tag == "CaUnit")
                    {
                        Unit targetUnit = target.GetComponent<Unit>();
                        // Only units of an enemy owner that are visible to the active unit's owner
                        // are accepted. On any other hit the selection stays open, so the player
                        // can click again.
                        if (this.activeUnitUnit.Owner.IsEnemyOf(targetUnit.Owner) && targetUnit.IsVisibleFor(this.activeUnitUnit.Owner, true))
                        {
                            // AllBuffered sends the call to every client and keeps it buffered for
                            // clients that connect later. The target is identified by its
                            // NetworkViewID.
                            this.activeUnitUnit.networkView.RPC("SetTarget", RPCMode.AllBuffered, target.networkView.viewID);
                            StopItf();
                        }
                    }
                    else if (target.tag == "TestDummy") {
                        this.activeUnitUnit.networkView.RPC("SetTarget", RPCMode.AllBuffered, target.networkView.viewID);
                        StopItf();
                    }
                }
            }
        }
    }

    void OnPress(bool isPressed)
    {
        if (!isPressed || activeUnitUnit == null)
        {
            return;
        }

        LevelEngine.IgnoreInputs();

        // The three checks are independent, so a single press can start selection and also switch
        // modes.
        if (KeyCombinationsHandler.Check("SelectTarget", KeyCombination.WhenEvent.OnPress))
        {
            StartItf();
        }
        if (KeyCombinationsHandler.Check("UnitIToggleMode2", KeyCombination.WhenEvent.OnPress))
        {
            SwitchAttackMode();
        }
        if (KeyCombinationsHandler.Check("UnitIToggleMode", KeyCombination.WhenEvent.OnPress))
        {
            SwitchBroadside();
        }
    }

    private void SwitchBroadside()
    {
        activeUnitUnit.SwitchBroadside();
        UpdateIndBroadside();
    }
    private void SwitchAttackMode()
    {
        // Steps to the next enum value. On reaching maxHashCode it wraps to holdFire, so
        // maxHashCode never stays set.
        activeUnitUnit.AttackMode++;
        if (activeUnitUnit.AttackMode == Unit.AttackModes.maxHashCode)
            activeUnitUnit.AttackMode = Unit.AttackModes.holdFire;
        UpdateIndAttackMode();
    }

    private void StartItf()
    {
        waitForTarget = true;
        UIMouseCursor.Set(UIMouseCursor.Mode.selectEnemyUnit);
        rootUIPanel.waitForActionTarget(true);
        if (localEscLevel == 0)
            localEscLevel = LevelEngine.EscLevelUp();
    }
    private void StopItf()
    {
        waitForTarget = false;
        UIMouseCursor.Set(UIMouseCursor.Mode.standart);
        rootUIPanel.waitForActionTarget(false);
        localEscLevel = 0;
    }

    /// <summary>
    /// Any mode not listed here leaves the previous sprite in place.
    /// </summary>
    private void UpdateIndAttackMode() {
        switch (this.activeUnitUnit.AttackMode) {
            case Unit.AttackModes.followTarget:
                this.ind_AttackMode.spriteName = "ind_Follow";
                break;
            case Unit.AttackModes.holdFire:
                this.ind_AttackMode.spriteName = "ind_HoldFire";
                break;
            case Unit.AttackModes.holdPosition:
                this.ind_AttackMode.spriteName = "ind_HoldPosition";
                break;
        }
    }
    /// <summary>
    /// Picks the sprite from the signs of z (front or back) and x (right or left) of the fire
    /// direction. For example, (1,0,1) gives "ind_Broadside_FR" and (-1,0,0) gives
    /// "ind_Broadside_L". A vector with x and z both zero changes nothing.
    /// </summary>
    private void UpdateIndBroadside() {
        Vector3 mfd = activeUnitUnit.MainFireDirection;
        if (mfd.z > 0)
        {
            if (mfd.x == 0)
            {
                ind_Broadside.spriteName = "ind_Broadside_F";
            }
            else if (mfd.x > 0)
            {
                ind_Broadside.spriteName = "ind_Broadside_FR";
            }
            else if (mfd.x < 0)
            {
                ind_Broadside.spriteName = "ind_Broadside_FL";
            }
        }
        else if (mfd.z < 0)
        {
            if (mfd.x == 0)
            {
                ind_Broadside.spriteName = "ind_Broadside_B";
            }
            else if (mfd.x > 0)
            {
                ind_Broadside.spriteName = "ind_Broadside_BR";
            }
            else if (mfd.x < 0)
            {
                ind_Broadside.spriteName = "ind_Broadside_BL";
            }
        }
        else if (mfd.x > 0)
        {
            ind_Broadside.spriteName = "ind_Broadside_R";
        }
        else if (mfd.x < 0)
        {
            ind_Broadside.spriteName = "ind_Broadside_L";
        }
    }
}
