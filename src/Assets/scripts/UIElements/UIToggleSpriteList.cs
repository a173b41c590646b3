/*
 * Cycles a UISprite through a list of sprite names, moving one step on each press and wrapping at
 * the end. After each step it sends a message with a fixed parameter to a target. Start removes
 * the component when the list is empty or the indicator is missing.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// Simple Button witch change the displayed spritename from a givin list.
/// </summary>
public class UIToggleSpriteList : MonoBehaviour
{
    [SerializeField] private string[] spriteNameList;
    [SerializeField] private int preselectIndex;
    private int selectedIndex;

    [SerializeField] private UISprite indicator;

    [SerializeField] private GameObject triggerTarget;
    [SerializeField] private string triggerFunctionName;
    [SerializeField] private string triggerFunctionParameter;


    public int SelectedIndex
    {
        get { return selectedIndex; }
        set
        {
            // For example, with three names, 5 clamps to 2 and -1 to 0.
            selectedIndex = Mathf.Clamp(value, 0, spriteNameList.Length - 1);
            indicator.spriteName = spriteNameList[selectedIndex];
            indicator.MakePixelPerfect();
        }
    }

    public string SelectedSpriteName
    {
        get { return spriteNameList[selectedIndex]; }
    }

    void Start()
    {
        if (spriteNameList == null) { Destroy(this); return; }
        if (spriteNameList.Length == 0) { Destroy(this); return; }

        if (indicator == null) { Destroy(this); return; }

        SelectedIndex = preselectIndex;
    }

    void Update()
    {

    }

    private void OnPress(bool isPressed)
    {
        if (isPressed == false) return;

        // From the last index, the next press wraps to 0.
        if (selectedIndex >= spriteNameList.Length - 1) { SelectedIndex = 0; }
        else { SelectedIndex = selectedIndex + 1; }

        // Sent after the sprite changes, on every press-down.
        triggerTarget.SendMessage(triggerFunctionName, triggerFunctionParameter);
    }
}
