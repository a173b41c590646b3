/*
 * Met once no living, non-environment enemy of the player is left among all players known to the
 * network master.
 */
using UnityEngine;

public class ConPlayerEnemysAreDead : Condition 
{
	public ConPlayerEnemysAreDead()
	{
		this.nameLocKey = "MCon-PlEDead";
	}
	
	public override bool Check (AFPlayer player)
	{
		// Without a network master the condition fails.
		if(NetworkMaster.Instance == null){return false;}
		AFPlayer[] players = NetworkMaster.Instance.GetAllPlayer();
		for(int i = 0 ; i < players.Length; i++)
		{
			if(!players[i].IsEnviroment() && players[i].PStatus !=  AFPlayer.Status.dead
				&& players[i].IsEnemyOf(player))
			{
				return false;
			}
		}
		return true;
	}
	
	public override int[] Status (AFPlayer player)
	{
		// Holds [dead enemies, living enemies]; environment players are not counted.
		int[] chk = new int[2];
		if(NetworkMaster.Instance == null){return chk;}
		AFPlayer[] players = NetworkMaster.Instance.GetAllPlayer();
		for(int i = 0 ; i < players.Length; i++)
		{
			if(players[i].IsEnemyOf(player) && !players[i].IsEnviroment())
			{
				if(players[i].PStatus == AFPlayer.Status.dead)
				{
					chk[0]++;
				}
				else
				{
					chk[1]++;
				}
			}
		}
		
		return chk;
	}
}
