using UnityEngine;

/// <summary>
/// Attach dieses script an die KameraMain
/// damit rendert der shader alles auf der Kamera im "draht-look"
/// z.B. das 3dPlaneField
/// </summary>
public class RenderAsWireframe : MonoBehaviour {
    /// <summary>
    /// Static, so one material is shared by every camera with this script and created only once.
    /// </summary>
    static Material lineMaterial;
    
    static void CreateLineMaterial() {
        if (!lineMaterial) {
            lineMaterial = new Material( "Shader \"Lines/Colored Blended\" {" +
                "SubShader { Pass {" +
                "     Blend SrcAlpha OneMinusSrcAlpha" +
                "     ZWrite Off Cull Off Fog { Mode Off }" +
                "     BindChannels {" +
                "      Bind \"vertex\", vertex Bind \"color\", color }" +
                "} } }" );
            // Keeps the material and shader out of the hierarchy, not saved with the scene, and
            // not unloaded on a level change.
            lineMaterial.hideFlags = HideFlags.HideAndDontSave;
            lineMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
        }
    }
    
    // Will draw only if attached to camera.
    void OnPreRender() {
        // Wireframe stays on for the whole camera render and is switched off again at the end of
        // OnPostRender.
        GL.wireframe = true;
        CreateLineMaterial();
        lineMaterial.SetPass( 0 );
    }
    // Draw a line in world coordinates
    void OnPostRender() {
        GL.PushMatrix();
        lineMaterial.SetPass( 0 );
        // Draw lines
        GL.Begin( GL.LINES );
        GL.Color( new Color( 1.0F, 1.0F, 1.0F, 0.5F ) );
        // GL.LINES pairs vertices: a line from (0,0,0) to (10,0,0) and a line from (0,10,0) to
        // (10,10,0).
        GL.Vertex3( 0, 0, 0 );
        GL.Vertex3( 10, 0, 0 );
        GL.Vertex3( 0, 10, 0 );
        GL.Vertex3( 10, 10, 0 );
        GL.End();
        GL.PopMatrix();
        
        GL.wireframe = false;
    }
}
