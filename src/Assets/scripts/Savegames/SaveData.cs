/*
 * Holds the progress values kept in a save file; as ISerializable, the binary formatter calls
 * GetObjectData to write three named values and the (info, ctxt) constructor to read them back.
 */
using UnityEngine;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

[System.Serializable]
public class SaveData : ISerializable {
	public float score = 42;
	public int levelReached = 3;
	public bool foundGem1 = false;
	/// <summary>
	/// position is neither written nor read, so it is null after a load.
	/// </summary>
	public Transform position;
	
	public SaveData() {
		
	}
	public SaveData (SerializationInfo info, StreamingContext ctxt) {
		// deserializing
		
		foundGem1 = (bool)info.GetValue("foundGem1", typeof(bool));
		score = (float)info.GetValue("score", typeof(float));
		levelReached = (int)info.GetValue("levelReached", typeof(int));

	} 
	public void GetObjectData (SerializationInfo info, StreamingContext ctxt) {
		// serializing

		info.AddValue("foundGem1", foundGem1);
		info.AddValue("score", score);
		info.AddValue("levelReached", levelReached);
	}
}
