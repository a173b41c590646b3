/*
 * Keeps the allowed player color names with their hex strings and, as a component, one material
 * per color assigned in the inspector. Names are matched exactly, case included. Unknown names
 * fall back to the White entry.
 */
using UnityEngine;

public class PlayerMaterial : MonoBehaviour {
	public const string defaultColor = "White";
	/// <summary>
	/// validColors and validColorsStr are parallel arrays: each index pairs a name with its hex
	/// string, so both must keep the same length and order.
	/// </summary>
	public static readonly string[] validColors = new string[]{"Red", "Blue", "Green", "Orange", "Yellow", "Lila", "Silver", "White"};
	public static readonly string[] validColorsStr = new string[]{"FF0000", "0000FF", "00FF00", "FF7F00", "EDED00", "8400FF", "8C0C8C", "FFFFFF"};
	//											                Red,   Blue,  Green, Orange, Yellow, Lila,  Silver, White
	
	public static string ColorStr(string collorName) {
		for(int i = 0; i < validColors.Length; i++) 
			if(validColors[i] == collorName) return validColorsStr[i];
		// When no name matches, returns the final entry of the hex array.
		return validColorsStr[validColorsStr.Length-1];		//else return default color	
	}
	
	[SerializeField] public Material Red;
	[SerializeField] public Material Blue;
	[SerializeField] public Material Green;
	[SerializeField] public Material Yellow;
	[SerializeField] public Material Orange;
	[SerializeField] public Material Lila;
	[SerializeField] public Material White;
	[SerializeField] public Material Silver;
	
	void Start () {
	}
	
	void Update () {	
	}
	
	public Material[] GetPlayerMaterials() {
		// Fills eight slots in a fixed order. At the last two indices this order differs from
		// validColors, so an index into one array does not address the same color in the other.
		Material[] materials = new Material[8];
		materials[0] = this.Red;
		materials[1] = this.Blue;
		materials[2] = this.Green;
		materials[3] = this.Orange;
		materials[4] = this.Yellow;
		materials[5] = this.Lila;
		materials[6] = this.White;
		materials[7] = this.Silver;
		return materials;
	}
	
	public Material GetPlayerMaterial(string matName) {
		switch(matName){
			case "Red": 	return this.Red;
			case "Blue": 	return this.Blue;
			case "Green": 	return this.Green;
			case "Orange": 	return this.Orange;
			case "Yellow": 	return this.Yellow;
			case "Lila": 	return this.Lila;
			case "Silver": 	return this.Silver;
			// Any unlisted name, null included, returns the White material.
			default:		return this.White;	
		}
	}
	
	public static bool IsValidColor(string color) {
		foreach(string c in validColors) {
			if(c == color) return true;
		}
		return false;
	}
}
