// The jobs T1-T3 (JOBS.md): scripts a scene author attaches, put on objects with the host's spawn, add and set.
public class AttachedScriptTests
{
    /// <summary>
    /// Runs the commands in the given host and fails the test if the output holds "rror" anywhere,
    /// so both "Error" and "error" count, since the first letter is left out; the output is
    /// returned for the test's own checks.
    /// </summary>
    static string Run(HostRun host, string commands)
    {
        string output = host.Run(commands);
        Assert.DoesNotContain("rror", output);
        return output;
    }

    [Fact]
    public void TestSaveLoadSavesWithMAndLoadsWithL()
    {
        // The host is disposed when the test ends; the save folder is made before the run so that
        // the save written by key M has a place to go.
        using var host = new HostRun();
        Directory.CreateDirectory(Path.Combine(host.Dir, "Savegames"));   // beside the data folder, as in the repo
        // The values are set, saved with M, then overwritten with other values before L; only a
        // working load can bring back 7.5, 9 and true for the final show.
        string output = Run(host, """
            spawn Saver
            add Saver TestSaveLoad
            set Saver TestSaveLoad score 7.5
            set Saver TestSaveLoad levelReached 9
            set Saver TestSaveLoad foundGem1 true
            key M
            set Saver TestSaveLoad score 1
            set Saver TestSaveLoad levelReached 1
            set Saver TestSaveLoad foundGem1 false
            key L
            show Saver
            """);
        // The four lines must come in this order with nothing between them, so the save has
        // finished before the load starts.
        Assert.Contains("Saving\nDone\nLoading\nDone\n", output);
        // The save file lands in Savegames under the host's folder, not in the data folder.
        Assert.True(File.Exists(Path.Combine(host.Dir, "Savegames", "Test.sav")));
        // The closing bracket ties the match to the end of the show line, and "True" is how a bool
        // prints, so this checks the loaded values and not the overwritten 1, 1, false.
        Assert.Contains("score 7.5, levelReached 9, foundGem1 True]", output);
    }

    [Fact]
    public void TestInertMovementFliesToItsTargetAndStops()
    {
        // The ship flies without gravity toward a target 60 units ahead; it is then sent to a far
        // target at 558 to see it cruise, brake and stop.
        using var host = new HostRun();
        string output = Run(host, """
            spawn Target
            set Target Transform position 0,0,60
            spawn Ship
            add Ship MeshRenderer
            set Ship MeshRenderer material Default-Diffuse
            add Ship Rigidbody
            set Ship Rigidbody useGravity false
            add Ship TestInertMovement
            set Ship TestInertMovement targetPosition Target
            wait 2
            show Ship
            wait 15
            show Ship
            set Target Transform position 0,0,558
            wait 20
            show Ship
            wait 20
            show Ship
            wait 10
            show Ship
            """);
        // After 2 s the ship is still speeding up at 3.9 units per second; after 15 s more it
        // holds short of the target at 58.2.
        Assert.Contains("Ship [at (0.0, 0.0, 3.9) turn (-0, 0, 0) speed 3.9, targetPosition Target, targetOrientation (0.0, 0.0, 1.0), mvtStatus Accelerate]", output);
        Assert.Contains("Ship [at (0.0, 0.0, 58.2) turn (-0, 0, 0) speed 0.0, targetPosition Target, targetOrientation (0.0, 0.0, 1.0), mvtStatus HoldPosition]", output);
        // a far target: it cruises at full speed turned round, brakes and stops
        Assert.Contains("turn (-0, 180, 0) speed 15.0, targetPosition Target, targetOrientation (0.0, 0.0, 1.0), mvtStatus Move]", output);
        // Just before stopping, the ship flies turned round (180) at 1.4 and slows down; it then
        // turns back to face forward and holds at 556.2.
        Assert.Contains("Ship [at (0.0, 0.0, 555.1) turn (-0, 180, 0) speed 1.4, targetPosition Target, targetOrientation (0.0, 0.0, 1.0), mvtStatus Stopping]", output);
        Assert.Contains("Ship [at (0.0, 0.0, 556.2) turn (-0, 0, 0) speed 0.0, targetPosition Target, targetOrientation (0.0, 0.0, 1.0), mvtStatus HoldPosition]", output);
    }

    [Fact]
    public void LookAtTurnsClickLoadsSceneAndCameraRendersWireframe()
    {
        // The turret at the origin looks at a target at (10, 0, 10); equal x and z give a turn of
        // 45 degrees about y.
        using var host = new HostRun();
        string output = Run(host, """
            spawn Target
            set Target Transform position 10,0,10
            spawn Turret
            add Turret LookAt
            set Turret LookAt target Target
            frames 1
            show Turret
            spawn Cam
            add Cam Camera
            set Cam GameObject tag MainCamera
            set Cam Transform position 0,0,-10
            add Cam RenderAsWireframe
            spawn Cam2
            add Cam2 Camera
            set Cam2 Camera depth 1
            spawn Button
            add Button BoxCollider
            add Button LoadSceneOnClick
            set Button LoadSceneOnClick LevelToLoad InGameMapview
            frames 1
            show Cam
            show Cam2
            aim Button
            click Button
            show
            """);
        // A single frame is enough for LookAt to turn the turret.
        Assert.Contains("Turret [at (0.0, 0.0, 0.0) turn (-0, 45, 0), target Target]", output);
        Assert.Contains("Cam [at (0.0, 0.0, -10.0) turn (-0, 0, 0) wireframe]", output);   // wireframe for its render
        Assert.Contains("Cam2 [at (0.0, 0.0, 0.0) turn (-0, 0, 0)]", output);             // and off after it
        // The screen listing is the part of the output from the Cam2 line on; after the click has
        // loaded InGameMapview it holds CamRig and no Button any more, so the scene was replaced.
        string screen = output.Substring(output.IndexOf("Cam2 ["));
        Assert.Contains("CamRig", screen);
        Assert.DoesNotContain("Button [", screen);
    }
}
