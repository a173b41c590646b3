/*
 * A queue button for one carried-unit template in the hangar sub-menu. Start adds a count label,
 * and Update polls the queued count, updating the label and calling UpdateSlots on the sub-menu
 * only when the count changes. A select press without delete held queues one unit, and a press
 * with delete held removes the last queued unit.
 */
using UnityEngine;

public class Btn_CaUnitBuildHandler : MonoBehaviour
{
    public Btn_SubMenu_Hangar btn_SubmenuHangar;
    public MHangar activeModule;
    public int templateIndex = -1;
    private UILabel lCount;
    private int lastCount;
    
    void Start()
    {
        lastCount = activeModule.QueuedCaUnitsOf(templateIndex);
        lCount = btn_SubmenuHangar.subMenuGUI.AddLableTo(gameObject, "lab_QueuedCaU" + templateIndex, new Vector2(-20, 20), lastCount.ToString()).GetComponent<UILabel>();
    }

    void Update()
    {
        // The default index of -1 marks an unset template, and both Update and OnPress ignore it.
        if (activeModule == null || this.templateIndex<0) { return; }

        int newCount = activeModule.QueuedCaUnitsOf(templateIndex);
        if (newCount != lastCount) {
            lastCount = newCount;
            lCount.text = newCount.ToString();
            btn_SubmenuHangar.UpdateSlots();
        }
    }

    void OnPress(bool isPressed)
    {
        if (!isPressed || activeModule == null || this.templateIndex < 0)
        {
            return;
        }
        LevelEngine.IgnoreInputs();

        // Excluding delete here keeps a delete-held press from both queuing and removing a unit.
        if (KeyCombinationsHandler.Check("SelectTarget", KeyCombination.WhenEvent.OnPress) && !KeyCombinationsHandler.Check("DeleteTarget", KeyCombination.WhenEvent.While)) {
            this.activeModule.QueueCaUnit(templateIndex);
        }
        if (KeyCombinationsHandler.Check("DeleteTarget", KeyCombination.WhenEvent.While)) {
            this.activeModule.RemoveLastQueuedOf(templateIndex);
        }
    }
}
