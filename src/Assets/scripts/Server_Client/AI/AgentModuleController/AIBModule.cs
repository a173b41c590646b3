/*
 * Base component for AI helpers attached to a unit's modules. Every live helper of every subclass
 * is registered in one static list, which the lookups search. Start reads the Unit and AIBehaviour
 * from the parent and the Module from its own object. It removes the component for human-owned
 * units, for units not handled by this client, and when the unit or module is missing. Otherwise
 * it starts a repeating OnTick and joins the list; OnDestroy cancels the tick and leaves the list.
 * Subclasses must call base.Start to be registered.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class handels the subscription for Modules which could be controlled by an AI
/// </summary>
public class AIBModule : MonoBehaviour {
	                
	//Properties
	private Unit subjectUnit;
	private AIBehaviour subjectUnitAIB;
	private Module subjectModule;
	/// <summary>
	/// Seconds between ticks. The setter clamps the value to 1..60, so 120 becomes 60, and restarts
	/// a running repeat so the new interval applies immediately.
	/// </summary>
	private float sleepTime = 10;

	public Unit SubjectUnit {
		get {
			return subjectUnit;
		}
	}
	public AIBehaviour SubjectUnitAIB {
		get {
			return subjectUnitAIB;
		}
	}
	protected Module SubjectModule {
		get {
			return subjectModule;
		}
	}
	public float SleepTime {
		get {
			return sleepTime;
		}
		
		set {
			sleepTime = Mathf.Clamp(value, 1, 60);
			if(IsInvoking("OnTick")) {
				CancelInvoke("OnTick");
				InvokeRepeating("OnTick", sleepTime, sleepTime);
			}
		}
	}
	
	/// <summary>
	/// Created on the first Awake. Lookups that run before any Awake see null.
	/// </summary>
	private static List<AIBModule> allAIBModule;

	// Run check just the beginning
	protected void Awake() {
		if(allAIBModule == null) {
			allAIBModule = new List<AIBModule>();
		}
	}
	
	// Superoverload necessary
	protected void Start() {
		// Get needed components
		subjectUnit = transform.parent.GetComponent<Unit>();
		subjectUnitAIB = transform.parent.GetComponent<AIBehaviour>();
		subjectModule = transform.GetComponent<Module>();
		
		// Remoce Script If not suitable
		if(subjectUnit == null || subjectUnit.Owner.playerType == AFPlayer.Type.human) {
			Destroy(this);
			return;
		}
		if(!subjectUnit.Owner.IsHandledByLocalClient()) {
			Destroy(this);
			return;
		}
		if(subjectUnit == null || subjectModule == null) {
			Destroy(this);
			return;
		}
		
		// Start operation
		InvokeRepeating("OnTick", 10, sleepTime);
		allAIBModule.Add(this);
	}
	
	private void OnDestroy() {
		CancelInvoke("OnTick");
		allAIBModule.Remove(this);
	}
		
	private void Update() {
	
	}

	// Superoverload
	protected virtual void OnTick() {
	}
	
	// Returns every AIB that is idle and in the range given.
	public static T[] FindAllIdle<T>(AFPlayer player, Vector3 position, float sqrDistMax) where T: AIBModule {
		T[] AIBs = FindAllFor<T>(player);
        List<T> AIBIdle = new List<T>();

		if(AIBs == null)
			return AIBIdle.ToArray();
			
        foreach(T AIB in AIBs)
       	{
       		if(AIB.SubjectUnit.Owner.Equals(player)) {
	            if (AIB.SubjectUnit.IsIdle())
	            {
	                if ((position - AIB.transform.position).sqrMagnitude < sqrDistMax)
	                {
	                	AIBIdle.Add(AIB);
	                }
	            }
			}
        }
		
        return AIBIdle.ToArray();
	}

	/// <summary>
	/// sqrDistMin is an upper bound on squared distance and shrinks as nearer candidates are found.
	/// Distance is measured to the unit, not to the module. Returns null if no candidate is inside
	/// the bound.
	/// </summary>
	public static T FindOneNear<T>(AFPlayer player, Vector3 position, float sqrDistMin = float.MaxValue) where T : AIBModule {
		// Handle empty AIB-List
		if(allAIBModule == null)
			return null;
		
		T AIB = null;
		foreach(AIBModule candidate in allAIBModule) {
			if(candidate.SubjectUnit.Owner.Equals(player) && candidate as T) {
				float sqrDistTmp = (position-candidate.SubjectUnit.transform.position).sqrMagnitude;
				if(sqrDistTmp < sqrDistMin) {
					AIB = (T) candidate;
					sqrDistMin = sqrDistTmp;
				}
			}
		}		
		return AIB;
	}
	
	/// <summary>
	/// Returns null before the list exists; otherwise it returns an array, which may be empty.
	/// </summary>
	public static T[] FindAllFor<T>(AFPlayer player) where T : AIBModule {
		// Handle empty AIB-List
		if(allAIBModule == null)
			return null;
		
		List<T> hits = new List<T>();
		foreach(AIBModule candidate in allAIBModule) {
			if(candidate.SubjectUnit.Owner.Equals(player) && candidate as T) {
				hits.Add((T)candidate);
			}
		}
		return hits.ToArray();
	}
}
