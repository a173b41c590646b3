// Part of the host (the start): prints the screen, the active objects with each widget's text or value.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

public static class Show
{
    /// <summary>
    /// Prints one snapshot: with a root, only that object's subtree (the root itself even when
    /// inactive); with null, every active scene root. The whole text is built first and written in
    /// a single Console.Write.
    /// </summary>
    public static void Print(GameObject root)
    {
        StringBuilder sb = new StringBuilder();
        if (root != null) Print(root.transform, 0, sb);
        else
            foreach (GameObject go in Engine.RootObjects())
                if (go.activeInHierarchy) Print(go.transform, 0, sb);
        foreach (string label in GUI.FrameLabels) sb.Append("GUI: ").Append(label).Append('\n');
        Console.Write(sb.ToString());
    }

    static void Print(Transform t, int depth, StringBuilder sb)
    {
        // Each line is the name indented two spaces per level, followed by Describe's bracketed
        // notes; for example, a grandchild of a root starts with four spaces.
        sb.Append(' ', depth * 2).Append(t.name).Append(Describe(t.gameObject)).Append('\n');
        // A child whose own active flag is off is skipped along with its whole subtree, so only
        // what is live under the parent is listed.
        foreach (Transform child in t)
            if (child.gameObject.activeSelf) Print(child, depth + 1, sb);
    }

    static string Describe(GameObject go)
    {
        // Collects a note for each recognised component. An object carrying several gets them all,
        // in the order checked below, and a plain object gets an empty string.
        StringBuilder sb = new StringBuilder();
        UIInput input = go.GetComponent<UIInput>();
        if (input != null) sb.Append(" [input \"").Append(input.value).Append("\"]");
        UILabel label = go.GetComponent<UILabel>();
        // A label on the same object as an input is left out; the input's value is printed in its
        // place.
        if (label != null && (input == null))
        {
            sb.Append(" \"").Append(label.text).Append('"');
            // The colour is noted only when it differs from white, e.g. red gives (red) and a mid
            // grey gives (rgba 0.5 0.5 0.5 1).
            if (label.color != Color.white) sb.Append(" (").Append(ColorName(label.color)).Append(')');
        }
        UIButton button = go.GetComponent<UIButton>();
        if (button != null && !button.isEnabled) sb.Append(" [disabled]");
        UIToggle toggle = go.GetComponent<UIToggle>();
        if (toggle != null) sb.Append(toggle.value ? " [x]" : " [ ]");
        UISlider slider = go.GetComponent<UISlider>();
        // The invariant culture keeps the decimal point fixed, so a half-way slider prints [slider
        // 0.50] whatever the machine's locale.
        if (slider != null) sb.Append(" [slider ").Append(slider.value.ToString("0.00", CultureInfo.InvariantCulture)).Append(']');
        UIPopupList popup = go.GetComponent<UIPopupList>();
        // All items are joined with |, so a list whose value and only item are "-" prints [popup
        // "-" of -].
        if (popup != null) sb.Append(" [popup \"").Append(popup.value).Append("\" of ").Append(string.Join("|", popup.items)).Append(']');
        UISprite sprite = go.GetComponent<UISprite>();
        if (sprite != null && !string.IsNullOrEmpty(sprite.spriteName)) sb.Append(" [sprite ").Append(sprite.spriteName).Append(']');
        UITexture texture = go.GetComponent<UITexture>();
        if (texture != null && texture.mainTexture != null)
        {
            Texture tex = texture.mainTexture;
            // A texture without a name prints only its size, e.g. [texture 32x32].
            sb.Append(" [texture ").Append(string.IsNullOrEmpty(tex.name) ? "" : tex.name + " ").Append(tex.width).Append('x').Append(tex.height).Append(']');
        }
        // the network master's players (AFPlayer): name, type, colour, team, spawn point, status
        NetworkMaster master = go.GetComponent<NetworkMaster>();
        if (master != null)
            foreach (AFPlayer p in master.GetAllPlayer())
                sb.Append(" [player ").Append(p.PlayerName).Append(' ').Append(p.playerType).Append(' ').Append(p.PColor)
                  .Append(" team ").Append(p.TeamID).Append(" spawn ").Append(p.Spawnpoint).Append(' ').Append(p.PStatus).Append(']');
        // in the game: a tooltip's text, a map piece's (unit, asteroid, ...) name, place and owner, the camera rig's view
        ToolTip tip = go.GetComponent<ToolTip>();
        // The check uses Text, but the printed text is ParsedText, with line breaks turned into
        // spaces so the entry stays on one output line.
        if (tip != null && !string.IsNullOrEmpty(tip.Text)) sb.Append(" [tip \"").Append(tip.ParsedText.Replace('\n', ' ')).Append("\"]");
        GamePiece piece = go.GetComponent<GamePiece>();
        // A Unit adds its name before the position, and a piece without an owner drops the "of"
        // part. Cargo receives null for any piece that is not a Unit and then adds nothing.
        if (piece != null)
            sb.Append(" [").Append(piece is Unit ? ((Unit)piece).unitName + " " : "").Append("at ").Append(go.transform.position.ToString("F0"))
              .Append(piece.Owner != null ? " of " + piece.Owner.PlayerName : "").Append(Cargo(piece as Unit)).Append(']');
        // the fog of war: a piece that no scanner of the player sees is not drawn
        GamePiece subject = go.GetComponent<FogOfWarSubject>() != null ? go.transform.parent.GetComponent<GamePiece>() : null;
        // Both conditions must hold: a piece outside the visible mode whose renderer is still
        // enabled is not marked.
        if (subject != null && subject.FoWMode != GamePiece.FoWModes.visible && !subject.renderer.enabled)
            sb.Append(" [in the fog]");
        if (go.tag == "UnitShadow") sb.Append(" [at ").Append(go.transform.position.ToString("F0")).Append(']');
        MPartShield shield = go.GetComponent<MPartShield>();
        if (shield != null) sb.Append(" [shield ").Append(shield.ShieldAlpha.ToString("0.00", CultureInfo.InvariantCulture)).Append(']');
        CamMovement cam = go.GetComponent<CamMovement>();
        // The rig's own transform gives the centre and turn. The distance is the length of the
        // camera's local position, its offset from the rig.
        if (cam != null)
            sb.Append(" [centre ").Append(go.transform.position.ToString("F0")).Append(" turn ").Append(go.transform.eulerAngles.ToString("F0"))
              .Append(" distance ").Append(cam.cammera.transform.localPosition.magnitude.ToString("F0", CultureInfo.InvariantCulture)).Append(']');
        AudioSource audio = go.GetComponent<AudioSource>();
        if (audio != null) sb.Append(" [volume ").Append(audio.volume.ToString("0.00", CultureInfo.InvariantCulture)).Append(']');
        // Only objects registered in Spawned get the longer inspector listing.
        if (Spawned.Contains(go)) sb.Append(Inspector(go));
        return sb.ToString();
    }

    // the objects made by the host's `spawn`, for the scripts a scene author attaches
    public static readonly System.Collections.Generic.HashSet<GameObject> Spawned = new System.Collections.Generic.HashSet<GameObject>();

    // what the inspector shows of a spawned object: place, turn, speed, a camera's wireframe render, its scripts' public fields
    static string Inspector(GameObject go)
    {
        // The position here uses one decimal, finer than the whole numbers used by the other
        // notes.
        StringBuilder sb = new StringBuilder(" [at ").Append(go.transform.position.ToString("F1")).Append(" turn ").Append(go.transform.eulerAngles.ToString("F0"));
        if (go.rigidbody != null) sb.Append(" speed ").Append(go.rigidbody.velocity.magnitude.ToString("0.0", CultureInfo.InvariantCulture));
        Camera camera = go.GetComponent<Camera>();
        if (camera != null && camera.renderedWireframe) sb.Append(" wireframe");
        // Every public instance field of every script on the object is listed as a name and a
        // value.
        foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            foreach (System.Reflection.FieldInfo f in mb.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
            {
                object v = f.GetValue(mb);
                UnityEngine.Object o = v as UnityEngine.Object;
                // Unity object references print their name, or "none" when null or destroyed,
                // since Unity's bool test on o then fails. Other values go through the invariant
                // culture, e.g. a float field speed holding 2.5 prints "speed 2.5".
                sb.Append(", ").Append(f.Name).Append(' ').Append(v == null || o is not null ? (o ? o.name : "none") : Convert.ToString(v, CultureInfo.InvariantCulture));
            }
        return sb.Append(']').ToString();
    }

    // a unit's cargo: ", cargo Mass 2000 ..."
    static string Cargo(Unit u)
    {
        // A non-unit, or a unit whose modules are not set, reports no cargo.
        if (u == null || u.getModules() == null) return string.Empty;
        StringBuilder sb = new StringBuilder();
        foreach (MCargo.CargoBox box in u.GetCargo())
            if (box.Amount != 0) sb.Append(' ').Append(box.type).Append(' ').Append(box.Amount);
        return sb.Length > 0 ? ", cargo" + sb : string.Empty;
    }

    static string ColorName(Color c)
    {
        // Only these three colours get names; anything else falls through to the numeric form.
        if (c == Color.red) return "red";
        if (c == Color.green) return "green";
        if (c == Color.yellow) return "yellow";
        // Each channel keeps at most two decimals, e.g. 0.333 prints 0.33 and 1 prints 1.
        return string.Format(CultureInfo.InvariantCulture, "rgba {0:0.##} {1:0.##} {2:0.##} {3:0.##}", c.r, c.g, c.b, c.a);
    }
}
