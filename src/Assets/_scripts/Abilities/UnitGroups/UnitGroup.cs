/*
 * Keeps a capped set of unit GameObjects and their Unit components in two parallel lists and
 * commands them as one, passing routes, stops, attack targets, attack mode and range indicators to
 * each member. Every add updates the largest member radius and lowest max speed and rebuilds the
 * formation slot table; a removal rescans those values only when the removed unit held them.
 * CalculateFormation fills formationPositionList with a position, facing and role per slot, spaced
 * by twice the largest radius times the width setting, and members claim slots through
 * FormationPositionIndexOf. After an ordered formation is rebuilt, the position handler is
 * notified, member slots are reset and FormUp sends the group back to its last movement target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnitGroup
{
	/// <summary>
	/// Formation kinds handled by CalculateFormation; disordered clears every slot and is the only
	/// kind for which CalculateFormation neither notifies the position handler nor re-sends the
	/// group.
	/// </summary>
	public enum Formations
	{
		disordered,
		spread,
		phalanx,
		column,
		wall,
		claw,
		box,
		sphere
	}
	
	#region Fields

	/// <summary>
	/// Both constructors overwrite this with GroupGUI.MaxUnitsPerGroup; it caps Add and sizes
	/// formationPositionList.
	/// </summary>
	private int maxGroupsize = 40;

	private SliderValueSaved formationWidth;

	/// <summary>
	/// Parallel lists: index i in members and membersUnits refers to the same unit, so every insert
	/// and removal touches both.
	/// </summary>
	private BetterList<GameObject> members;
	private BetterList<Unit> membersUnits;

	/// <summary>
	/// Largest member radius and lowest member max speed. Adds update them incrementally; removals
	/// rescan only when the removed unit held the extreme value.
	/// </summary>
	private float maxUnitRadius;
	private float minUnitSpeed;
	/// <summary>
	/// Set on the first successful add and never cleared, so it separates a group that has emptied
	/// from one that never had members.
	/// </summary>
	private bool hadMembers;

	private Formations formation;
	/// <summary>
	/// One slot per possible member. CalculateFormation rewrites the slots and
	/// FormationPositionIndexOf claims them one at a time.
	/// </summary>
	private FormationPosition[] formationPositionList;
	
	/// <summary>
	/// Where FormUp sends the group. Movement route items and AttackTarget set it, and StopAll
	/// clears it.
	/// </summary>
	private GameObject lastMovementTarget;

	private StratGroupIcon stratGroupIcon;
	private GroupPositionHandler positionHandler;
	
	#endregion Fields
	
	#region Constructors

	/// <summary>
	/// Creates an empty disordered group; the slot array keeps its default elements until the first
	/// add triggers CalculateFormation.
	/// </summary>
	public UnitGroup(StratGroupIcon sGroupIcon)
	{
		maxGroupsize = GroupGUI.MaxUnitsPerGroup;
		formationWidth = new SliderValueSaved(1.5f, 1f, 5f, string.Empty);
	
		members = new BetterList<GameObject>();
		membersUnits = new BetterList<Unit>();
		maxUnitRadius = 0;
		minUnitSpeed = 500;
		formation = Formations.disordered;
		formationPositionList = new FormationPosition[maxGroupsize];

		stratGroupIcon = sGroupIcon;
	}

	/// <summary>
	/// Formation and the slot array are set before any member is added because each Add rebuilds
	/// the formation. With the formation still disordered, that rebuild only clears slots and never
	/// reads PositionHandler, which is still null here.
	/// </summary>
	public UnitGroup(GameObject[] startMembers, StratGroupIcon sGroupIcon)
	{
		maxGroupsize = GroupGUI.MaxUnitsPerGroup;
		formationWidth = new SliderValueSaved(1.5f, 1f, 5f, string.Empty);
		formation = Formations.disordered;
		formationPositionList = new FormationPosition[maxGroupsize];

		members = new BetterList<GameObject>();
		membersUnits = new BetterList<Unit>();
		minUnitSpeed = 500;
		for(int i = 0; i < startMembers.Length; ++i)
		{
			if(startMembers[i] != null)
				Add(startMembers[i]);
		}

		stratGroupIcon = sGroupIcon;
	}

	#endregion Constructors
	
	#region Properties

	/// <summary>
	/// Reads GroupGUI on every call, but the slot array was sized from its value at construction,
	/// and the formation code indexes the array up to this value.
	/// </summary>
	public static int MaxGroupsize
	{
		get
		{
			return GroupGUI.MaxUnitsPerGroup;
		}
	}

	//get and set the width of the formation as the multiple of the widest normal unit.
	public float FormationWidth
	{
		get
		{
			return formationWidth.GetVal();
		}
		// Setting the width rebuilds the formation, which for ordered formations also re-sends the
		// group to its last movement target.
		set
		{
			formationWidth.SetVal(value);
			CalculateFormation(formation);
		}
	}

	/// <summary>
	/// Gets or sets the slider value in interval [0f,1f].
	/// </summary>
	public float FormationWidthSV
	{
		get
		{
			return formationWidth.GetSliderValue();
		}
		set
		{
			// Triggers the same rebuild as the FormationWidth setter.
			formationWidth.SetValBySliderVal(value);
			CalculateFormation(formation);
		}
	}
	
	public GameObject[] Members =>
			members.ToArray();

	public Unit[] MUnits =>
			membersUnits.ToArray();

	public float MaxUnitRadius =>
			maxUnitRadius;

	public float MinUnitSpeed =>
			minUnitSpeed;

	public bool HadMembers =>
			hadMembers;
	
	public string StrFormation
	{
		get
		{
			return formation.ToString();
		}
		// Unknown or differently cased strings fall back to disordered. Every branch goes through
		// Formation, so the rebuild and handler notification still happen.
		set
		{
			switch(value)
			{
			case "disordered":
			default:
				Formation = Formations.disordered;
				break;
			case "spread":
				Formation = Formations.spread;
				break;
			case "phalanx":
				Formation = Formations.phalanx;
				break;
			case "column":
				Formation = Formations.column;
				break;
			case "wall":
				Formation = Formations.wall;
				break;
			case "claw":
				Formation = Formations.claw;
				break;
			case "box":
				Formation = Formations.box;
				break;
			case "sphere":
				Formation = Formations.sphere;
				break;
			}
		}
	}

	public Formations Formation
	{
		get
		{
			return formation;
		}
		set
		{
			// CalculateFormation notifies the handler itself only for ordered formations, so the
			// call below is what reaches the handler when switching to disordered.
			formation = value;
			CalculateFormation(formation);
			PositionHandler.OnFormationChanged();
		}
	}
	
	/// <summary>
	/// Out-of-range indexes give a default FormationPosition instead of throwing; valid ones return
	/// a new FormationPosition constructed from the stored slot.
	/// </summary>
	public FormationPosition FormationPositionOf(int index)
	{
		if(index >= MaxGroupsize || index < 0)
			return new FormationPosition();
		return new FormationPosition(formationPositionList[index]);
	}

	public StratGroupIcon StratIcon
	{
		get
		{
			// A missing icon dissolves the whole group before null is returned.
			if(stratGroupIcon == null)
				Desolve();
			return stratGroupIcon;
		}
	}

	public GroupPositionHandler PositionHandler
	{
		get
		{
			// As with StratIcon, a missing handler dissolves the group before null is returned.
			if(positionHandler == null)
				Desolve();
			return positionHandler;
		}
		set
		{
			positionHandler = value;
		}
	}
	
	public int GroupId
	{
		set
		{
			// Tests the field directly so that a missing icon is skipped instead of going through
			// StratIcon, which would dissolve the group.
			if(stratGroupIcon) 
				StratIcon.GroupId = value;
		}
	}

	#endregion Properties

	#region Methods

	/// <summary>
	/// When the group is full nothing is added, but FormUp still runs for the current last member.
	/// A new unit is stopped and removed from its old group before Group points here, it takes the
	/// first member's attack mode, and the radius update rebuilds the formation. Example: adding a
	/// radius-3 unit to a group whose largest radius is 2 raises maxUnitRadius to 3 and scales
	/// every slot spacing by 1.5.
	/// </summary>
	public void Add(GameObject unit)
	{
		if(members.size >= maxGroupsize)
			return;
		if(unit != null && IndexOf(unit) == -1)
		{
			hadMembers = true;
			members.Add(unit);
			membersUnits.Add(unit.GetComponent<Unit>());

			membersUnits[membersUnits.size - 1].stopAll();
			if(membersUnits[membersUnits.size - 1].Group != null) 
				membersUnits[membersUnits.size - 1].Group.Remove(unit);
			membersUnits[membersUnits.size - 1].Group = this;
			membersUnits[membersUnits.size - 1].AttackMode = membersUnits[0].AttackMode;
			UpdateMaxUnitRadius(membersUnits[membersUnits.size - 1].Radius);
			UpdateMinUnitSpeed(membersUnits[membersUnits.size - 1].MaxSpeed);
		}

		FormUp(membersUnits.size - 1);
	}

	/// <summary>
	/// Merges another group's members up to the cap, setting each moved unit's Group directly
	/// instead of calling g.Remove. The final g.Desolve clears Group only on units that still point
	/// at g, so moved units keep this group and units left over by the cap lose theirs. g's radius
	/// and speed are read before it is dissolved, because dissolving rescans them. Merging a group
	/// into itself is ignored, since the final step would empty it.
	/// </summary>
	public void Add(UnitGroup g)
	{
		if(g == this)
			return;
		for(int i = 0; i < g.Count; ++i)
		{
			if((g[i] != null) && IndexOf(g[i]) == -1)
			{
				if(members.size >= maxGroupsize)
					break;
				hadMembers = true;
				g.GetMUnit(i).Group = this;
				members.Add(g[i]);
				membersUnits.Add(g.GetMUnit(i));
				membersUnits[membersUnits.size - 1].AttackMode = membersUnits[0].AttackMode;
				FormUp(membersUnits.size - 1);
			}
		}
		UpdateMaxUnitRadius(g.MaxUnitRadius);
		UpdateMinUnitSpeed(g.MinUnitSpeed);
		g.Desolve();
	}

	/// <summary>
	/// Removes all members from the group.
	/// </summary>
	public void Desolve()
	{
		// Each RemoveAt(0) also detaches the unit and may rescan radius and speed, until both
		// lists are empty.
		while(members.size > 0)
			RemoveAt(0);
	}

	public void Remove(GameObject unit)
	{
		if(unit != null)
		{
			int index = IndexOf(unit);
			if(index != -1)
				RemoveAt(index);
		}
	}
	
	/// <summary>
	/// Callers must pass an index below Count. Radius and speed are read before removal so the
	/// method can tell whether this unit held the group's extreme, and only then rescans the list.
	/// Example: removing one of two radius-3 units from radii 2, 3, 3 rescans and keeps 3. Group is
	/// cleared only if it still points here, so a unit already moved to another group keeps that
	/// group. The formation is not rebuilt.
	/// </summary>
	public void RemoveAt(int index)
	{
			float radius = membersUnits[index].Radius;
			float maxSpeed = membersUnits[index].MaxSpeed;
		
			if(membersUnits[index].Group != null && membersUnits[index].Group == this)
				membersUnits[index].Group = null;
			membersUnits[index].HideRangeInd();
		
			members.RemoveAt(index);
			membersUnits.RemoveAt(index);

			if(radius == maxUnitRadius)
				RecalculateMaxUnitRadius();	
			if(maxSpeed == minUnitSpeed)
				RecalculateMinUnitSpeed();
	}

	public int Count => members.size;

	/// <summary>
	/// Indexes at or past Count return null instead of throwing.
	/// </summary>
	public GameObject Get(int index)
	{
		if(index < members.size)
			return members[index];
		return null;
	}

	public Unit GetMUnit(int index)
	{
		if(index < membersUnits.size)
			return membersUnits[index];
		return null;
	}

	/// <summary>
	/// Returns the same result as Get.
	/// </summary>
	public GameObject this[int index]
	{
		get
		{
			if(index < members.size)
				return members[index];
			return null;
		}
	}

	/// <param name="routeItem">
	/// A <see cref="RouteItem"/>
	/// </param>
	public void AddRoutetarget(RouteItem routeItem)
	{
		// Movement items also become the new lastMovementTarget and go only to members that can
		// move. Any other item type goes to every non-null member.
		if(routeItem.getRouteItemType() == RouteItem.RouteItemType.movement)
		{
			lastMovementTarget = routeItem.getTarget();
			for(int i = 0; i < members.size; ++i)
			{
				if(members[i] != null && membersUnits[i].CanMove())
				{
					membersUnits[i].addRoutetarget(routeItem);
				}
			}
		}
		else
		{
			for(int i = 0; i < members.size; ++i)
			{
				if(members[i] != null)
				{
					membersUnits[i].addRoutetarget(routeItem);
				}
			}
		}
	}

	public void StopAll()
	{
		// Clearing the target also stops later FormUp calls from re-sending the group.
		lastMovementTarget = null;
		for(int i = 0; i < members.size; ++i)
		{
			if(members[i] != null)
			{
				membersUnits[i].stopAll();
			}
		}
	}

	public void SetRouteRepeating(bool repeating)
	{
		for(int i = 0; i < members.size; ++i)
		{
			if(members[i] != null)
			{
				membersUnits[i].SetRouteRepeating(repeating);
			}
		}
	}

	/// <summary>
	/// Members start whatever routes they have queued, so items must be added with AddRoutetarget
	/// first.
	/// </summary>
	public void StartRoute()
	{
		for(int i = 0; i < members.size; ++i)
		{
			if(members[i] != null)
			{
				membersUnits[i].startRoute();
			}
		}
	}

	/// <summary>
	/// Records the target so a later FormUp re-sends members to it. It then sends a SetTarget RPC
	/// carrying the target's network view ID to each member with a positive MinAttackD.
	/// RPCMode.AllBuffered also delivers the call to clients that connect later.
	/// </summary>
	public void AttackTarget(GameObject target) 
	{
		lastMovementTarget = target;
		for(int i = 0; i < members.size; ++i)
		{
			if(members[i] != null && membersUnits[i].MinAttackD > 0)
			{
				membersUnits[i].networkView.RPC("SetTarget", RPCMode.AllBuffered, new object[] { target.networkView.viewID});
			}
		}
	}

	/// <summary>
	/// The first member's mode stands for the group. It moves to the next enum value, wraps to
	/// holdFire on reaching maxHashCode, and is copied to the other members. maxHashCode is also
	/// returned when the first member is null or destroyed.
	/// </summary>
	public Unit.AttackModes ToggleAttackMode()
	{
		if(membersUnits[0])
		{
			membersUnits[0].AttackMode = (Unit.AttackModes)((int)membersUnits[0].AttackMode + 1);
			if(membersUnits[0].AttackMode == Unit.AttackModes.maxHashCode)
				membersUnits[0].AttackMode = Unit.AttackModes.holdFire;
			for(int i = 1; i < members.size; ++i)
			{
				if(membersUnits[i] != null)
					membersUnits[i].AttackMode = membersUnits[0].AttackMode;
			}
			return membersUnits[0].AttackMode;
		}
		return Unit.AttackModes.maxHashCode;
	}

	public void SwitchBroadside()
	{
		for(int i = 0; i < membersUnits.size; ++i)
		{
			if(membersUnits[i] != null)
			{
				membersUnits[i].SwitchBroadside();
			}
		}
	}

	/// <summary>
	/// Null and destroyed entries fail the null test, so they never match.
	/// </summary>
	public int IndexOf(GameObject member)
	{
		for(int i = 0; i < members.size; ++i)
		{
			if((members[i] != null) && members[i] == member)
				return i;
		}
		return -1;
	}

	public int IndexOf(Unit memberUnit)
	{
		for(int i = 0; i < membersUnits.size; ++i)
		{
			if((membersUnits[i] != null) && membersUnits[i] == memberUnit)
				return i;
		}
		return -1;
	}
	
	/// <summary>
	/// Returns the slot already assigned to the unit. Otherwise it claims the free slot with the
	/// smallest matchDistance to the unit's role, and ties go to the lowest index because the
	/// comparison is strict. Non-members, unmoveable units and a table with no free slot return -1.
	/// The whole table is scanned because an existing assignment may lie after a better free slot.
	/// </summary>
	public int FormationPositionIndexOf(Unit memberUnit)
	{
		if(IndexOf(memberUnit) < 0)
			return -1;
		if(memberUnit.FormationRole == FormationPosition.Roles.unmoveable)
			return -1;
		
		int	j = -1;
		int minMatchD = int.MaxValue;
		for(int i = 0; i < formationPositionList.Length; ++i)
		{
			if(formationPositionList[i].AssignedUnit == memberUnit)
				return i;
			else if(!formationPositionList[i].IsOccupied && minMatchD > formationPositionList[i].matchDistance(memberUnit.FormationRole))
			{
					j = i;
					minMatchD = formationPositionList[i].matchDistance(memberUnit.FormationRole);
			}
		}
		if(j < 0)
			return -1;
		
		formationPositionList[j].AssignedUnit = memberUnit;
		return j;
	}

	public void ShowRangeInd()
	{
		for(int i = 0; i < membersUnits.size; ++i)
		{
			if(membersUnits[i] != null)
				membersUnits[i].ShowRangeInd();
		}
	}

	public void HideRangeInd()
	{
		for(int i = 0; i < membersUnits.size; ++i)
		{
			if(membersUnits[i] != null)
				membersUnits[i].HideRangeInd();
		}
	}

	/// <summary>
	/// Rebuilds the formation on every call, even when the radius does not grow.
	/// </summary>
	private float UpdateMaxUnitRadius(float radius)
	{
		if(radius > maxUnitRadius)
			maxUnitRadius = radius;
		CalculateFormation(formation);
		return maxUnitRadius;
	}

	/// <summary>
	/// An empty group ends at 0.
	/// </summary>
	private float RecalculateMaxUnitRadius()
	{
		maxUnitRadius = 0;
		foreach(Unit u in membersUnits) 
		{			
			if(u.Radius > maxUnitRadius)
				maxUnitRadius = u.Radius;
		}
		return maxUnitRadius;
	}
	
	private float UpdateMinUnitSpeed(float unitSpeed)
	{
		if(unitSpeed < minUnitSpeed)
			minUnitSpeed = unitSpeed;
		return minUnitSpeed;
	}

	/// <summary>
	/// Starts from 1000, so an empty group ends at 1000; unlike the radius update, this does not
	/// rebuild the formation.
	/// </summary>
	private float RecalculateMinUnitSpeed()
	{
		minUnitSpeed = 1000;
		foreach(Unit u in membersUnits) 
		{			
			if(u.MaxSpeed < minUnitSpeed)
				minUnitSpeed = u.MaxSpeed;
		}
		return minUnitSpeed;
	}

	/// <summary>
	/// Sends one member to lastMovementTarget, skipping out-of-range indexes, disordered groups,
	/// units that cannot move and targets tagged FormationTarget. For a PatrolTarget whose parent's
	/// name starts with "Patrol", the member queues the parent's children from index 1 on and
	/// repeats the route. A PatrolTarget without such a parent only stops the member.
	/// </summary>
	public void FormUp(int memberIndex)
	{
		if(members.size <= memberIndex)
			return;
		if(formation == Formations.disordered)
			return;
		if(membersUnits[memberIndex].CanMove() == false)
			return;


		if(lastMovementTarget != null && lastMovementTarget.tag != "FormationTarget")
		{
			membersUnits[memberIndex].stopAll();
			if(lastMovementTarget.tag == "PatrolTarget")
			{
				if(lastMovementTarget.transform.parent != null && lastMovementTarget.transform.parent.name.StartsWith("Patrol"))
				{
					for(int i = 1; i < lastMovementTarget.transform.parent.childCount; ++i)
						membersUnits[memberIndex].addRoutetarget(new RouteItem(RouteItem.RouteItemType.movement, lastMovementTarget.transform.parent.GetChild(i).gameObject));
					membersUnits[memberIndex].SetRouteRepeating(true);
					membersUnits[memberIndex].startRoute();
				}
			}
			else
			{
				membersUnits[memberIndex].addRoutetarget(new RouteItem(RouteItem.RouteItemType.movement, lastMovementTarget));
				membersUnits[memberIndex].startRoute();
			}			
		}

	}

	/// <summary>
	/// Sends the group to the last movement target.
	/// </summary>
	public void FormUp()
	{
		// StopAll clears lastMovementTarget, so the target is saved and restored around that call.
		// Each movement item passed to AddRoutetarget overwrites lastMovementTarget again, so
		// after a patrol it holds the last child queued. Unlike FormUp(int), this also runs for
		// disordered groups.
		if(lastMovementTarget != null && lastMovementTarget.tag != "FormationTarget")
		{
			GameObject savedLastMTarget = lastMovementTarget;
			StopAll();
			lastMovementTarget = savedLastMTarget;
			if(lastMovementTarget.tag == "PatrolTarget")
			{
				if(lastMovementTarget.transform.parent != null && lastMovementTarget.transform.parent.name.StartsWith("Patrol"))
				{
					for(int i = 1; i < lastMovementTarget.transform.parent.childCount; ++i)
						AddRoutetarget(new RouteItem(RouteItem.RouteItemType.movement, lastMovementTarget.transform.parent.GetChild(i).gameObject));
					SetRouteRepeating(true);
				}
			}
			else
			{
				AddRoutetarget(new RouteItem(RouteItem.RouteItemType.movement, lastMovementTarget));
			}			
			StartRoute();
		}
	}
	
	public void ResetMemberFormationPositions()
	{
		for(int i = 0; i < membersUnits.size; ++i)
		{
			membersUnits[i].ResetFormationPosition();
		}
	}

	/// <summary>
	/// Spacing s is twice the largest member radius times the width multiple, so slots sit one
	/// widened unit diameter apart; for example, radius 2 and width 1.5 give s = 6. Each case
	/// writes a position relative to the group, a facing and a role per slot, and loop guards stop
	/// at MaxGroupsize.
	/// </summary>
	private void CalculateFormation(Formations formation)
	{
		float s = 2f * MaxUnitRadius * FormationWidth;
		
		switch(formation)
		{
			case Formations.disordered:
			default:
				for(int i = 0; i < MaxGroupsize; ++i)
					formationPositionList[i] = new FormationPosition();				
				break;

			// Unity's integer Random.Range excludes its upper bound, so each axis is an integer
			// from -5 to 4 times s. The facing points away from the group centre, and every slot
			// is frontDefence.
			case Formations.spread:
				for(int i = 0; i < MaxGroupsize; ++i)
				{
					Vector3 v = new Vector3(UnityEngine.Random.Range(-5, 5) * s,
											UnityEngine.Random.Range(-5, 5) * s, 
											UnityEngine.Random.Range(-5, 5) * s);
					formationPositionList[i] = new FormationPosition(v, v.normalized, FormationPosition.Roles.frontDefence);
				}
				break;

			// Ten columns, each two high and two ranks deep, up to 40 slots. Column i maps to x as
			// 0, -1, 1, -2, 2 and so on times s, height gives y of -s/2 or +s/2, and the rear rank
			// sits one s back and half an s aside. Front slots are frontDefence; rear slots are
			// rangedDefence in the first three columns and rangedOffence after. Example with s =
			// 6: i = 3, rear rank, upper height gives (-9, 3, -6).
			case Formations.phalanx:
				for(int j = 0, i = 0; i < 10 && j < MaxGroupsize; ++i)
				{
					for(int height = 0; height < 2  && j < MaxGroupsize; ++height)
					{
						for(int horizontal = 0; horizontal < 2 && j < MaxGroupsize; ++j, ++horizontal)
						{
							FormationPosition.Roles r = FormationPosition.Roles.frontDefence;
							if(horizontal != 0)
							{
								if(i < 3)
									r = FormationPosition.Roles.rangedDefence;
								else
									r = FormationPosition.Roles.rangedOffence;
							}
							formationPositionList[j] = new FormationPosition(new Vector3((i%2 == 0 ? i/2 : (i+1)/-2)*s + (horizontal == 0 ? 0 : 0.5f)*s, height*s - s/2, -horizontal*s),
																			 Vector3.forward, 
																			 r);
						}
					}
				}
				// Two slots near the end of the table are then moved two s behind the line as
				// support, overwriting what the loop wrote there.
				formationPositionList[MaxGroupsize-4].Position = new Vector3(1 * s, 0, -2f * s);
				formationPositionList[MaxGroupsize-4].Role =  FormationPosition.Roles.support;
				formationPositionList[MaxGroupsize-2].Position = new Vector3(-1 * s, 0, -2f * s);
				formationPositionList[MaxGroupsize-2].Role = FormationPosition.Roles.support;
				break;

			// A two-by-two cross-section, ten deep along z in the alternating order 0, -1, 1, -2
			// and so on times s, up to 40 slots. In each of the four files the slot at z = 0 is
			// support, the next five are rangedOffence and the last four rangedDefence.
			case Formations.column:
				for(int j = 0, step1 = 0; step1 < 2 && j < MaxGroupsize; ++step1)
				{
					for(int step2 = 0; step2 < 2 && j < MaxGroupsize; ++step2)
					{
						for(int step3 = 0; step3 < 10 && j < MaxGroupsize; ++j, ++step3)
						{
							FormationPosition.Roles r = FormationPosition.Roles.frontDefence;
							if(step3 == 0)
								r = FormationPosition.Roles.support;
							else if(step3 < 6)
								r = FormationPosition.Roles.rangedOffence;
							else if(step3 < 10)
								r = FormationPosition.Roles.rangedDefence;
  
							formationPositionList[j] = new FormationPosition(new Vector3(step1*s - s/2, step2*s - s/2, (step3%2 == 0 ? step3/2 : (step3+1)/-2)*s),
																			 Vector3.forward,
																			 r);
						}
					}
				}
				break;

			// Seven across and six high in alternating order, shifted up by s/2, all
			// rangedOffence; the loop guard stops at MaxGroupsize of the 42 grid cells.
			case Formations.wall:
				for(int j = 0, i = 0; i < 6 && j < MaxGroupsize; ++i)
				{
					for(int l = 0; l < 7 && j < MaxGroupsize; ++j, ++l)
					{
						formationPositionList[j] = new FormationPosition(new Vector3((l%2 == 0 ? l/2 : (l+1)/-2)*s, (i%2 == 0 ? i / 2 : (i + 1) / -2) * s + s / 2f, 0), 
																		  Vector3.forward, 
																		  FormationPosition.Roles.rangedOffence);
					}
				}
				// The last five slots are placed half an s aside and one s behind slots mirrored
				// from the start of the table; with 40 slots, slot 35 uses slot 4 and slot 39 uses
				// slot 0. Of these five, the first three become frontDefence and the last two
				// support.
				for(int i = MaxGroupsize-5; i < MaxGroupsize; ++i)
				{
					formationPositionList[i].Position = formationPositionList[MaxGroupsize-1 - i].Position + new Vector3(s*0.5f, 0, -s);
					formationPositionList[i].Role = i < MaxGroupsize-2 ? FormationPosition.Roles.frontDefence: FormationPosition.Roles.support;
				}
				break;

			case Formations.claw:
				int clawIndex = 0;
				// Uses the wall grid with its spacing widened by half.
				s = s*1.5f;
				for(int i = 0; i < 6 && clawIndex < MaxGroupsize; ++i)
				{
					for(int l = 0; l < 7 && clawIndex < MaxGroupsize; ++clawIndex, ++l)
					{
						formationPositionList[clawIndex] = new FormationPosition(new Vector3((l%2 == 0 ? l/2 : (l+1)/-2)*s, (i%2 == 0 ? i/2 : (i+1)/-2)*s + s / 2f, 0), 
																		  Vector3.forward, FormationPosition.Roles.rangedOffence);
					}
				}
				// When some member has a positive MinAttackD D, every slot is projected onto a
				// sphere of radius D centred D ahead of the group and turned to face that centre.
				// Example: with D = 10, a slot at the origin stays at (0, 0, 0) and faces forward.
				float longestMemberMinAttackD = 0;
				for(int i = 0; i < membersUnits.size; ++i)
				{
					if(membersUnits[i].MinAttackD > longestMemberMinAttackD)
						longestMemberMinAttackD = membersUnits[i].MinAttackD;
				}
				if(longestMemberMinAttackD > 0)
				{
					Vector3 axis = Vector3.forward*longestMemberMinAttackD;
					for(int i = 0; i < formationPositionList.Length; ++i)
					{
						Vector3 adjust = ( (formationPositionList[i].Position - axis).normalized );
						formationPositionList[i].Position = adjust*longestMemberMinAttackD + axis;
						formationPositionList[i].Orientation = -adjust;
					}
				}
				// The last four slots then become forward-facing support slots placed behind
				// mirrored slots from the start of the table.
				for(int i = MaxGroupsize-4; i < MaxGroupsize; ++i)
				{
					formationPositionList[i].Position = formationPositionList[MaxGroupsize-1 - i].Position + new Vector3(s*0.5f, 0, -s);
					formationPositionList[i].Orientation = Vector3.forward;
					formationPositionList[i].Role = FormationPosition.Roles.support;
				}
				break;
			
			// Three layers deep, four high and four across, giving 48 grid cells cut off at
			// MaxGroupsize. Each axis runs in alternating order, and x and y are shifted by s/2.
			// Only the central three-by-three block of the middle layer gets inner roles: support
			// where step2 is 0 and rangedOffence for step2 of 1 and 2. Every other cell is
			// frontDefence.
			case Formations.box:
				for(int j = 0, step1 = 0; step1 < 3 && j < MaxGroupsize; ++step1)
				{
					for(int step2 = 0; step2 < 4 && j < MaxGroupsize; ++step2)
					{
						for(int step3 = 0; step3 < 4 && j < MaxGroupsize; ++j, ++step3)
						{
							FormationPosition.Roles r = FormationPosition.Roles.frontDefence;
							if(step1 != 2 && step1 != 0 && step2 != 3 && step3 != 3)
							{
								if(step3 < 3 && step2 == 0)
									r = FormationPosition.Roles.support;
								else if(step3 < 3 && step2 < 3)
									r = FormationPosition.Roles.rangedOffence;
								else
									r = FormationPosition.Roles.rangedDefence;
							}
							formationPositionList[j] = new FormationPosition(new Vector3((step3 % 2 == 0 ? step3 / 2 : (step3 + 1 ) / -2) * s + s/2, (step2 % 2 == 0 ? step2 / 2 : (step2+ 1 ) / -2) * s + s/2, (step1 % 2 == 0 ? step1 / 2 : (step1+ 1 ) / -2) * s),
																			 Vector3.forward, 
																			 r);
						}
					}
				}
				break;
			
			case Formations.sphere:
				// Starts from the twelve icosahedron vertices built with the golden ratio, then
				// adds the normalized midpoints of 30 vertex pairs, 42 unit vectors in all. As
				// many as fit in MaxGroupsize become outward-facing frontDefence slots.
				BetterList<Vector3> listOf27Spherepoints = new BetterList<Vector3>();
				float unitFactor = (1 + Mathf.Sqrt(5f)) / 2f;
				listOf27Spherepoints.Add(new Vector3(-1, unitFactor, 0).normalized);
				listOf27Spherepoints.Add(new Vector3( 1, unitFactor, 0).normalized);
				listOf27Spherepoints.Add(new Vector3(-1, -unitFactor, 0).normalized);
				listOf27Spherepoints.Add(new Vector3( 1, -unitFactor, 0).normalized);
				listOf27Spherepoints.Add(new Vector3( 0, -1, unitFactor).normalized);
				listOf27Spherepoints.Add(new Vector3( 0,  1, unitFactor).normalized);
				listOf27Spherepoints.Add(new Vector3( 0, -1, -unitFactor).normalized);
				listOf27Spherepoints.Add(new Vector3( 0, 1, -unitFactor).normalized);
				listOf27Spherepoints.Add(new Vector3( unitFactor,  0, -1).normalized);
				listOf27Spherepoints.Add(new Vector3( unitFactor,  0, 1).normalized);
				listOf27Spherepoints.Add(new Vector3(-unitFactor,  0, -1).normalized);
				listOf27Spherepoints.Add(new Vector3(-unitFactor, 0, 1).normalized);

				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 0], listOf27Spherepoints[ 5] ));
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 3], listOf27Spherepoints[ 6] ));
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 7], listOf27Spherepoints[10] ));
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 4], listOf27Spherepoints[ 9] ));
				
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 0], listOf27Spherepoints[ 1] ));
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 2], listOf27Spherepoints[ 3] ));
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 4], listOf27Spherepoints[ 5] ));
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 6], listOf27Spherepoints[ 7] ));
				
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 1], listOf27Spherepoints[ 5] ));
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 2], listOf27Spherepoints[ 6] ));
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 7], listOf27Spherepoints[ 8] ));
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 4], listOf27Spherepoints[11] ));
				
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 1], listOf27Spherepoints[ 9] ));
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 2], listOf27Spherepoints[10] ));
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 2], listOf27Spherepoints[11] ));
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 1], listOf27Spherepoints[ 8] ));
				
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 0], listOf27Spherepoints[11] ));
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 3], listOf27Spherepoints[ 8] ));
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 3], listOf27Spherepoints[ 9] ));
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 0], listOf27Spherepoints[10] ));
				
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 3], listOf27Spherepoints[ 4] ));
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 0], listOf27Spherepoints[ 7] ));
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 1], listOf27Spherepoints[ 7] ));
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 2], listOf27Spherepoints[ 4] ));
				
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 5], listOf27Spherepoints[ 9] ));
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 6], listOf27Spherepoints[10] ));
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 8], listOf27Spherepoints[ 9] ));
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[10], listOf27Spherepoints[11] ));
				
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 6], listOf27Spherepoints[ 8] ));
				listOf27Spherepoints.Add( GetMiddleSpherepoint( listOf27Spherepoints[ 5], listOf27Spherepoints[11] ));

				// Point 12 is the midpoint of points 0 and 5, so scaling by s over their distance
				// puts those neighbouring points s apart.
				unitFactor = s/(listOf27Spherepoints[0] - listOf27Spherepoints[12]).magnitude;
				for(int i = 0; i <  listOf27Spherepoints.size && i < MaxGroupsize; ++i)
					formationPositionList[i] = new FormationPosition(listOf27Spherepoints[i]*unitFactor, listOf27Spherepoints[i].normalized, FormationPosition.Roles.frontDefence);
				break;

		}
		// Only ordered formations notify the handler, call ResetFormationPosition on each member
		// and re-send the group. FormUp acts only when lastMovementTarget is set and not tagged
		// FormationTarget.
		if(formation != Formations.disordered)
		{
			PositionHandler.OnFormationChanged();
			ResetMemberFormationPositions();
			FormUp();
		}
	}
	/// <summary>
	/// Normalizes the plain midpoint (a + b) / 2 back onto the unit sphere.
	/// </summary>
	public static Vector3 GetMiddleSpherepoint(Vector3 a, Vector3 b)
	{
		return (a + (b - a) * 0.5f).normalized;
	}

	/// <summary>
	/// Averages the members' screen positions and returns zero for an empty group. Every member
	/// needs a live transform and Camera.main must exist.
	/// </summary>
	public Vector3 GetAvgScreenPos()
	{
		if(members.size == 0)
			return Vector3.zero;
		Vector3 avgPos = Vector3.zero;
		for(int i = 0; i < members.size; ++i)
		{
			avgPos += Camera.main.WorldToScreenPoint(members[i].transform.position);
		}
		return avgPos/(float)members.size;
	}
	
	/// <summary>
	/// Returns the world-space average of member positions, or zero for an empty group.
	/// </summary>
	public Vector3 GetAvgMapPos()
	{
		if(members.size == 0)
			return Vector3.zero;
		Vector3 avgPos = Vector3.zero;
		for(int i = 0; i < members.size; ++i)
		{
			avgPos += members[i].transform.position;
		}
		return avgPos/(float)members.size;
	}

	#endregion Methods
}
