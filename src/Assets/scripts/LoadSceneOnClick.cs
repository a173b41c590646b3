/*
 * Loads the scene named in LevelToLoad when a mouse click on this object is released.
 */
using UnityEngine;

public class LoadSceneOnClick : MonoBehaviour {
	public string LevelToLoad;

	void OnMouseUp()
	{
		Application.LoadLevel(LevelToLoad);
	}

	void OnMouseEnter()
	{
	}

	void OnMouseLeave()
	{
	}
}
