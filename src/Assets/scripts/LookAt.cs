/*
 * Turns this object each frame to face the target, if one is set.
 */
using UnityEngine;

public class LookAt : MonoBehaviour {
	
	public Transform target;

	void Start () 
	{
	
	}
	
	void Update () 
	{
		if(target != null)
			transform.LookAt(target.position);
	}
}
