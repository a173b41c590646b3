// The unit and combat jobs U1-U8 (JOBS.md): orders, routes, patrols, attacks, weapons, shields, towing, groups and the
// fog of war, in a game hosted against an Easy computer, run through the host as the player does.
using System.Globalization;
using System.Text.RegularExpressions;

/// <summary>
/// Each test starts its own host in a hosted game and reads the units' positions and the menus back
/// from the printed output.
/// </summary>
public class CombatTests
{
    // Ada hosts a game on the map Tiny against an Easy computer; her units stand around (-200, 0, 0), the computer's
    // around (200, 0, 0); the mouse rests on empty space
    static readonly string Hosted = HostRun.Hosted() + "mouse 512 700\n";

    // Ada's fighters get names of their own, so that "unit Fighter" is the computer's first fighter
    const string Named = """
        set "unit Fighter" GameObject name "unit Fighter1"
        set "unit Fighter" GameObject name "unit Fighter2"

        """;

    // a patrol drawn with the patrol key held: three points near the mothership
    const string Patrol = """
        hold P
        frames 1
        move 0 -4
        frames 1
        key Mouse0
        move 8 0
        frames 1
        key Mouse0
        move 0 4
        frames 1
        release P
        frames 1

        """;

    // a click on a map piece, then the mouse back on empty space
    static string Click(string path, string mod = null) => mod == null
        ? $"\naim \"{path}\"\nkey Mouse0\nmouse 512 700\n"
        : $"\nhold {mod}\naim \"{path}\"\nkey Mouse0\nrelease {mod}\nmouse 512 700\n";

    // Ada's mothership builds a gunship (cannon and shield), which comes out at (-165, 0, 0)
    static readonly string Gunship = Click("unit Mothership") + """
        click "UI Root/UnitGUI/btnBuildU"
        click "UI Root/SubMenu/btn_buildUGunship"
        key Escape
        wait 30

        """;

    /// <summary>
    /// Each call gets a new host, disposed at the end, and runs the hosted game's setup before the
    /// test's commands, so no test sees another's state; any "rror" in the output fails it.
    /// </summary>
    static string Run(string commands)
    {
        using var host = new HostRun();
        string output = host.Run(Hosted + commands);
        Assert.DoesNotContain("rror", output);
        return output;
    }

    // the places a unit was shown at, in order
    static Vector[] Places(string output, string unit) =>
        Regex.Matches(output, "\n" + Regex.Escape(unit) + @" \[(?:\w+ )?at \(([-0-9]+), ([-0-9]+), ([-0-9]+)\)")
            .Select(m => new Vector(F(m.Groups[1].Value), F(m.Groups[2].Value), F(m.Groups[3].Value))).ToArray();

    /// <summary>
    /// The invariant culture keeps the parse of "-150" or "0.95" the same on every machine.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// A record compares by value, so Assert.Equal checks the three coordinates; To is the
    /// straight-line distance, e.g. (0, 0, 0) to (3, 0, 4) gives 5.
    /// </summary>
    record Vector(float X, float Y, float Z)
    {
        public float To(Vector o) => MathF.Sqrt((X - o.X) * (X - o.X) + (Y - o.Y) * (Y - o.Y) + (Z - o.Z) * (Z - o.Z));
    }

    // what was printed after "echo --mark", up to the next mark
    static string Part(string output, string mark)
    {
        // The part starts at the mark's own line, without the newline before it, so the search for
        // the next mark below skips this one.
        string part = output.Substring(output.IndexOf("\n--" + mark + "\n") + 1);
        // Without a later mark, the part runs to the end of the output.
        int next = part.IndexOf("\n--");
        return next < 0 ? part : part.Substring(0, next);
    }

    [Fact]
    public void U1_AGroupMoveTurnsTheUnitAcceleratesItAndStopsItAtTheTargetUsingFuel()
    {
        // The control click selects the fighter, and the group move sends it to the asteroid; it
        // is shown after 1, 3, 5, 30 and 32 s.
        string output = Run(Click("unit Fighter", "LeftControl") + """
            click "UI Root/GroupGUI/BtnGrpMove"
            aim "Map/Asteroids/Asteroid_01_3"
            key Mouse0
            mouse 512 700
            wait 1
            show "unit Fighter"
            wait 2
            show "unit Fighter"
            wait 2
            show "unit Fighter"
            wait 25
            show "unit Fighter"
            wait 2
            show "unit Fighter"
            """ + Click("unit Fighter") + "echo --panel\nshow \"UI Root/UnitGUI\"\n");
        // The places come in the order of the shows: after 1, 3, 5, 30 and 32 s.
        Vector[] at = Places(output, "unit Fighter");
        var asteroid = new Vector(-150, 0, -120);
        // After 1 s it is still at its start, (-200, 0, -30), because it turns before it flies.
        Assert.Equal(new Vector(-200, 0, -30), at[0]);          // it turns first
        // The second two seconds cover more than 3 units more than the first two, so it is
        // accelerating.
        Assert.True(at[2].To(at[1]) > at[1].To(at[0]) + 3);    // then speeds up
        // The asteroid's centre is at (-150, 0, -120); the fighter ends 11 to 13.5 units from it,
        // and the two last shows, 2 s apart, match, so it has stopped.
        Assert.InRange(at[3].To(asteroid), 11, 13.5f);         // and stops at the asteroid's edge
        Assert.Equal(at[3], at[4]);
        // The fuel bar has dropped from full to between 0.90 and 0.99.
        Assert.Matches(@"BarRange \[slider 0\.9[0-9]\]", output);   // fuel used
        // The panel shown after the last click is that of a unit that no longer moves.
        Assert.DoesNotContain("IndMoving", Part(output, "panel"));
    }

    [Fact]
    public void U2_APatrolIsFollowedAndTheRouteMenuPausesRunsDeletesAndStopsRepeatingIt()
    {
        // The fighter is sent onto the patrol's second point, so it takes the patrol route; the
        // route menu is then opened, paused, run again, has its second item deleted and has
        // repeating switched off.
        string output = Run(Patrol + "show Patrols\n" + Click("unit Fighter", "LeftControl") + """
            click "UI Root/GroupGUI/BtnGrpMove"
            aim "Patrols/Patrol1/Point2"
            key Mouse0
            mouse 512 700
            wait 2
            key Escape
            """ + Click("unit Fighter") + """
            click "UI Root/UnitGUI/BtnRoute"
            frames 2
            show "UI Root/SubMenu"
            toggle "UI Root/SubMenu/CheckBox_isRunning"
            frames 2
            show "unit Fighter"
            wait 2
            show "unit Fighter"
            toggle "UI Root/SubMenu/CheckBox_isRunning"
            wait 2
            show "unit Fighter"
            hold Delete
            click "UI Root/SubMenu/RouteI1"
            release Delete
            frames 2
            echo --deleted
            show "UI Root/SubMenu"
            toggle "UI Root/SubMenu/CheckBox_isRepeating"
            wait 30
            echo --done
            show "UI Root/UnitGUI/BtnRoute"
            show "UI Root/SubMenu"
            show "unit Fighter"
            wait 2
            show "unit Fighter"
            """);
        // The patrol's first point is shown under Patrol1 together with its path marker.
        Assert.Contains("Patrol1\n    PathMarker\n    Point1 [at (-213, 0, 0)]", output);
        Assert.Contains("    Point3 [at (-200, 0, -37)]", output);
        // the patrol's points, repeated: the unit flies from point to point
        Assert.Contains("""
              CheckBox_isRepeating [x] [tip "Repeat the route"]
                Lable "Repeat"
              CheckBox_isRunning [x] [tip "Run or pause the route"]
                Lable "Run"
              RouteI0 [tip "Move  "]
            """.Replace("\r", ""), output);
        Assert.Contains("RouteI2 [tip \"Start of the route  \"]", output);
        Assert.Contains("RouteI3 [tip \"Move  \"]", output);
        // at[0] and at[1] are taken 2 s apart while paused, at[2] after running again, at[3] and
        // at[4] 2 s apart after the route has run out.
        Vector[] at = Places(output, "unit Fighter");
        Assert.Equal(at[0], at[1]);             // paused
        Assert.NotEqual(at[1], at[2]);          // running again
        // After the delete, the item that started the route is gone, so the move that followed it
        // moves up to RouteI2 and RouteI3 is left over no more.
        Assert.Contains("RouteI2 [tip \"Move  \"]", Part(output, "deleted"));
        Assert.DoesNotContain("RouteI3", Part(output, "deleted"));
        // not repeating any more: the route runs out and the unit stops
        Assert.Contains("Lable_RouteCount \"0\"", Part(output, "done"));
        Assert.DoesNotContain("RouteI", Part(output, "done"));   // the route's buttons go with it, the copy button stays
        Assert.Contains("btn_RouteCopy", Part(output, "done"));
        Assert.Equal(at[3], at[4]);
    }

    [Fact]
    public void U2_AUnitCopiesTheRouteOfAnotherAndTheRouteIsSorted()
    {
        // The patrol is given to Fighter1; Fighter2 then opens its route menu twice, clicks copy
        // while Fighter1's is open, and the copied route is sorted and paused while Fighter2 is
        // disabled.
        string output = Run(Named + Patrol + Click("unit Fighter1", "LeftControl") + """
            click "UI Root/GroupGUI/BtnGrpMove"
            aim "Patrols/Patrol1/Point2"
            key Mouse0
            mouse 512 700
            wait 2
            key Escape
            """ + Click("unit Fighter1") + """
            click "UI Root/UnitGUI/BtnRoute"
            frames 2
            """ + Click("unit Fighter2") + """
            click "UI Root/UnitGUI/BtnRoute"
            frames 2
            click "UI Root/SubMenu/btn_RouteCopy"
            """ + Click("unit Fighter1") + """
            frames 2
            echo --copied
            show "UI Root/SubMenu"
            show "UI Root/UnitGUI/InputName"
            show "unit Fighter2"
            wait 3
            show "unit Fighter2"
            click "UI Root/SubMenu/btn_SortByUnitLoc"
            frames 2
            echo --sorted
            show "UI Root/SubMenu"
            toggle "UI Root/SubMenu/CheckBox_isRunning"
            set "unit Fighter2" Unit isDisabled true
            toggle "UI Root/SubMenu/CheckBox_isRunning"
            wait 2
            echo --disabled
            show "UI Root/SubMenu"
            wait 3
            echo --still
            show "UI Root/SubMenu"
            """);
        // The copy's items and its repeat setting come from Fighter1's route.
        string copied = Part(output, "copied");
        Assert.Contains("CheckBox_isRepeating [x]", copied);
        // the copy button shows on the second opening of the menu; the copy has one start marker
        Assert.Contains("RouteI3 [tip \"Move  \"]", copied);
        // One start marker only: the copy does not take over the source's start marker beside its
        // own.
        Assert.Single(Regex.Matches(copied, "Start of the route"));
        Vector[] at = Places(output, "unit Fighter2");
        // Fighter2 has not moved before the copy takes effect and is shown moving 3 s later.
        Assert.Equal(new Vector(-200, 0, -45), at[0]);
        Assert.NotEqual(at[0], at[1]);
        // Sorting keeps the route's items, so RouteI3 is still there.
        Assert.Contains("RouteI3", Part(output, "sorted"));
        // a disabled unit's route waits without filling with copies of its item
        Assert.Equal(Regex.Matches(Part(output, "disabled"), "RouteI").Count, Regex.Matches(Part(output, "still"), "RouteI").Count);
    }

    [Fact]
    public void U3_AnAttackedEnemyIsShotUntilItIsDestroyedAndWeaponsFireByThemselves()
    {
        // an enemy fighter comes near Ada's fighters; Fighter1 is told to attack it
        string output = Run(Named + "set \"unit Fighter\" Transform position -150,0,-35\n" + Click("unit Fighter1") + """
            click "UI Root/UnitGUI/BtnAttack"
            aim "unit Fighter"
            key Mouse0
            mouse 512 700
            frames 10
            show
            wait 15
            echo --first
            show
            set "unit Fighter" Transform position -170,0,40
            wait 20
            echo --second
            show
            """);
        Assert.Contains("\nLaserBolt(Clone)\n", output);
        // Before the first mark the enemy is still shown at its place with its owner.
        Assert.Contains("\nunit Fighter [Fighter at (-150, 0, -35) of C.G.H.P.]", output);
        // Within 15 s the attacked fighter is gone from the listing.
        Assert.DoesNotContain("(-150, 0, -35)", Part(output, "first"));
        // the second, which nobody was told to attack, is shot by the mothership
        Assert.DoesNotContain("(-170, 0, 40)", Part(output, "second"));
        // Both of the player's fighters and the mothership at (-200, ...) are still listed, three
        // matches in all, so the fight cost the player no unit.
        Assert.Equal(3, Regex.Matches(Part(output, "second"), @"\nunit Fighter[12]? \[Fighter at [^\n]* of Ada\]").Count
            + Regex.Matches(Part(output, "second"), @"\nunit Mothership \[Mothership at \(-200").Count);
    }

    [Fact]
    public void U3_ACarrierWithoutWeaponsTakesAnAttackOrderForItsHangar()
    {
        // The mothership builds a carrier, which has no guns; its attack order still shows as a
        // manual target.
        string output = Run(Click("unit Mothership") + """
            click "UI Root/UnitGUI/btnBuildU"
            click "UI Root/SubMenu/btn_buildUCarrier"
            key Escape
            wait 40
            """ + "\n" + Named + "set \"unit Fighter\" Transform position -130,0,40\n" + Click("unit Carrier") + """
            click "UI Root/UnitGUI/BtnAttack"
            aim "unit Fighter"
            key Mouse0
            mouse 512 700
            key Escape
            """ + Click("unit Carrier") + """
            show "UI Root/UnitGUI/BtnAttack"
            """);
        // The attack button of the carrier, selected again, shows the manual target indicator.
        Assert.Contains("IndManualTarget [sprite ind_ManualTarget]", output);
    }

    [Fact]
    public void U3_HoldFireKeepsTheWeaponsQuietTheOtherModesFireAndTheBroadsideTurns()
    {
        // an enemy freighter in the mothership's range only
        string output = Run(Click("unit Mothership") + """
            set "unit Freighter" GameObject name "unit Freighter1"
            key G
            show "UI Root/UnitGUI/BtnAttack/IndAttackMode"
            set "unit Freighter" Transform position -200,0,55
            wait 4
            echo --quiet
            show
            key G
            show "UI Root/UnitGUI/BtnAttack/IndAttackMode"
            wait 4
            echo --firing
            show
            key B
            show "UI Root/UnitGUI/BtnAttack/IndBroadside"
            key B
            show "UI Root/UnitGUI/BtnAttack/IndBroadside"
            key B
            show "UI Root/UnitGUI/BtnAttack/IndBroadside"
            set "unit Fighter" GameObject name "unit Fighter1"
            """ + Click("unit Fighter1") + """
            click "UI Root/UnitGUI/BtnAttack"
            key K
            """ + Click("unit Mothership") + """
            key G
            echo --reselected
            show "UI Root/UnitGUI/BtnAttack/IndAttackMode"
            """);
        // The first G sets hold fire, and no shot or explosion is listed in the 4 s after.
        Assert.Contains("IndAttackMode [sprite ind_HoldFire]", output);
        Assert.DoesNotMatch("LaserBolt|Explosion", Part(output, "quiet"));
        // The second G moves on to hold position, and the weapons then fire.
        Assert.Contains("IndAttackMode [sprite ind_HoldPosition]", output);
        Assert.Matches("LaserBolt|Explosion", Part(output, "firing"));    // shots in flight or their hits
        // Three B presses go right, left and front in that order.
        Assert.Contains("IndBroadside [sprite ind_Broadside_R]\nIndBroadside [sprite ind_Broadside_L]\nIndBroadside [sprite ind_Broadside_F]", output);
        // a unit destroyed while its attack button waits for a target leaves no waiting button behind
        Assert.Contains("IndAttackMode [sprite ind_Follow]", Part(output, "reselected"));
    }

    [Fact]
    public void U4_AManualWeaponFiresAtThePickedTargetAndShowsItsCooldown()
    {
        // The gunship is built, the enemy fighter put near it at (-130, 0, 40), and its hand-fired
        // cannon aimed at the fighter.
        string output = Run(Gunship + Named + "set \"unit Fighter\" Transform position -130,0,40\n" + Click("unit Gunship") + """
            echo --ready
            show "UI Root/UnitGUI/btnWeapon"
            click "UI Root/UnitGUI/btnWeapon"
            aim "unit Fighter"
            key Mouse0
            mouse 512 700
            frames 2
            echo --fired
            show
            wait 1
            show "UI Root/UnitGUI/btnWeapon"
            wait 1.5
            echo --again
            show "UI Root/UnitGUI/btnWeapon"
            """);
        // Before firing, the weapon button shows no cooldown number.
        Assert.Contains("btnWeapon [tip \"Weapon (fire by hand)\"]", Part(output, "ready"));
        Assert.DoesNotContain("Lab_Cooldown", Part(output, "ready"));
        string fired = Part(output, "fired");
        Assert.Contains("\nCannonShell(Clone)\n", fired);
        // The two cooldown numbers come from the full listing 2 frames after the shot and from the
        // button 1 s later, both in the fired part; each is one digit.
        int[] cooldown = Regex.Matches(fired, "Lab_Cooldown \"([0-9])\"").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
        Assert.Equal(2, cooldown.Length);
        Assert.True(cooldown[0] > cooldown[1] && cooldown[1] > 0);    // it counts the seconds down
        // After 1.5 s more the cooldown has run out and the number is gone.
        Assert.DoesNotContain("Lab_Cooldown", Part(output, "again"));
    }

    [Fact]
    public void U5_TheShieldTakesTheHitsDrainsEnergyAndRegenerates()
    {
        // The shield is switched on, breaks down when the gunship is disabled, takes the hits of
        // the fighter moved near, regenerates once the fighter is moved far away, and is switched
        // off.
        string output = Run(Gunship + Named + Click("unit Gunship") + """
            click "UI Root/UnitGUI/btnShield"
            wait 1
            echo --on
            show "UI Root/UnitGUI"
            show "unit Gunship"
            set "unit Gunship" Unit isDisabled true
            frames 2
            echo --disabled
            show "unit Gunship"
            set "unit Gunship" Unit isDisabled false
            set "unit Fighter" Transform position -140,0,40
            wait 20
            echo --hit
            show "UI Root/UnitGUI"
            show "unit Gunship"
            set "unit Fighter" Transform position 200,0,100
            wait 25
            echo --regenerated
            show "unit Gunship"
            click "UI Root/UnitGUI/btnShield"
            wait 5
            echo --off
            show "unit Gunship"
            show "UI Root/UnitGUI/btnShield"
            """);
        // Shield and Energy read the first shield or energy value printed in the given part.
        float Shield(string part) => F(Regex.Match(part, @"ShieldPart \[shield ([0-9.]+)\]").Groups[1].Value);
        float Energy(string part) => F(Regex.Match(part, @"BarEnergy \[slider ([0-9.]+)\]").Groups[1].Value);
        Assert.Contains("btnShield [tip \"Shield\"]\n    BG [sprite btn_Shield]", output);
        Assert.Contains("ShieldPart", Part(output, "on"));
        Assert.DoesNotContain("ShieldPart", Part(output, "disabled"));     // a disabled unit's shield breaks down
        string hit = Part(output, "hit");
        // Health is still full while the shield value has fallen below 0.95 and the energy bar by
        // more than 0.02.
        Assert.Contains("BarHealth [slider 1.00]", hit);                 // the shield took the hits
        Assert.True(Shield(hit) < 0.95f);                                // and is weaker
        Assert.True(Energy(hit) < Energy(Part(output, "on")) - 0.02f);
        // After 25 s out of fire the shield is back at 1.
        Assert.Equal(1f, Shield(Part(output, "regenerated")));
        Assert.DoesNotContain("ShieldPart", Part(output, "off"));
        // When switched off, the shield part goes and the button shows its off sprite.
        Assert.Contains("BG [sprite btn_ShieldOff]", Part(output, "off"));
    }

    [Fact]
    public void U6_AFreighterTowsAUnitAlongAndReleasesIt()
    {
        // The fighter is put near the freighter; the freighter takes it in tow, flies to the
        // asteroid, releases it and flies on to the mothership.
        string output = Run("set \"unit Fighter\" Transform position -170,0,-15\n" + Click("unit Freighter", "LeftControl") + """
            click "UI Root/GroupGUI/btn_unit_0"
            click "UI Root/UnitGUI/btnTow"
            aim "unit Fighter"
            key Mouse0
            mouse 512 700
            show "UI Root/UnitGUI/btnTow"
            wait 10
            click "UI Root/GroupGUI/BtnGrpMove"
            aim "Map/Asteroids/Asteroid_01_3"
            key Mouse0
            mouse 512 700
            wait 30
            show "unit Freighter"
            show "unit Fighter"
            click "UI Root/UnitGUI/btnTow"
            key Mouse0
            frames 2
            show "UI Root/UnitGUI/btnTow"
            click "UI Root/GroupGUI/BtnGrpMove"
            aim "unit Mothership"
            key Mouse0
            mouse 512 700
            wait 10
            show "unit Freighter"
            show "unit Fighter"
            """);
        // While towing, the tow button shows the release sprite.
        Assert.Contains("btnTow [tip \"Tow\"]\n  BG [sprite btn_TowRelease]", output);
        Vector[] freighter = Places(output, "unit Freighter"), fighter = Places(output, "unit Fighter");
        // The freighter ends 10 to 20 units from the asteroid's centre at (-150, 0, -120).
        Assert.InRange(freighter[0].To(new Vector(-150, 0, -120)), 10, 20);    // it flew to the asteroid
        Assert.InRange(fighter[0].To(freighter[0]), 4, 6);                     // with the fighter in tow behind it
        Assert.Contains("btnTow [tip \"Tow\"]\n  BG [sprite btn_Tow]", output);
        // After release the freighter moves on more than 20 units, while the fighter stays where
        // it was dropped.
        Assert.True(freighter[1].To(freighter[0]) > 20);                       // released: the freighter leaves it
        Assert.Equal(fighter[0], fighter[1]);
    }

    [Fact]
    public void U6_AFreighterTowsAnAsteroid()
    {
        // The freighter takes the asteroid in tow and then flies to the mothership at (-200, 0,
        // 0).
        string output = Run(Click("unit Freighter", "LeftControl") + """
            click "UI Root/GroupGUI/btn_unit_0"
            click "UI Root/UnitGUI/btnTow"
            aim "Map/Asteroids/Asteroid_01_3"
            key Mouse0
            mouse 512 700
            wait 20
            click "UI Root/GroupGUI/BtnGrpMove"
            aim "unit Mothership"
            key Mouse0
            mouse 512 700
            wait 30
            show "unit Freighter"
            show "Map/Asteroids/Asteroid_01_3"
            """);
        Vector freighter = Places(output, "unit Freighter")[0];
        Vector asteroid = Places(output, "Asteroid_01_3")[0];
        Assert.InRange(freighter.To(new Vector(-200, 0, 0)), 10, 20);
        // The asteroid stays 11 to 15 units from the freighter, so it came along.
        Assert.InRange(asteroid.To(freighter), 11, 15);
    }

    [Fact]
    public void U7_AGroupStopsKeepsItsFormationAndAttacksTogether()
    {
        // The group is moved, stopped on the way, moved in a wall formation to the freighter,
        // moved again and stopped, and then made to attack an enemy fighter.
        string output = Run(Click("unit Fighter", "LeftAlt") + Named + """
            click "UI Root/GroupGUI/BtnGrpMove"
            aim "Map/Asteroids/Asteroid_01_1"
            key Mouse0
            mouse 512 700
            wait 6
            click "UI Root/GroupGUI/BtnGrpStopAll"
            frames 2
            show "unit Fighter1"
            wait 2
            show "unit Fighter1"
            set "unit Freighter" Transform position -120,0,-40
            select "UI Root/GroupGUI/PopupFormation" wall
            click "UI Root/GroupGUI/BtnGrpMove"
            aim "unit Freighter"
            key Mouse0
            mouse 512 700
            wait 30
            show "unit Fighter1"
            show "unit Fighter2"
            click "UI Root/GroupGUI/BtnGrpMove"
            aim "Map/Asteroids/Asteroid_01_1"
            key Mouse0
            mouse 512 700
            wait 4
            click "UI Root/GroupGUI/BtnGrpStopAll"
            frames 2
            show "unit Fighter1"
            show "unit Fighter2"
            wait 12
            show "unit Fighter1"
            show "unit Fighter2"
            set "unit Fighter" Transform position -100,0,-60
            click "UI Root/GroupGUI/BtnGrpAttack"
            aim "unit Fighter"
            key Mouse0
            mouse 512 700
            frames 10
            show
            wait 15
            echo --attacked
            show
            """);
        Vector[] one = Places(output, "unit Fighter1"), two = Places(output, "unit Fighter2");
        // one[0] and one[1], 2 s apart, are on the way, not at the start; one[2] and two[0] lie
        // beside the freighter, 24 units apart in z.
        Assert.NotEqual(new Vector(-200, 0, -30), one[0]);
        Assert.Equal(one[0], one[1]);                            // stopped on the way
        // in a wall beside the freighter
        Assert.Equal(new Vector(-126, 3, -55), one[2]);
        Assert.Equal(new Vector(-126, 3, -31), two[0]);
        // stopped on the way in the wall too: the group's centre stays
        Vector Centre(Vector a, Vector b) => new((a.X + b.X) / 2, (a.Y + b.Y) / 2, (a.Z + b.Z) / 2);
        // The centre of the two fighters moves by at most 15 units in the 12 s after the stop.
        Assert.InRange(Centre(one[4], two[2]).To(Centre(one[3], two[1])), 0, 15);
        Assert.Contains("\nLaserBolt(Clone)\n", output);
        // The enemy fighter put at (-100, 0, -60) has been destroyed by the group.
        Assert.DoesNotContain("(-100, 0, -60)", Part(output, "attacked"));
    }

    [Fact]
    public void U8_EnemiesAreSeenOnlyWhileAScannerSeesThemAndLeaveShadows()
    {
        // The enemy freighter sits far away at (200, 0, 15); Fighter1 is moved near it to see it,
        // moved back, and moved near again.
        string output = Run(Named + """
            set "unit Freighter" GameObject name "unit Freighter1"
            echo --far
            show "unit Freighter"
            """ + Click("unit Fighter2") + """
            click "UI Root/UnitGUI/BtnAttack"
            aim "unit Freighter"
            key Mouse0
            mouse 512 700
            wait 2
            show "unit Fighter2"
            set "unit Fighter1" Transform position 140,0,-10
            wait 1
            echo --seen
            show "unit Freighter"
            set "unit Fighter1" Transform position -200,0,-30
            wait 2
            echo --gone
            show "unit Freighter"
            show
            set "unit Fighter1" Transform position 140,0,-10
            wait 1
            echo --again
            show
            """);
        // Without a scanner near it the freighter is listed with its scanner target in the fog.
        Assert.Contains("unit Freighter [Freighter at (200, 0, 15) of C.G.H.P.]\n  ScannerTarget [in the fog]", Part(output, "far"));
        Assert.Equal(new Vector(-200, 0, -45), Places(output, "unit Fighter2")[0]);   // no attack on what nobody sees
        Assert.DoesNotContain("[in the fog]", Part(output, "seen"));
        Assert.Contains("unit Freighter [Freighter at (200, 0, 15) of C.G.H.P.]\n  ScannerTarget [in the fog]", Part(output, "gone"));
        // Once no scanner sees it, a shadow stays at the freighter's last seen place.
        Assert.Contains("\nUnitShadow(Clone) [at (200, 0, 15)]", Part(output, "gone"));
        Assert.DoesNotContain("UnitShadow", Part(output, "again"));   // a scanner saw the place again
    }
}
