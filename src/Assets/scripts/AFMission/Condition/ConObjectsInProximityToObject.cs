/*
 * Checks whether every listed mission object is among the game pieces the target object reports as
 * within its range. Check and Status run the same membership search; StatusString turns Status
 * into one localized yes/no line per object. A missing target or list gives false or an empty
 * status.
 */
using UnityEngine;

public class ConObjectsInProximityToObject : Condition 
{
	private MissionObject[] missionObjects;
	private MissionObject missionObjectTarget;
	
	public ConObjectsInProximityToObject(MissionObject[] missionObjects, MissionObject missionObjectTarget)
	{
		this.nameLocKey = "MCon-ObjsInProxToObj";
		this.missionObjects = missionObjects;
		this.missionObjectTarget = missionObjectTarget;
		
	}
	
	public override bool Check (AFPlayer player)
	{	
		if(this.missionObjectTarget == null){return false;}
		if(this.missionObjects == null){return false;}
		
		bool[] bools = new bool[this.missionObjects.Length];
		GamePiece[] listInProximity = this.missionObjectTarget.GamePiecesWithin;
		
		// The outer loop stops at the first object that is not found, so the result is false from
		// then on.
		bool returnValue = true;
		
		// An empty object list skips the loop and returns true.
		for(int i = 0; i < this.missionObjects.Length && returnValue; i++)
		{
			// Any null entry that is reached makes the whole condition fail.
			if(this.missionObjects[i] == null ){return false;}
			
			bools[i] = false;
			for(int j = 0; j < listInProximity.Length && bools[i] == false ; j++)
			{
				// Compares references between the proximity list and the mission object.
				if(listInProximity[j] != null && listInProximity[j] == missionObjects[i] )
				{
					bools[i] = true;
				}
			}
			
			returnValue = returnValue && bools[i];
		}
		
		return returnValue;
	}
	
	public override int[] Status (AFPlayer player)
	{
		if(this.missionObjectTarget == null){return new int[0];}
		if(this.missionObjects == null){return new int[0];}
		
		int[] ints = new int[this.missionObjects.Length];
		GamePiece[] listInProximity = this.missionObjectTarget.GamePiecesWithin;
		
		
		for(int i = 0; i < this.missionObjects.Length; i++)
		{
			// A null entry discards all results, so StatusString must handle an empty array.
			if(this.missionObjects[i] == null ){return new int[0];}
			
			ints[i] = 0;
			for(int j = 0; j < listInProximity.Length && ints[i] == 0 ; j++)
			{
				if(listInProximity[j] != null && listInProximity[j] == missionObjects[i] )
				{
					ints[i] = 1;
				}
			}
		}
		
		return ints;
	}
	
	public override string StatusString (AFPlayer player)
	{
		int[] valiues = Status(player);
		string res = string.Empty;
		for(int i=0;i < this.missionObjects.Length;i++)
		{
			if(this.missionObjects[i] != null)
			{
				// The bounds check makes each object read "No" when Status returned an empty
				// array.
				res = res + "\n " + this.missionObjects[i].localizedName + ": " +  Localization.instance.Get((i < valiues.Length && valiues[i] == 1)?"MCon-Yes":"MCon-No");
			}
		}
		// Format is key|target name|lines, with an empty target name when there is no target.
		return this.nameLocKey + "|" +(this.missionObjectTarget != null ? this.missionObjectTarget.localizedName : string.Empty) + "|" +  res;
	}
}
