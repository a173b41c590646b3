using System;
using UnityEngine;

/// <summary>
/// Select a target (on the level) and send them back to another script.
/// If the right mouse button (ESC) was used, the script will stop.
/// </summary>
public class UISelectTarget : MonoBehaviour
{
    /// <summary>
    /// Values are bit flags and may be combined. For example, ownUnit | asteroid is 5.
    /// </summary>
    [Flags]
    public enum ValidTarget { ownUnit = 1, enemyUnit = 2, asteroid = 4, patrolePoint = 8 }

    private enum Status { idle, operating, disabled }

    [SerializeField]
    ValidTarget validTarget;
    [SerializeField]
    GameObject callbackTarget;
    [SerializeField]
    string callbackFunctionName;
    [SerializeField]
    string callbackFunctionNameStop;

    private int localEscLevel;
    private Status status;

    private UIMouseCursor.Mode mousecursor = UIMouseCursor.Mode.standart;


    public ValidTarget ValidTargets
    {
        get { return validTarget; }
        set { validTarget = value; }
    }
    public GameObject CallbackTarget
    {
        get { return callbackTarget; }
        set { callbackTarget = value; }
    }
    public string CallbackFunctionName
    {
        get { return callbackFunctionName; }
        set { callbackFunctionName = value; }
    }
    public string CallbackFunctionNameStop
    {
        get { return callbackFunctionNameStop; }
        set { callbackFunctionNameStop = value; }
    }
    public bool Active
    {
        // Both idle and operating count as active. Setting true always resets to idle, which ends
        // a running selection without calling Stop.
        get { return (status == Status.disabled ? false : true); }
        set { status = value ? Status.idle : Status.disabled; }
    }


    private void Start()
    {
    }

    private void Update()
    {
        if (status != Status.operating)
        {
            return;
        }

        // Reaching the ESC level ends the selection, including the stop callback, before any click
        // is read.
        if (LevelEngine.EscLevelReached(localEscLevel) == true)
        {
            Stop();
            return;
        }

        // test if Input is hooked the LevelEngine or the Input class.
        if (KeyCombinationsHandler.Check("SelectTarget", KeyCombination.WhenEvent.OnPress) == false)
        {
            // All other raycasting takes place.
            return;
        }          
        // This is called on every press of the select key, whether or not the ray then hits a
        // valid target.
        LevelEngine.IgnoreInputs();

        // The ray ignores layer 10 (mask ~(1 << 10)) and reaches at most 1000 units.
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;

        // all layers except layer 10
        if (!Physics.Raycast(ray, out hit, 1000.0f, ~(1 << 10)))
        {
            // all other raycasting takes place.
            return;
        }

        // Checks run as own unit, enemy unit, asteroid, then patrol point. The first match allowed
        // by validTarget is sent and ends the selection.
        GameObject target = hit.collider.gameObject;

        // own unit got hit
        if (target.tag == "Unit" && (validTarget & ValidTarget.ownUnit) == ValidTarget.ownUnit)
        {
            // check if the unit own the same player
            Unit targetUnit = target.GetComponent<Unit>();
            // A "Unit" owned by another player falls through to the enemy check below.
            if (NetworkMaster.LocalPlayer.Equals(targetUnit.Owner))
            {
                LevelEngine.IgnoreInputs();  // one night stand with the LevelEngine ending
                SendTarget(targetUnit);
                Stop();
                return;
            }
        }

        // Enemy unit got hit and the opponent spotted the unit
        if (target.tag == "Unit" || target.tag == "CaUnit")
        {
            // Enemy units count only if the local player is their enemy and can currently see
            // them.
            if ((validTarget & ValidTarget.enemyUnit) == ValidTarget.enemyUnit)
            {
                Unit targetUnit = target.GetComponent<Unit>();
                // check if the opponent spotted the unit
                if (NetworkMaster.LocalPlayer.IsEnemyOf(targetUnit.Owner)
                    && targetUnit.IsVisibleFor(NetworkMaster.LocalPlayer, true))
                {
                    LevelEngine.IgnoreInputs();  // one night stand with the LevelEngine ending
                    SendTarget(targetUnit);
                    Stop();
                    return;
                }
            }
        }

        // Asteroid or MissionObject got hit
        if (target.tag == "Asteroid" || target.tag == "MissionObject")
        {
            // MissionObject targets are accepted under the asteroid flag.
            if ((validTarget & ValidTarget.asteroid) == ValidTarget.asteroid)
            {
                LevelEngine.IgnoreInputs();  // one night stand with the LevelEngine ending
                SendTarget(target.GetComponent<GamePiece>());
                Stop();
                return;
            }
        }
        
        // PatrolPoint got hit
        if (target.tag == "PatrolTarget")
        {
            if ((validTarget & ValidTarget.patrolePoint) == ValidTarget.patrolePoint)
            {
                LevelEngine.IgnoreInputs();  // one night stand with the LevelEngine ending
                SendTarget(target.GetComponent<MovementTarget>());
                Stop();
                return;
            }
        }
    }

    public void Init(ValidTarget validTarget, GameObject callbackTarget, string callbackFunctionName)
    {
        this.validTarget = validTarget;
        this.callbackTarget = callbackTarget;
        this.callbackFunctionName = callbackFunctionName;

        // Only these exact flag combinations pick a cursor. Any other combination keeps the
        // previous value, which starts as standart.
        if (validTarget == ValidTarget.ownUnit)
        {
            mousecursor = UIMouseCursor.Mode.selectUnit;
        }
        else if (validTarget == ValidTarget.asteroid)
        {
            mousecursor = UIMouseCursor.Mode.selectAsteroid;
        }
        else if (validTarget == (ValidTarget.ownUnit | ValidTarget.asteroid))
        {
            mousecursor = UIMouseCursor.Mode.selectUnitAsteroid;
        }
        else if (validTarget == (ValidTarget.ownUnit | ValidTarget.asteroid | ValidTarget.patrolePoint))
        {
            mousecursor = UIMouseCursor.Mode.selectUnitAsteroidPatrole;
        }
        else if (validTarget == ValidTarget.enemyUnit)
        {
            mousecursor = UIMouseCursor.Mode.selectEnemyUnit;
        }
        else if (validTarget == (ValidTarget.ownUnit | ValidTarget.enemyUnit | ValidTarget.asteroid))
        {
            mousecursor = UIMouseCursor.Mode.selectUnitAsteroidEUnit;
        }
    }

    private void OnPress(bool isPressed)
    {
        // ignore OnPress called in the wrong stage
        if (isPressed == false) { return; }

        GetTarget();
    }

    public void GetTarget()
    {
        if (Active == false) { return; }

        UIMouseCursor.Set(mousecursor);
        // The ESC level is raised only once per selection. A repeated call while operating reuses
        // it.
        if (localEscLevel == 0)
        {
            localEscLevel = LevelEngine.EscLevelUp();
        }

        status = Status.operating;
    }

    private void SendTarget(GamePiece target)
    {
        callbackTarget.SendMessage(callbackFunctionName, target, SendMessageOptions.DontRequireReceiver);
    }

    private void Stop()
    {
        // Stop also runs after every delivered target, so the callback receives the stop message
        // right after the target message.
        UIMouseCursor.Set(UIMouseCursor.Mode.standart);
        // ESC pressed:
        // stop using the script
        localEscLevel = 0;
        status = Status.idle;

        // inform callbackTarget that process is ended (esc key)
        callbackTarget.SendMessage(callbackFunctionNameStop, SendMessageOptions.DontRequireReceiver);
    }
}
