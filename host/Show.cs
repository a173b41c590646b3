// Part of the host (the start): prints the screen, the active objects with each widget's text or value.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

public static class Show
{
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
        sb.Append(' ', depth * 2).Append(t.name).Append(Describe(t.gameObject)).Append('\n');
        foreach (Transform child in t)
            if (child.gameObject.activeSelf) Print(child, depth + 1, sb);
    }

    static string Describe(GameObject go)
    {
        StringBuilder sb = new StringBuilder();
        UIInput input = go.GetComponent<UIInput>();
        if (input != null) sb.Append(" [input \"").Append(input.value).Append("\"]");
        UILabel label = go.GetComponent<UILabel>();
        if (label != null && (input == null))
        {
            sb.Append(" \"").Append(label.text).Append('"');
            if (label.color != Color.white) sb.Append(" (").Append(ColorName(label.color)).Append(')');
        }
        UIButton button = go.GetComponent<UIButton>();
        if (button != null && !button.isEnabled) sb.Append(" [disabled]");
        UIToggle toggle = go.GetComponent<UIToggle>();
        if (toggle != null) sb.Append(toggle.value ? " [x]" : " [ ]");
        UISlider slider = go.GetComponent<UISlider>();
        if (slider != null) sb.Append(" [slider ").Append(slider.value.ToString("0.00", CultureInfo.InvariantCulture)).Append(']');
        UIPopupList popup = go.GetComponent<UIPopupList>();
        if (popup != null) sb.Append(" [popup \"").Append(popup.value).Append("\" of ").Append(string.Join("|", popup.items)).Append(']');
        UISprite sprite = go.GetComponent<UISprite>();
        if (sprite != null && !string.IsNullOrEmpty(sprite.spriteName)) sb.Append(" [sprite ").Append(sprite.spriteName).Append(']');
        return sb.ToString();
    }

    static string ColorName(Color c)
    {
        if (c == Color.red) return "red";
        if (c == Color.green) return "green";
        if (c == Color.yellow) return "yellow";
        return string.Format(CultureInfo.InvariantCulture, "rgba {0:0.##} {1:0.##} {2:0.##} {3:0.##}", c.r, c.g, c.b, c.a);
    }
}
