// Stand-in for NGUI's UIScrollView: a scrollable panel area; nothing scrolls here.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    // NGUI moves the content back to its start; without drawing there is nothing to move
    public void ResetPosition() { }
}
