using UnityEngine;

/// <summary>
/// Ob KollisionBox ist entsprechend wie das XObject an und ausgeht.
/// 
/// Umgedreht scheitert das aktivieren des XObject am erkennen des Pressevents im betreffenden Collider
/// selbiges gilt für die Beobachtung des activeSelf Status im Editor. Sofern der Collider disabled ist wird der UIEvent ausgeblendet.
/// </summary>
public class UIIsXActiveToOwnCollider : MonoBehaviour
{
    [SerializeField] GameObject subject;

    void Start()
    {
        // Destroy takes effect after this frame, so Update keeps its own null guard.
        if (collider == null)
        {
            Destroy(this);
        }

        if (subject == null)
        {
            Destroy(this);
        }
    }

    void Update()
    {
        if (subject == null || collider == null) { return; }
        // The renderer only follows the collider, and both are switched only when the state
        // differs.
        if (subject.activeSelf != collider.enabled)
        {
            collider.enabled = subject.activeSelf;
            if (renderer) { renderer.enabled = subject.activeSelf; }
        }
    }
}
