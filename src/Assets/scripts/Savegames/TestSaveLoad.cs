/*
 * Mirrors three inspector fields into a SaveData every frame: M saves it to the default path, and
 * L loads it and copies the values back into the fields.
 */
using UnityEngine;

public class TestSaveLoad : MonoBehaviour {
	public float score = 42;
	public int levelReached = 3;
	public bool foundGem1 = false;
	private SaveData savedata;
	
	void Awake () {
		savedata = new SaveData();
	}
	void Update () {
		// Copying before the key checks means a save made this frame carries the current inspector
		// values.
		savedata.foundGem1 = foundGem1;
		savedata.score = score;
		savedata.levelReached = levelReached;
		
		
		if(Input.GetKeyDown(KeyCode.M)) {
			Debug.Log("Saving");
			SaveLoad.Save(savedata);
			Debug.Log("Done");
		}  
		if(Input.GetKeyDown(KeyCode.L)) {
			Debug.Log("Loading");
			savedata = SaveLoad.Load();
			foundGem1 = savedata.foundGem1;
			score = savedata.score;
			levelReached = savedata.levelReached;
			Debug.Log("Done");
		}
	}
}
