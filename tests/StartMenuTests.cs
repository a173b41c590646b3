// The start menu's jobs (GUI_StartMenu, UIEditablePopupList, ServerListHandler, KeyCombinationsUI), as a player runs them.
public class StartMenuTests
{
    /// <summary>
    /// Every widget path in these tests is built from this prefix, and the trailing slash lets
    /// child names be appended directly.
    /// </summary>
    const string Menu = "UI Root/StartMenu/";

    [Fact]
    public void PlayerNameIsSavedAndRedWhileDefault()
    {
        using var host = new HostRun();
        // Commands are newline-separated script lines, and "wait 1" gives the menu time to appear
        // before input. Prefs lines are tab-separated as type letter, key and value, matching the
        // i and f entries checked further down.
        string output = host.Run("wait 1\ntype \"" + Menu + "InputPlayerName\" Ada\nshow \"" + Menu + "InputPlayerName\"\n");
        Assert.Contains("s\tPlayerName\tAda", host.Prefs);
        Assert.Contains("Label \"Ada\"\n", output);
        // Each host.Run starts again on the same prefs. Typing the literal default name
        // "PlayerName" is the case that must render the label red.
        output = host.Run("wait 1\ntype \"" + Menu + "InputPlayerName\" PlayerName\nshow \"" + Menu + "InputPlayerName\"\n");
        Assert.Contains("Label \"PlayerName\" (red)", output);
    }

    [Fact]
    public void ServerAddressesAreAddedEditedRemovedAndKept()
    {
        using var host = new HostRun();
        string addr = "\"" + Menu + "ServerAddr/InputServerAddr\"";
        // Two server rows exist, and this path reaches the first clone: editing it replaces
        // alpha.lan, and removing it later leaves beta.lan.
        string row = Menu + "Options/Options_Server/Grid/ServerRow(Clone)/";
        // Addresses are stored in typing order, joined by '|'.
        host.Run("wait 1\ntype " + addr + " alpha.lan\ntype " + addr + " beta.lan\n");
        Assert.Contains("s\tserverList\talpha.lan|beta.lan", host.Prefs);

        // "frames 2" lets the server rows be built before they are dumped or typed into.
        string output = host.Run("wait 1\nclick \"" + Menu + "Options/BtnOptions_Server\"\nframes 2\nshow \"" + Menu + "Options/Options_Server\"\n"
            + "type \"" + row + "InputServerURL\" gamma.lan\nframes 2\nshow \"" + Menu + "ServerAddr\"\n");
        Assert.Contains("InputServerURL [input \"alpha.lan\"]", output);
        Assert.Contains("InputServerURL [input \"beta.lan\"]", output);
        // This is the ServerAddr option list. The edited entry takes alpha.lan's place, so the
        // order stays gamma.lan then beta.lan.
        Assert.Contains("of gamma.lan|beta.lan]", output);

        // On this fresh start the first row holds gamma.lan. Removing it must save only beta.lan,
        // and "frames 3" leaves time for the list to rebuild and save.
        host.Run("wait 1\nclick \"" + Menu + "Options/BtnOptions_Server\"\nframes 2\nclick \"" + row + "BtnRemove\"\nframes 3\n");
        Assert.Contains("s\tserverList\tbeta.lan", host.Prefs);
    }

    [Fact]
    public void OptionsChangeSettingsAndAreKept()
    {
        using var host = new HostRun();
        string audio = Menu + "Options/Options_Audio/";
        // The music slider at 0.2 combined with the master slider at 0.5 gives the played music
        // volume of 0.10 (0.2 × 0.5). Toggling Opt_Alpha stores the integer 6.
        string output = host.Run("wait 1\nclick \"" + Menu + "Options/BtnOptions_Audio\"\nclick \"" + Menu + "Options/BtnOptions_General\"\n"
            + "slide \"" + audio + "SliderVolumeMusik\" 0.2\nslide \"" + audio + "SliderVolume\" 0.5\n"
            + "toggle \"" + Menu + "Options/Options_General/VersionCheck/Opt_Alpha\"\nshow \"" + Menu + "Music\"\n");
        Assert.Contains("Music [volume 0.10]", output);
        Assert.Contains("i\tValidVersionTypes\t6", host.Prefs);

        // The next start must read back the kept 0.20. BtnDefault then returns the slider to 0.50
        // and saves that value as well.
        output = host.Run("wait 1\nclick \"" + Menu + "Options/BtnOptions_Audio\"\nshow \"" + audio + "SliderVolumeMusik\"\n"
            + "click \"" + audio + "BtnDefault\"\nshow \"" + audio + "SliderVolumeMusik\"\n");
        Assert.Contains("SliderVolumeMusik [slider 0.20]", output);
        Assert.Contains("SliderVolumeMusik [slider 0.50]", output);
        Assert.Contains("f\tAudioVolumeMusik\t0.5", host.Prefs);
    }

    [Fact]
    public void LanguageSwitchesEveryLocalizedLabel()
    {
        using var host = new HostRun();
        // "frames 1" lets the localized labels refresh after the language is selected.
        string output = host.Run("wait 1\nclick \"" + Menu + "Options/BtnOptions_General\"\n"
            + "select \"" + Menu + "Options/Options_General/PopupList Language\" Deutsch (Ger)\nframes 1\nshow \"" + Menu + "BtnExit\"\n");
        Assert.Contains("Label \"Beenden\"", output);
        // The German key-binding label in a separate start shows the language choice is kept
        // across runs.
        Assert.Contains("LabComboName \"Befehl anhängen\"", host.Run("wait 1\nshow \"" + Menu + "KeyBindings\"\n"));
    }

    [Fact]
    public void KeyBindingIsSetSavedReadBackAndReset()
    {
        using var host = new HostRun();
        string row = "\"" + Menu + "KeyBindings/Grid/KeyComboRow(Clone)\"";
        // Clicking the row starts capture, and the next key, Z with no modifier held, becomes the
        // binding.
        string output = host.Run("wait 1\nclick " + row + "\nkey Z\nframes 1\nshow " + row + "\n");
        Assert.Contains("LabCombo \"Z\"", output);
        // The binding is saved to KeyCombinations.xml under UNITY_DATAPATH, with every modifier
        // false.
        Assert.Contains("ID=\"AppendOrderMod\" ModCtrl=\"false\" ModShift=\"false\" ModAlt=\"false\" Key=\"Z\"",
            File.ReadAllText(Path.Combine(host.Env["UNITY_DATAPATH"], "KeyCombinations.xml")));

        // the new key works in the game: with Z held, a fighter's second group move is appended to its route
        output = host.Run(HostRun.Hosted() + """
            mouse 512 700
            hold LeftControl
            aim "unit Fighter"
            key Mouse0
            release LeftControl
            mouse 512 700
            click "UI Root/GroupGUI/BtnGrpMove"
            aim "Map/Asteroids/Asteroid_01_3"
            key Mouse0
            mouse 512 700
            click "UI Root/GroupGUI/BtnGrpMove"
            hold Z
            aim "Map/Asteroids/Asteroid_01_1"
            key Mouse0
            release Z
            mouse 512 700
            aim "unit Fighter"
            key Mouse0
            show "UI Root/UnitGUI/BtnRoute/Lable_RouteCount"
            """);
        // A count of 2 means the move made with Z held was appended to the first route instead of
        // replacing it.
        Assert.Contains("Lable_RouteCount \"2\"", output);

        // The row is dumped before and after the reset in one output, so the two states can be
        // ordered by their positions.
        output = host.Run("wait 1\nshow " + row + "\nclick \"" + Menu + "KeyBindings/BtnReset\"\nshow " + row + "\n");
        int reset = output.IndexOf("LabCombo \"Shift\"");
        // The pattern both requires "Z" to be found and binds its index. The Shift label must come
        // after it, so Z was read from the file before the reset.
        Assert.True(output.IndexOf("LabCombo \"Z\"") is >= 0 and var read && reset > read, output);
        // the reset is saved: the next start reads the default again
        Assert.Contains("LabCombo \"Shift\"", host.Run("wait 1\nshow " + row + "\n"));
        // a binding saved with neither key nor modifier shows as an empty combination
        string file = Path.Combine(host.Env["UNITY_DATAPATH"], "KeyCombinations.xml");
        // This turns the saved default (Shift with no key) into a binding with no key and no
        // modifier. It relies on that exact attribute text being in the file.
        File.WriteAllText(file, File.ReadAllText(file).Replace("ModShift=\"true\" ModAlt=\"false\" Key=\"None\"", "ModShift=\"false\" ModAlt=\"false\" Key=\"None\""));
        output = host.Run("wait 1\nshow " + row + "\n");
        Assert.Contains("LabCombo \"\"", output);
        // "rror" matches both "Error" and "error".
        Assert.DoesNotContain("rror", output);
    }

    [Fact]
    public void CreditsOpenTheirLinkAndExitEnds()
    {
        using var host = new HostRun();
        // "show" without a path dumps the whole scene, so after exit it must no longer contain UI
        // Root.
        string output = host.Run("wait 1\nclick \"" + Menu + "Credits/BtnCCBy\"\nclick \"" + Menu + "BtnExit\"\nshow\n");
        // The CC BY credit button must open its licence link.
        Assert.Contains("OpenURL http://creativecommons.org/licenses/by/3.0/deed.en_US", output);
        Assert.DoesNotContain("UI Root", output);
    }
}
