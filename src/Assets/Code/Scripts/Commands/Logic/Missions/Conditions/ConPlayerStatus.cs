/*
 * Checks whether some other player in the session has reached a given end state, either dead or
 * won, judged relative to the player passed in. The constructor fixes the pair (pStatus, mode),
 * and Check, Status and StatusString all branch on that same pair to pick one of six private scans
 * over NetworkMaster.Instance.GetAllPlayer(). Each scan returns true at the first player that
 * matches. With no NetworkMaster instance, the three public methods return early: false, a single
 * 0, or only the name key.
 */
using System;

/// <summary>
/// The Player wins/loses if any other player (team) wins.
/// </summary>
public class ConPlayerStatus : Condition
{

    /// <summary>
    /// Selects which players count: ownTeamMember means players for whom IsEnemyOf(player) is
    /// false, otherTeamMember means enemies, and other means any player that is not Equal to the
    /// checked player, whatever its team.
    /// </summary>
    public enum Mode
    {
        ownTeamMember, other, otherTeamMember
    };
    
    //If a player has any other status than dead, 
    //the player is considered to have won.
	AFPlayer.Status pStatus = AFPlayer.Status.dead;
	Mode mode;

	public ConPlayerStatus(Mode mode, AFPlayer.Status pStatus)
		: base()
	{
        nameLocKey = "MCon-PLStatus";
		// Only dead and won are kept, and any other status becomes dead, so the else branches
		// below always stand for the won case.
		if (pStatus == AFPlayer.Status.dead
			|| pStatus == AFPlayer.Status.won)
		{
			this.pStatus = pStatus;
		}
		else
		{
			this.pStatus = AFPlayer.Status.dead;
		}
		this.mode = mode;
	}

	public override bool Check(AFPlayer player)
	{
		// Without a network master there is no player list, so the condition counts as not met.
		if (NetworkMaster.Instance == null) return false;

		if (pStatus == AFPlayer.Status.dead)
		{
			switch (mode)
			{
				case Mode.ownTeamMember:
					return CheckOwnTeamMemberLost(player);
				case Mode.other:
					return CheckOtherPlayerLost(player);
				case Mode.otherTeamMember:
					return CheckOtherTeamMemberLost(player);
				// A mode outside the three known values reaches the final return false.
				default:
					break;
			}
		}
		else
		{
			switch (mode)
			{
				case Mode.ownTeamMember:
					return CheckOwnTeamMemberWon(player);
				case Mode.other:
					return CheckOtherPlayerWon(player);
				case Mode.otherTeamMember:
					return CheckOtherTeamMemberWon(player);
			}
		}
		return false;
	}

	/// <summary>
	/// Returns true as soon as any player with status won is not an enemy of player; an empty
	/// player list gives false.
	/// </summary>
	private bool CheckOwnTeamMemberWon(AFPlayer player)
	{
		AFPlayer[] allPlayer = NetworkMaster.Instance.GetAllPlayer();
		for (int i = 0; i < allPlayer.Length; i++)
		{
			if (allPlayer[i].PStatus == AFPlayer.Status.won)
			{
				if (!allPlayer[i].IsEnemyOf(player))
				{
					return true;
				}
			}
		}
		return false;
	}

	private bool CheckOtherTeamMemberWon(AFPlayer player)
	{
		AFPlayer[] allPlayer = NetworkMaster.Instance.GetAllPlayer();
		for (int i = 0; i < allPlayer.Length; i++)
		{
			if (allPlayer[i].PStatus == AFPlayer.Status.won)
			{
				if (allPlayer[i].IsEnemyOf(player))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Matches any winner except the checked player itself, compared with Equals, with no team
	/// test.
	/// </summary>
	private bool CheckOtherPlayerWon(AFPlayer player)
	{
		AFPlayer[] allPlayer = NetworkMaster.Instance.GetAllPlayer();
		for (int i = 0; i < allPlayer.Length; i++)
		{
			if (allPlayer[i].PStatus == AFPlayer.Status.won)
			{
				if (!allPlayer[i].Equals(player))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// These three scans mirror the won scans above but look for status dead.
	/// </summary>
	private bool CheckOwnTeamMemberLost(AFPlayer player)
	{
		AFPlayer[] allPlayer = NetworkMaster.Instance.GetAllPlayer();
		for (int i = 0; i < allPlayer.Length; i++)
		{
			if (allPlayer[i].PStatus == AFPlayer.Status.dead)
			{
				if (!allPlayer[i].IsEnemyOf(player))
				{
					return true;
				}
			}
		}
		return false;
	}

	private bool CheckOtherTeamMemberLost(AFPlayer player)
	{
		AFPlayer[] allPlayer = NetworkMaster.Instance.GetAllPlayer();
		for (int i = 0; i < allPlayer.Length; i++)
		{
			if (allPlayer[i].PStatus == AFPlayer.Status.dead)
			{
				if (allPlayer[i].IsEnemyOf(player))
				{
					return true;
				}
			}
		}
		return false;
	}

	private bool CheckOtherPlayerLost(AFPlayer player)
	{
		AFPlayer[] allPlayer = NetworkMaster.Instance.GetAllPlayer();
		for (int i = 0; i < allPlayer.Length; i++)
		{
			if (allPlayer[i].PStatus == AFPlayer.Status.dead)
			{
				if (!allPlayer[i].Equals(player))
				{
					return true;
				}
			}
		}
		return false;
	}

	public override int[] Status(AFPlayer player)
	{
		// A new int array starts at 0, so a missing network master or an unknown mode reports 0.
		int[] status = new int[1];
		if (NetworkMaster.Instance == null) return status;

		if (pStatus == AFPlayer.Status.dead)
		{
			switch (mode)
			{
				case Mode.ownTeamMember:
					status[0] = CheckOwnTeamMemberLost(player)?1:0;
					break;
				case Mode.other:
					status[0] = CheckOtherPlayerLost(player)?1:0;
					break;
				case Mode.otherTeamMember:
					status[0] = CheckOtherTeamMemberLost(player)?1:0;
					break;
			}
		}
		else
		{
			switch (mode)
			{
				case Mode.ownTeamMember:
					status[0] = CheckOwnTeamMemberWon(player)?1:0;
					break;
				case Mode.other:
					status[0] = CheckOtherPlayerWon(player)?1:0;
					break;
				case Mode.otherTeamMember:
					status[0] = CheckOtherTeamMemberWon(player)?1:0;
					break;
			}
		}
		return status;
	}

	/// <summary>
	/// Builds a pipe-separated key of the name key, PStatus-Lost or PStatus-Won, the mode name and
	/// an OK/Fail token. For the dead case with mode other, if another player is dead the result is
	/// "MCon-PLStatus|PStatus-Lost|other|MCon-OK". A true scan maps to MCon-Fail for the
	/// ownTeamMember dead case and for the other and otherTeamMember won cases, and to MCon-OK in
	/// the rest.
	/// </summary>
	public override string StatusString(AFPlayer player)
	{
        string result = nameLocKey;
        // With no network master, only the bare name key is returned and the status tokens are
        // left out.
        if (NetworkMaster.Instance == null) return result;
		
        if (pStatus == AFPlayer.Status.dead)
        {
            result += "|PStatus-Lost";
		    switch (mode)
            {
			    case Mode.ownTeamMember:
				    result += "|" + mode.ToString() + "|" + 
					    (CheckOwnTeamMemberLost(player) ? "MCon-Fail" : "MCon-OK");
				    break;
			    case Mode.other:
				    result += "|" + mode.ToString() + "|" + 
					    (CheckOtherPlayerLost(player) ? "MCon-OK" : "MCon-Fail");
				    break;
			    case Mode.otherTeamMember:
				    result += "|" + mode.ToString() + "|" + 
					    (CheckOtherTeamMemberLost(player) ? "MCon-OK" : "MCon-Fail");
				    break;
		    }
        }
        else
        {
            result += "|PStatus-Won";
		    switch (mode)
		    {
			    case Mode.ownTeamMember:
				    result += "|" + mode.ToString() + "|" + 
					    (CheckOwnTeamMemberWon(player) ? "MCon-OK" : "MCon-Fail");
				    break;
			    case Mode.other:
				    result += "|" + mode.ToString() + "|" + 
					    (CheckOtherPlayerWon(player) ? "MCon-Fail" : "MCon-OK");
				    break;
			    case Mode.otherTeamMember:
				    result += "|" + mode.ToString() + "|" + 
					    (CheckOtherTeamMemberWon(player) ? "MCon-Fail" : "MCon-OK");
				    break;
		    }
        }
        return result;
	}
}
