/*
 * Converts a GameObject's name and transform to XML and back. It also offers helpers to parse
 * numbers with a fallback, pick direct children by tag and build an MD5 hex digest. A GameObject
 * becomes an element with a caller-chosen tag, a name attribute and a transform child. That child
 * holds position, rotation and scale elements, each with x, y and z attributes written in the
 * invariant culture. Reading walks the same structure, so both directions must use the same tag
 * and attribute names.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System.Xml;


public class XmlParserGameObject{
	public static XmlElement GetXmlElemFromGameObject(XmlDocument xmlDoc, string typ, GameObject gameObject) {
		XmlElement element = xmlDoc.CreateElement(typ);
		element.SetAttribute("name", gameObject.name);
		// Position and rotation are taken in world space and scale as local scale;
		// SetGameObjectFromXmlElem restores them the same way.
		element.AppendChild( XmlParserGameObject.GetXmlElemFromTransform(xmlDoc, gameObject.transform) );
		return element;
	}
	
	public static GameObject SetGameObjectFromXmlElem(GameObject subject, XmlElement element) {
		// A null subject is replaced by a new GameObject, so callers must use the return value.
		if(subject == null) subject = new GameObject();
		subject.name = element.GetAttribute("name");
		// GetElementsByTagName searches all descendants, and the first match is used.
		XmlNodeList nodeList = element.GetElementsByTagName("transform");
		Vector3[] transformVals = XmlParserGameObject.GetTransformFromXmlElem( (XmlElement)nodeList.Item(0) );
		subject.transform.position = transformVals[0];
		subject.transform.rotation = Quaternion.Euler(transformVals[1]);
		subject.transform.localScale = transformVals[2];
		return subject;
	}
	
	public static GameObject GetGameObjectFromXmlElem(XmlElement element) {
		GameObject subject = new GameObject();
		SetGameObjectFromXmlElem(subject, element);
		return subject;
	}
	
	public static XmlElement GetXmlElemFromTransform(XmlDocument xmlDoc, Transform transform) {
		XmlElement element = xmlDoc.CreateElement("transform");
		element.AppendChild( XmlParserGameObject.GetXmlElemFromVector3(xmlDoc, "position", transform.position) );
		// Rotation is stored as Euler angles in degrees and rebuilt with Quaternion.Euler.
		element.AppendChild( XmlParserGameObject.GetXmlElemFromVector3(xmlDoc, "rotation", transform.rotation.eulerAngles) );
		element.AppendChild( XmlParserGameObject.GetXmlElemFromVector3(xmlDoc, "scale", transform.localScale) );
		return element;
	}
	
	public static Vector3[] GetTransformFromXmlElem(XmlElement element) {
		Vector3[] transformVals = new Vector3[3];
		transformVals[0] = GetVector3FromXmlElem( (XmlElement)element.GetElementsByTagName("position").Item(0) );
		transformVals[1] = GetVector3FromXmlElem( (XmlElement)element.GetElementsByTagName("rotation").Item(0) );
		transformVals[2] = GetVector3FromXmlElem( (XmlElement)element.GetElementsByTagName("scale").Item(0) );
		return transformVals;
	}
	
	public static XmlElement GetXmlElemFromVector3(XmlDocument xmlDoc, string name, Vector3 vector) {
		XmlElement xmlVector = xmlDoc.CreateElement(name);
		// The invariant culture keeps the decimal separator a dot whatever the system locale,
		// which matches the parse in GetVector3FromXmlElem.
		xmlVector.SetAttribute("x", vector.x.ToString(System.Globalization.CultureInfo.InvariantCulture)); 
		xmlVector.SetAttribute("y", vector.y.ToString(System.Globalization.CultureInfo.InvariantCulture)); 
		xmlVector.SetAttribute("z", vector.z.ToString(System.Globalization.CultureInfo.InvariantCulture));
		return xmlVector;
	}
	
	public static Vector3 GetVector3FromXmlElem(XmlElement element) {
		return new Vector3( System.Convert.ToSingle(element.GetAttribute("x"), System.Globalization.CultureInfo.InvariantCulture), System.Convert.ToSingle(element.GetAttribute("y"), System.Globalization.CultureInfo.InvariantCulture), System.Convert.ToSingle(element.GetAttribute("z"), System.Globalization.CultureInfo.InvariantCulture) );
	}
	
	/// <summary>
	/// Checks only direct children, unlike GetElementsByTagName, which also finds deeper
	/// descendants.
	/// </summary>
	public static XmlNode[] GetChildElementsByTagName(XmlElement xmlElem, string childrenTagName) {
		List<XmlNode> nodeList = new List<XmlNode>();
		XmlNodeList childNodes = xmlElem.ChildNodes;
		for(int i=0; i<childNodes.Count; i++) {
			if(childNodes[i].Name == childrenTagName) 
				nodeList.Add( childNodes[i] );
		}
		return nodeList.ToArray();
	}
	
	public static int ParseNumber(string valueStr, int fallback) {
		int value = 0;
		try{
			// Parses with the current culture; any conversion exception returns fallback instead.
			value = System.Convert.ToInt32(valueStr);
		}catch{
			value = fallback;
		}
		return value;
	}
	
	public static float ParseNumber(string valueStr, float fallback) {
		float value = 0;
		try{
			// For example "1.5" gives 1.5, and "abc" gives fallback.
			value = System.Convert.ToSingle(valueStr, System.Globalization.CultureInfo.InvariantCulture);
		}catch{
			value = fallback;
		}
		return value;
	}
	
	public static string Md5Sum(string strSubject) {
        System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
        byte[] bytes = encoding.GetBytes(strSubject);
       
        System.Security.Cryptography.MD5CryptoServiceProvider cryptoTransformMD5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
        byte[] hash = cryptoTransformMD5.ComputeHash(bytes);
 
        string md5 = "";
 
        for (int i = 0; i < hash.Length; i++)
        {
            // Each byte becomes lowercase hex padded to two digits; for example 10 gives "a",
            // padded to "0a". The 16 hash bytes therefore give 32 characters.
            md5 += System.Convert.ToString(hash[i], 16).PadLeft(2, '0');
        }
       
        return md5.PadLeft(32, '0');
    }
}
