using UnityEngine;

public class Btn_RouteItem : MonoBehaviour {
	
	/* remote and local references */
	public RouteItem routeItem;
	public Unit activeUnitUnit;
	
	// Use this for initialization
	void Start () {}
	
	void Update () {
	}
	
	void OnPress(bool isPressed) {
		if (isPressed) {
			if (activeUnitUnit == null || routeItem == null) {  return;  }
			LevelEngine.IgnoreInputs();
			
			// delete route item/block
			if (KeyCombinationsHandler.Check("DeleteTarget", KeyCombination.WhenEvent.OnPress)) {
				// Dummy items cannot be deleted.
				if (routeItem.getRouteItemType() == RouteItem.RouteItemType.dummy) { return; }
				// A non-zero BlockID removes the whole block; it is copied to an array first so
				// the loop does not walk a collection the removals may change.
				if (routeItem.BlockID != 0) {
					RouteItem[] block = activeUnitUnit.GetRouteBlock(routeItem.BlockID).ToArray();
					foreach (RouteItem ri in block) {  activeUnitUnit.RemoveRouteItem(ri);  }
				} else {
					activeUnitUnit.RemoveRouteItem(routeItem);
				}
				
			}
			// center on route item
			else if (KeyCombinationsHandler.Check("CenterOnTarget", KeyCombination.WhenEvent.OnPress) && CamMovement.Instance) {
				// Delete wins when both combinations match; centering also needs a camera
				// instance.
				switch (routeItem.getRouteItemType()) {
					// some item types with target
					case RouteItem.RouteItemType.movement:
					case RouteItem.RouteItemType.buildStation:
					case RouteItem.RouteItemType.finalizeBuild:
					case RouteItem.RouteItemType.load:
					case RouteItem.RouteItemType.unload:
						CamMovement.Instance.setCenterHard(routeItem.getTarget().transform.position);
						break;
					
					// if module: center on unit
					case RouteItem.RouteItemType.buildModule:
						// Module targets are centered on their parent, the unit carrying the
						// module.
						CamMovement.Instance.setCenterHard(routeItem.getTarget().transform.parent.position);
						break;
					
					// return unit center
					case RouteItem.RouteItemType.buildUnit:
						// Unit builds center on the building unit itself rather than a target.
						CamMovement.Instance.setCenterHard(activeUnitUnit.transform.position);
						break;
					
					// do nothing for other item types
					default:
						break;
				}
			}
		}
	}
}
