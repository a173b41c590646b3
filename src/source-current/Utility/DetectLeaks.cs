/*
 * On every GUI event, counts all loaded objects by their runtime type name and prints one label
 * per type, most frequent first.
 */
using UnityEngine;
using System.Collections.Generic;

public class DetectLeaks: MonoBehaviour
{
	void OnGUI()
	{
		Object[] objects = FindObjectsOfType(typeof(Object));
		Dictionary<string, int> typeCount = new Dictionary<string, int>();
		
		foreach (Object o in objects)
		{
			string typeName = o.GetType().ToString();
			if (typeCount.ContainsKey(typeName))
				typeCount[typeName]++;
			else
				typeCount[typeName]=1;
		}
	
		List<KeyValuePair<string, int>> myList = new List<KeyValuePair<string, int>>(typeCount);
		
		myList.Sort(delegate(KeyValuePair<string, int> firstPair, KeyValuePair<string, int> nextPair)
		{
		    // Comparing the second pair against the first sorts by count in descending order.
		    return (nextPair.Value).CompareTo(firstPair.Value);
		});
 
		foreach(KeyValuePair<string, int> pair in myList){
			GUILayout.Label(pair.Key + ": " + pair.Value);
		}
	}
}
