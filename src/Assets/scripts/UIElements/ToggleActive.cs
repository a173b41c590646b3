/*
 * Drives the active state of a target GameObject from the UIToggle on this object, or simply flips
 * that state when this object has no UIToggle. Start syncs once if a toggle exists. After that, a
 * press release (when checkForOnPress is set) or an outside call to OnExternalChange syncs again.
 */
using UnityEngine;


/// <summary>
/// The script change the activ state of the given gameObject.
/// </summary>
public class ToggleActive : MonoBehaviour
{
    [SerializeField] private bool checkForOnPress;
    [SerializeField] private bool invert;

    [SerializeField] private GameObject target;
    private UIToggle cBoxToggle;



    private void Awake()
    {
    }

    private void Start()
    {
        if (transform.GetComponent<UIToggle>() != null) { UpdateStatus(); }
    }

    private void Update()
    {
    }

    private void OnPress(bool isPressed)
    {
        if (checkForOnPress == false) { return; }
        // Only the release acts; the press-down call returns here.
        if (isPressed == true) { return; }
        LevelEngine.IgnoreInputs();

        UpdateStatus();
    }

    public void OnExternalChange()
    {
        UpdateStatus();
    }

    private void UpdateStatus()
    {
        if (cBoxToggle == null)
        {
            cBoxToggle = transform.GetComponent<UIToggle>();
            if (cBoxToggle == null)
            {
                // With no UIToggle, each call flips activeSelf, so two calls restore the first
                // state.
                target.SetActive(!target.activeSelf);
                return;
            }
        }

        // For example, with invert set, a checked toggle (value true) deactivates the target.
        if (invert == true)
        {
            target.SetActive(!cBoxToggle.value);
        }
        else
        {
            target.SetActive(cBoxToggle.value);
        }
    }
}
