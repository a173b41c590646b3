/*
 * A button for one carried unit in the hangar. A select press deploys it, holding delete recalls
 * it, and the centre key moves the camera to its position. The checks are independent, so one
 * press can trigger more than one action.
 */
using UnityEngine;

public class Btn_CaUnitSlotHandler : MonoBehaviour
{
    public MHangar activeModule;
    public CaUnit activeCaUnitUnit;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    void OnPress(bool isPressed)
    {
        if (!isPressed || activeCaUnitUnit == null)
        {
            return;
        }
        LevelEngine.IgnoreInputs();

        if (KeyCombinationsHandler.Check("SelectTarget", KeyCombination.WhenEvent.OnPress))
        {
            activeCaUnitUnit.Deploy();
        }
        if (KeyCombinationsHandler.Check("DeleteTarget", KeyCombination.WhenEvent.While))
        {
            activeCaUnitUnit.Recall();
        }
        if (KeyCombinationsHandler.Check("CenterOnTarget", KeyCombination.WhenEvent.OnPress))
        {
            CamMovement.Instance.setCenterHard(activeCaUnitUnit.transform.position);
        }
    }
}
