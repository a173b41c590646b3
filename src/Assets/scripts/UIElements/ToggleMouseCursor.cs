using UnityEngine;


/// <summary>
/// The script change the mousecursor in if the mouse enter the ojbect.
/// </summary>
public class ToggleMouseCursor : MonoBehaviour
{
    [SerializeField] private UIMouseCursor.Mode onEnter;

    private UIMouseCursor.Mode oldMode = UIMouseCursor.Mode.standart;


    private void Start()
    {
    }

    private void Update()
    {
    }

    private void OnHover(bool isOver)
    {
        // The cursor active on enter is stored and restored on exit, so enter and exit must arrive
        // in pairs to get the right cursor back.
        if (isOver == true)
        {
            // save old mode
            oldMode = UIMouseCursor.Get();
            UIMouseCursor.Set(onEnter);
        }
        else
        {
            UIMouseCursor.Set(oldMode);
        }
    }

}
