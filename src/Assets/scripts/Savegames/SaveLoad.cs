/*
 * Writes a SaveData to a file with BinaryFormatter and reads it back, by default from Test.sav in
 * a Savegames folder beside the data path. Both directions install VersionDeserializationBinder,
 * which, when reading, resolves each type name against the running assembly and rejects any type
 * other than SaveData.
 */
using UnityEngine;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

public class SaveLoad {
	public static string currentFilePath = Application.dataPath  +"/../Savegames/Test.sav";
	
	public static void Save(SaveData data) {
		Save(currentFilePath, data);
	}
	public static void Save(string filePath, SaveData data) {
        // FileMode.Create truncates an existing file of the same name.
        Stream stream = File.Open(filePath, FileMode.Create);
        BinaryFormatter bformatter = new BinaryFormatter();
		bformatter.Binder = new VersionDeserializationBinder(); 

        bformatter.Serialize(stream, data);
        stream.Close();
    }
	
	public static SaveData Load() {
		return Load(currentFilePath);
	} 
	public static SaveData Load(string filePath) {
		// This instance is replaced by the deserialized one; if Deserialize throws, finally closes
		// the stream and the exception propagates, so it is not returned.
		SaveData data = new SaveData();
     
        Stream stream = File.Open(filePath, FileMode.Open);
        BinaryFormatter bformatter = new BinaryFormatter();
		bformatter.Binder = new VersionDeserializationBinder(); 

        try {
            data = (SaveData)bformatter.Deserialize(stream);
        } finally {
            stream.Close();
        }
		
		return data;
    }
}

public sealed class VersionDeserializationBinder : SerializationBinder 
{ 
	public override System.Type BindToType(string assemblyName, string typeName)
	{ 
	    if (!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName)) {
            System.Type typeToDeserialize = null; 
			
	        // Using the executing assembly's full name in place of the stored one lets files
	        // written by a build with a different assembly version still resolve.
	        assemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName; 

	        // The following line of code returns the type.
	        typeToDeserialize = System.Type.GetType(string.Format("{0}, {1}", typeName, assemblyName)); 

	        // only the save data type may be read from a save file
	        if (typeToDeserialize != typeof(SaveData)) {
	            throw new SerializationException("Unexpected type in save file: " + typeName);
	        }

	        return typeToDeserialize;
		}
		
		// Reached when either name is empty, letting the formatter fall back to its own type
		// lookup.
		return null;
	} 
}
