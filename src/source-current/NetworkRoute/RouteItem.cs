/*
 * One step of a route: a type, an optional target object, a module, a delay, free-text options and
 * a block number. Every public constructor goes through RouteItemInit, which decides by type which
 * arguments are kept, so values given for a type that does not use them are dropped. Every
 * constructor sets the block number to 0; it can be changed later through BlockID.
 */
using UnityEngine;

[System.Serializable]
public class RouteItem
{
	/// <summary>
	/// Stored as a byte. dummy has no case in RouteItemInit and becomes startMarker.
	/// </summary>
	public enum RouteItemType : byte{ startMarker, movement, buildStation, buildUnit, buildModule, finalizeBuild, load, unload, dummy, wait };
	[SerializeField]
	private RouteItemType routeItemType;
	
	private static int nextBlockID = 0;
	[SerializeField]
	private GameObject target;
	[SerializeField]
	private Module module;
	[SerializeField]
	private float delay;
	[SerializeField]
	private int blockID;
	[SerializeField]
	private string options = string.Empty;
	
	/// <summary>
	/// Each access builds a new instance.
	/// </summary>
	public static RouteItem StartMarker { get{ return new RouteItem(RouteItemType.startMarker, null); } } 
	
	public RouteItem(float _delay) { 
		// A wait item needs no target; its delay is the wait time.
		RouteItemInit(0, RouteItemType.wait, null, _delay, null, string.Empty); 
	}
	
	public RouteItem(RouteItemType _routeItemType, GameObject _target, string _options) { 
		RouteItemInit(0, _routeItemType, _target, 0, null, _options); 
	}
	
	public RouteItem(RouteItemType _routeItemType, GameObject _target) { 
		RouteItemInit(0, _routeItemType, _target, 0, null, string.Empty); 
	}
	
	public RouteItem(RouteItemType _routeItemType, GameObject _target, float _delay) { 
		RouteItemInit(0, _routeItemType, _target, _delay, null, string.Empty); 
	}
	
	public RouteItem(RouteItemType _routeItemType, GameObject _target, float _delay, Module _module) { 
		RouteItemInit(0, _routeItemType, _target, _delay, _module, string.Empty); 
	}

	public RouteItem(RouteItemType _routeItemType, GameObject _target, float _delay, Module _module, string _options) { 
		RouteItemInit(0, _routeItemType, _target, _delay, _module, _options); 
	}
	
	/// <summary>
	/// Copies every field, including the block number.
	/// </summary>
	public RouteItem(RouteItem routeItem) {
		routeItemType = routeItem.routeItemType;
		target = routeItem.target;
		delay = routeItem.delay;
		module = routeItem.module;
		options = routeItem.options;
		blockID = routeItem.blockID;
	}
	
	private void RouteItemInit(int _blockID, RouteItemType _routeItemType, GameObject _target, float _delay, Module _module, string _options) { 
		routeItemType = _routeItemType;
		delay = _delay;
		module = _module;
		blockID = _blockID;
		
		switch(_routeItemType){
		case RouteItemType.startMarker:
			target = null;
			options = string.Empty;
			delay = 0f;
			blockID = 0;
			module = null;
			break;
		case RouteItemType.movement:		// RouteTarget
			target = _target;
			// Retags the target from MovementTarget to RouteTarget; any other tag is kept.
			if(target.tag == "MovementTarget") target.tag = "RouteTarget";
			options = string.Empty;
			break;
		case RouteItemType.buildModule:		//Module.Abilitys
			target = _target;
			options = _options;
			break;
		case RouteItemType.buildStation:	//BuildingSite
		case RouteItemType.buildUnit:		//BuildingSite
		case RouteItemType.finalizeBuild:	//BuildingSite
			target = _target;
			break;
		case RouteItemType.load:				//Anchor
		case RouteItemType.unload:			//Anchor
			target = _target;
			options = _options;
			break;
		case RouteItemType.wait:
			/**nichts wird gesetzt, da wait ohne ziel und options auskommen muss (delay enthält die wartezeit)**/
			break;
		default:
			// Any type without its own case, dummy included, becomes a start marker with no target
			// or options. Delay and module keep the values set above the switch.
			routeItemType = RouteItemType.startMarker;
			target = null;
			options = string.Empty;
			break;
		}
	}
		
	/** Statische Methode - LID für blockI´s**/
	public static int AllocateBlockID() {
		// Increments before returning, so the first call gives 1 and allocated numbers never equal
		// the 0 that constructors set. The counter is static and shared by all items.
		nextBlockID++;
		return nextBlockID;
	}
	
	public RouteItemType getRouteItemType() {
		return routeItemType;
	}
		
	public GameObject getTarget() {
		return target;
	}
	
	public float GetDelay() {
		return delay;
	}
	
	public Module GetModule() {
		return module;
	}
	
	public string getOptions() {
		return options;
	}
	
	public int BlockID { get{ return blockID; } set { blockID = value; } } 
	
	public bool IsValid { 
		// Any type other than wait and startMarker is valid only when it has a target.
		get { return !(target == null && routeItemType != RouteItemType.wait && routeItemType != RouteItemType.startMarker); }
	}
	
}
