using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A game_piece with local domination-value tracking and mission status tracking capability. 
/// This MUST have a networkView
/// </summary>
public class MissionObject : GamePiece
{
    /// <summary>
    /// The maximum scan radius for this object.
    /// </summary>
    public float ScanRadius
    {
        get
        {
            return scanRadius;
        }
        set
        {
            //if val(0) do not scan burdens
            //else clamp between [radius, maxScanRadius]
            if (value == 0)
            {
                scanRadius = 0;
            }
            else
            {
                // Example with radius 5 and the default maxScanRadius 200: 3 becomes 5 and 250
                // becomes 200.
                scanRadius = Mathf.Clamp(value, radius, maxScanRadius);
            }
            MarkIndRadius = scanRadius;
        }
    }
    [SerializeField]
    private float scanRadius;
    [SerializeField]
    private float maxScanRadius = 200;
    [SerializeField]
    private Material scanRadiusIndicatorMat;

    [SerializeField]
    private bool keepOrientation;

    public bool KeepOrientation
    {
        get
        {
            return keepOrientation;
        }
    }

    /// <summary>
    /// This MissionObject's snapGroup. This will only obey to circular chains of 
    /// missionObjects with the same snapGroup as well.
    /// </summary>
    public int SnapGroup
    {
        get
        {
            return snapGroup;
        }
    }
    [SerializeField]
    private int snapGroup;
    [SerializeField]
    private bool snapGroupRoot;
    [SerializeField]
    private float snapSpeed = 3;
    /// <summary>
    /// While a target is not null, this object will snap onto the target.
    /// </summary>
    private MissionObject snapTarget;
    /// <summary>
    /// The parent transform after start, to return to when snapTarget is discarded.
    /// </summary>
    private Transform originalParent;

    private List<GamePiece> gamePiecesWithin;
    /// <summary>
    /// An array of this missionObject's moverride internal PLAYER_TEAM_KEYS.
    /// </summary>
    private int[] playerTeamKeys;

    /// <summary>
    /// If true, the domination of disarranged teams will
    /// decrease up to a number of zero.
    /// </summary>
    public bool shrinkingDomination;
    private Dictionary<int, int> teamDomination;
    private Dictionary<int, int> teamUnitCount;

    /// <summary>
    /// Gets the domination value of a given playerTeamKey (array within, not players.team)
    /// </summary>
    /// <param name="playerTeamKey"></param>
    /// <returns></returns>
    public int GetDominationOf(int playerTeamKey)
    {
        if (teamDomination == null)
        {
            return 0;
        }
        if (teamDomination.ContainsKey(playerTeamKey))
        {
            return teamDomination[playerTeamKey];
        }
        else
        {
            return 0;
        }
    }
    /// <summary>
    /// The maximum number that can be counted towards the domination of a teamKeys.
    /// </summary>
    public int DominationCap
    {
        get
        {
            return dominationCap;
        }
        set
        {
            // Clamped to 0..1000. Leading teams gain 1 per UpdateStatus call until they reach it.
            dominationCap = Mathf.Clamp(value, 0, 1000);
        }
    }
    private int dominationCap = 100;

    [HideInInspector]
    public string localizedName = string.Empty; //has to be localized by a worker
    [HideInInspector]
    public string key = string.Empty;


    public GamePiece.FoWModes FoWMode
    {
        get
        {
            return base.FoWMode;
        }
        // Visibility is reinitialized only once an owner exists. Start assigns one and initializes
        // visibility itself.
        set
        {
            fowMode = value;
            if (owner != null)
            {
                fowSubject.InitVisibility();
            }
        }
    }

    void Start()
    {
        tag = "MissionObject";

        //mission objects shall always belong to the environment and cannot change owner
        owner = NetworkMaster.EnviromentPlayer;

        MarkIndRadius = scanRadius;
        fowSubject.InitVisibility();

        gamePiecesWithin = new List<GamePiece>();

        //init with registered playerTeamKeys
        teamDomination = new Dictionary<int, int>();
        teamUnitCount = new Dictionary<int, int>();
        if (NetworkMaster.Instance)
        {
            // Only team keys known at Start are tracked. UpdateStatus and ShowTooltip index these
            // dictionaries directly, so every unit's team key must be among them.
            playerTeamKeys = NetworkMaster.Instance.GetAllTeamKeys(false);
            for (int i = 0; i < playerTeamKeys.Length; i++)
            {
                // A duplicate team key is added only once.
                if (!teamDomination.ContainsKey(playerTeamKeys[i]))
                {
                    teamDomination.Add(playerTeamKeys[i], 0);
                    teamUnitCount.Add(playerTeamKeys[i], 0);
                }
            }
        }
        else
        {
            playerTeamKeys = new int[0];
        }
    }

    void Update()
    {
        // Orientation and snapping run only where the owner is handled locally. Other peers follow
        // the MountOnto RPC.
        if (owner.IsHandledByLocalClient())
        {
            // rotate
            if (keepOrientation && !isTowed)
            {
                if (transform.rotation != Quaternion.identity)
                {
                    transform.rotation = Quaternion.identity;
                }
            }

            HandleSnapping();
        }
    }
    
    private void HandleSnapping()
    {
        if (snapTarget != null)
        {
            // Snapping pauses while the parent differs from originalParent, which is also the case
            // once mounted.
            if (transform.parent == originalParent) //dont move while towed
            {
                Vector3 dir = snapTarget.transform.position - transform.position;
                float sqrDist = dir.sqrMagnitude;
                bool allreadySnapped = true;
                float snapStep = snapSpeed * Time.deltaTime;
                
                // Moves at most snapSpeed units per second; for example, 3 at 60 frames per second
                // is 0.05 per frame. A target beyond scanRadius is abandoned.
                if (sqrDist > snapStep * snapStep)
                {
                    if (sqrDist > scanRadius * scanRadius)
                    {
                        snapTarget = null;
                        return;
                    }
                    transform.position += dir.normalized * snapStep;
                    allreadySnapped = false;
                }

                // Turns at twice snapSpeed, in degrees per second, until within 0.5 degrees.
                if (Quaternion.Angle(transform.rotation, snapTarget.transform.rotation) > 0.5f)
                {
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, snapTarget.transform.rotation, snapSpeed * Time.deltaTime * 2f);
                    allreadySnapped = false;
                }

                if (allreadySnapped)
                {
                    // Exact final placement, then every peer mounts it, buffered for later
                    // joiners. Afterwards the parent check above stops further snapping.
                    transform.position = snapTarget.transform.position;
                    transform.rotation = snapTarget.transform.rotation;
                    networkView.RPC("MountOnto", RPCMode.AllBuffered, snapTarget.networkView.viewID);
                }
            }
        }
    }

    /// <summary>
    /// returns all GamePieces found within the scanRadius
    /// </summary>
    /// <returns></returns>
    public GamePiece[] UpdateStatus()
    {
        // Inactive objects report nothing and leave domination unchanged.
        if (!gameObject.activeSelf)
        {
            //return an empty array while not active (meaning while playing a game)
            return new GamePiece[0];
        }

        // This also covers scanRadius 0 when radius is positive: no scan, and counts and
        // domination stay as they were.
        if (scanRadius < radius)
        {
            return new GamePiece[0];
        }

        //reset all team unit counts
        for (int i = 0; i < playerTeamKeys.Length; i++)
        {
            // Unit counts are rebuilt on every tick, while domination carries over between ticks.
            teamUnitCount[playerTeamKeys[i]] = 0;
        }

        //clear all sleeping pieces
        gamePiecesWithin.Clear();

        Collider[] colls = Physics.OverlapSphere(transform.position, scanRadius);
        for (int i = 0; i < colls.Length; i++)
        {
            // Colliders without a GamePiece are ignored.
            GamePiece curGP = colls[i].GetComponent<GamePiece>();
            if (curGP != null)
            {
                //cache discovered game_piece
                gamePiecesWithin.Add(curGP);

                // Only Units count towards domination; other pieces are still listed.
                if (curGP is Unit)
                {
                    teamUnitCount[curGP.Owner.TeamKey()]++;
                }

                //check for nearby chained MissionObjects and keep this one for syncing
                if (snapGroup != 0 && !snapGroupRoot && 
                    snapTarget == null && //allready snapped dont check again
                    owner.IsHandledByLocalClient() && //only to take in account, local player's missionObjects will get linked but not the trees of other players
                    colls[i].transform != transform && //prevent collision with self
                    colls[i].transform.parent != transform) //prevent collision with Childs
                {
                    MissionObject nearMissionObject = curGP as MissionObject;
                    if (nearMissionObject != null && 
                        nearMissionObject.snapGroup == snapGroup //to join, the snapgroups must be same
                        && NoCircleSnapping(nearMissionObject))
                    {
                        //default: if the parent transform is not saved yet, save it
                        if (originalParent == null)
                        {
                            // Remembered before the first snap so Unmount can restore it.
                            originalParent = transform.transform.parent;
                        }
                        snapTarget = nearMissionObject;
                    }
                }
            }
        }

        //update this missionobject's team-domination-ratio

        int unitsOfWinningTeam = 0; //0 while no unit at all exists
        //calculate the maximum number of units, of one team
        for (int i = 0; i < playerTeamKeys.Length; i++)
        {
            if (teamUnitCount[playerTeamKeys[i]] > unitsOfWinningTeam)
            {
                unitsOfWinningTeam = teamUnitCount[playerTeamKeys[i]];
            }
        }

        //if we got some winners here
        if (unitsOfWinningTeam != 0)
        {
            // Example: counts A=3, B=3, C=1 give a maximum of 3. A and B each gain 1 up to
            // dominationCap; C loses 1, down to 0, only with shrinkingDomination.
            for (int i = 0; i < playerTeamKeys.Length; i++)
            {
                if (teamUnitCount[playerTeamKeys[i]] == unitsOfWinningTeam)
                {
                    //if we are the leading team(s), increase the teams domination value up to the dominationCap
                    if (teamDomination[playerTeamKeys[i]] < dominationCap)
                    {
                        teamDomination[playerTeamKeys[i]]++;
                    }
                }
                else if (shrinkingDomination)
                {
                    //if anybody else, decrease the teams domination value up to zero
                    if (teamDomination[playerTeamKeys[i]] > 0)
                    {
                        teamDomination[playerTeamKeys[i]]--;
                    }
                }
            }
        }

        // Returns a copy; the cached list is reused on the next tick.
        return gamePiecesWithin.ToArray();
    }

    /// <summary>
    /// Gets the game pieces within.
    /// </summary>
    /// <value>The game pieces within.</value>
    public GamePiece[] GamePiecesWithin
    {
        get
        {
            //return an empty array for non active (meaning while waiting for the game) missionObjects
            return gameObject.activeSelf ? gamePiecesWithin.ToArray() : new GamePiece[0];
        }
    }


    void OnMouseEnter()
    {
        // The tooltip appears after one second of hovering, and leaving cancels it.
        Invoke("ShowTooltip", 1);

        if (scanRadiusIndicatorMat != null)
        {
            ShowMarkInd(scanRadiusIndicatorMat);
        }
    }

    void OnMouseExit()
    {
        CancelInvoke("ShowTooltip");
        HideMarkInd();
    }

    private void ShowTooltip()
    {
        if (NetworkMaster.LocalPlayer == null || Localization.instance == null)
        {
            return;
        }
        string templaterInput = "|";
        //get all participants and print something nice
        AFPlayer[] allPlayer = NetworkMaster.Instance.GetAllPlayer();
        for (int i = 0; i < allPlayer.Length; i++)
        {
            if (!allPlayer[i].IsEnviroment())
            {
                templaterInput += ToolTip.Parse("IGMOTTD|" + (allPlayer[i].TeamID == 0 ? " " : allPlayer[i].TeamID.ToString())
                    + "|" + allPlayer[i].PlayerName
                    + "|" + teamDomination[allPlayer[i].TeamKey()].ToString(), Localization.instance);
            }
        }

        // Shows the camera distance with up to two decimals.
        string tooltip = ToolTip.Parse("IGMOTT|" + localizedName + "|" + (Camera.main.transform.position - transform.position).magnitude.ToString("#.##") + "|" +
            dominationCap.ToString() + templaterInput, Localization.instance);
        UITooltip.ShowText(tooltip);
    }

    /// <summary>
    /// return false, if we find a circular snapping connection while iterating
    /// snapTargets
    /// </summary>
    /// <param name="missionObject"></param>
    /// <returns></returns>
    private bool NoCircleSnapping(MissionObject missionObject)
    {
        // Follows the snapTarget chain from the candidate. Reaching this object again would close
        // a loop.
        if (this == missionObject)
        {
            return false;
        }
        else
        {
            MissionObject iter = null;
            while ((iter = missionObject.snapTarget) != null)
            {
                missionObject = iter;
                if (iter == this)
                {
                    return false;
                }
            }
            return true;
        }
    }

    #region local methods
    [RPC]
    private void MountOnto(NetworkViewID parentNetViewId)
    {
        if (snapGroupRoot)
        {
            //dont move root objects please
            return;
        }

        //save original parent if its neccesarry. this should only happen once.
        if (originalParent == null)
        {
            originalParent = transform.parent;
        }

        Transform newParent = NetworkView.Find(parentNetViewId).transform;
        // Skips when the new parent is already this object's child, which would make each the
        // parent of the other.
        if (transform == newParent.parent)
        {
            //if we are allready mounted down
            return;
        }

        transform.parent = newParent;
        if (particleSystem != null)
        {
            particleSystem.Stop();
        }
        IsTowed = true;
    }

    [RPC]
    private void Unmount()
    {
        // Clearing originalParent lets the next mount or snap record the parent again.
        transform.parent = originalParent;
        originalParent = null;
        snapTarget = null;
        if (particleSystem != null)
        {
            particleSystem.Play();
        }
        IsTowed = false;
    }
    #endregion
}
