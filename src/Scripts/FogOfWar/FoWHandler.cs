using UnityEngine;

// deprecated
public class FoWHandler : MonoBehaviour {

	public enum FoWStatus{ Unseen, Seen, Visible }

	FoWStatus status;

	public FoWStatus GetFoWStatus(){
		return status;
	}
	
	// Use this for initialization
	void Start () {
		status = FoWStatus.Unseen;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// Any collider entering shows the object. Leaving hides it and marks it Seen.
	/// </summary>
	void OnTriggerEnter(Collider other){
		status = FoWStatus.Visible;
		renderer.enabled = true;
	}
	
	
	void OnTriggerExit(Collider other){
		status = FoWStatus.Seen;
		renderer.enabled = false;
	}
}
