// Stand-in for NGUI's UIPanel: the container that draws its widgets; keeps its alpha, draws nothing.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    [SerializeField] float mAlpha = 1f;
    public int depth = 0;

    public float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }
}
