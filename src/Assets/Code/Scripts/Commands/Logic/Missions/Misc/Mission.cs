/*
 * Loads a mission from an XML file and evaluates its win and lose conditions for a player. The
 * path-only constructor first spawns the map objects listed under the root's objects element
 * through MissionHandler, then parses the mission whose id matches the root's start attribute. The
 * two-argument constructor only parses the named mission. ParseMissionFromXMLFile fills the
 * success and fail lists through the recursive ParseConditionFromXML and sets initialized only
 * once both sections have parsed. Until then, every check returns false and every status string is
 * empty. Objects are spawned before parsing because the DominateObjects and CollectObjects
 * conditions look up mission objects by key when they are parsed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using UnityEngine;

public class Mission
{
	string name;
	string desc;

	/// <summary>
	/// Any single condition in this list being true counts as success (see CheckSuccsess), and the
	/// fail list works the same way.
	/// </summary>
	List<Condition> succsess;
	string succsessAction;
	List<Condition> fail;
	string failAction;

	bool initialized;

	public Mission(string filepath)
	{
        // Starts false so that any early return below leaves the mission uninitialized.
        initialized = false;
		//Load the xml file-> extract all objects and put them in their place in the level
		try
		{
			// Returns null when the file does not exist; a malformed file throws an XmlException,
			// which is caught at the end of this constructor.
			XmlElement root = GetMissionsXmlElement(filepath);

			if (root == null) 
			{
				Debug.Log("Mission file not found: " + filepath);
				return;
			}

			XmlNodeList nodesObjects = root.GetElementsByTagName("objects");
			if (nodesObjects.Count > 0)
			{
				// Only the first objects element is read.
				XmlNodeList nodesObject = ((XmlElement)nodesObjects[0]).GetElementsByTagName("object");
				if (nodesObject.Count > 0)
				{
					for (int i = 0; i < nodesObject.Count; i++)
					{
						XmlElement xmlObj = (XmlElement)nodesObject[i];

                        // Object name in the current language, falling back to the first lang
                        // entry or an empty string.
                        string objectName = GetTranslatedTagContent(xmlObj, "name", 0, Localization.instance.currentLanguage);

						string key = xmlObj.GetAttribute("key");
						string posStr = xmlObj.GetAttribute("position");
						// Vector3.forward marks that no position was set. A position that is
						// neither "random" nor three slash-separated parts leaves it unchanged,
						// and the object is skipped below; for example "10/0/-5" gives (10, 0,
						// -5), while "10/0" is skipped.
						Vector3 position = Vector3.forward;
						if (posStr == "random") //Generate random position
						{
							// Each axis is drawn uniformly from -800 to 800.
							position.x = UnityEngine.Random.Range(-800f, 800f);
							position.y = UnityEngine.Random.Range(-800f, 800f);
							position.z = UnityEngine.Random.Range(-800f, 800f);
						}
						else
						{
							string[] splas = posStr.Split('/');
							if (splas.Length == 3)
							{
                                // A part that does not parse becomes 0 through the fallback.
                                position.x = ParseNumber(splas[0], 0f);
                                position.y = ParseNumber(splas[1], 0f);
                                position.z = ParseNumber(splas[2], 0f);
							}
						}
                        string templateName = xmlObj.GetAttribute("templateName");
                        // A missing attribute arrives as an empty string, which fails to convert,
                        // so the radius defaults to 0.
                        float scanRadius = ParseNumber(xmlObj.GetAttribute("scanRadius"), 0f);
                        GamePiece.FoWModes visibility = GamePiece.FoWModes.visible;
                        // A missing or unknown visibility value keeps visible.
                        switch (xmlObj.GetAttribute("visibility"))
                        {
                            case "visible":
                                visibility = GamePiece.FoWModes.visible;
                                break;
                            case "discover":
                                visibility = GamePiece.FoWModes.discover;
                                break;
                            case "fow":
                                visibility = GamePiece.FoWModes.fow;
                                break;
                        }

						// Defaults to 100 when the attribute is missing or not an integer.
						int dominationCap = ParseNumber(xmlObj.GetAttribute("dominationCap"), 100);

						// An object is created only when it has a key, a template and a set
						// position and a MissionHandler exists; otherwise it is skipped without a
						// message.
						if (!string.IsNullOrEmpty(key) &&
							!string.IsNullOrEmpty(templateName) &&
							position != Vector3.forward &&
							MissionHandler.Instance != null)
						{
                            MissionObject mo = MissionHandler.Instance.InstantiateMissionObject(templateName,
                                position, key, objectName, scanRadius,
								xmlObj.GetAttribute("shrinkingDomination") == "true",
								dominationCap,
								visibility);
							// A null object ends the constructor here, so no mission is parsed and
							// Initialized stays false.
							if (mo == null) return;
                        }
                    }
				}
			}

            // The mission to load is named by the root element's start attribute.
            ParseMissionFromXMLFile(filepath, root.GetAttribute("start"));
		}
		catch (XmlException xmle)
		{
			// Only XmlException is caught here; it is reported in chat with its line and position,
			// and other exceptions propagate.
			Chat.Instance.AddNewSystemMessage("Missionfile: '" + filepath + "' corrupt\n"
				+ xmle.Message + "\nat Line: " + xmle.LineNumber + ":" + xmle.LinePosition);
		}
	}

	/// <summary>
	/// Skips object spawning, so DominateObjects and CollectObjects conditions only find objects
	/// that MissionHandler already holds.
	/// </summary>
	public Mission(string filepath, string missionName)
	{
		ParseMissionFromXMLFile(filepath, missionName);
	}

	public string Name { get { return name; } }
	public string Desc { get { return desc; } }

	public string SuccsessAction { get { return succsessAction; } }
	public string FailAction { get { return failAction; } } 

	public bool Initialized { get { return initialized; } }

	/// <summary>
	/// Returns false at the first structural problem, leaving initialized false. The mission needs
	/// exactly one success and exactly one fail element, each with a non-empty action attribute and
	/// at least one child node. GetElementsByTagName also counts nested descendants with those
	/// names.
	/// </summary>
	private bool ParseMissionFromXMLFile(string filepath, string missionId)
	{
        initialized = false;

		succsess = new List<Condition>();
		fail = new List<Condition>();

		XmlElement root = GetMissionsXmlElement(filepath);
		if (root == null) return false;
		XmlNodeList missionList = root.GetElementsByTagName("mission");
		XmlElement mission = null;
		// The first mission element with a matching id wins, and the loop stops once one is found.
		for (int i = 0; i < missionList.Count && mission == null; i++)
		{
			if (((XmlElement)missionList[i]).GetAttribute("id") == missionId)
			{
				mission = (XmlElement)missionList[i];
			}
		}

		if (mission == null)
		{
			return false;
		}

		name = GetTranslatedTagContent(mission, "name", 0, Localization.instance.currentLanguage);
		desc = GetTranslatedTagContent(mission, "desc", 0, Localization.instance.currentLanguage);
		
		XmlNodeList nodesSuccsess = mission.GetElementsByTagName("success");
		if (nodesSuccsess == null) return false;
		if (nodesSuccsess.Count != 1) return false;
		XmlElement xmlSuccsess = (XmlElement)nodesSuccsess[0];

		succsessAction = xmlSuccsess.GetAttribute("action");
		if (string.IsNullOrEmpty(succsessAction)) return false;

		XmlNodeList xmlSuccsessNodes = xmlSuccsess.ChildNodes;
		if (xmlSuccsessNodes == null) return false;
		// Only condition children are parsed; other child nodes are skipped but still satisfy this
		// non-empty check.
		if (xmlSuccsessNodes.Count == 0) return false;
		for (int j = 0; j < xmlSuccsessNodes.Count; j++)
		{
			if (xmlSuccsessNodes[j].Name == "condition")
			{
				succsess.Add(ParseConditionFromXML((XmlElement)xmlSuccsessNodes[j]));
			}
		}

		XmlNodeList nodesFail = mission.GetElementsByTagName("fail");
		if (nodesFail == null) return false;
		if (nodesFail.Count != 1) return false;
		XmlElement xmlFail = (XmlElement)nodesFail[0];
		failAction = xmlFail.GetAttribute("action");
		if (string.IsNullOrEmpty(failAction)) return false;

		XmlNodeList xmlFailNodes = xmlFail.ChildNodes;
		if (xmlFailNodes == null) return false;
		if (xmlFailNodes.Count == 0) return false;
		for (int j = 0; j < xmlFailNodes.Count; j++)
		{
			if (xmlFailNodes[j].Name == "condition")
			{
				fail.Add(ParseConditionFromXML((XmlElement)xmlFailNodes[j]));
			}
		}
		// Reached only after both lists have been built.
		initialized = true;
		return true;
	}

	private XmlElement GetMissionsXmlElement(string filepath)
	{
		XmlDocument document = new XmlDocument();
		// With no resolver, Load does not fetch external DTDs or entities.
		document.XmlResolver = null;
		if (!File.Exists(filepath))
		{
			return null;
		}

		// A malformed file throws XmlException; only the path-only constructor catches it.
		document.Load(filepath);

		return document.DocumentElement;
	}

    /// <summary>
    /// An empty, non-numeric or out-of-range string returns the fallback; for example "abc" with
    /// fallback 100 gives 100.
    /// </summary>
    private int ParseNumber(string valueStr, int fallback)
    {
        int value = 0;
        try
        {
            value = Convert.ToInt32(valueStr);
        }
        catch
        {
            value = fallback;
        }
        return value;
    }

    /// <summary>
    /// Uses the invariant culture, so "1.5" parses as 1.5 whatever the system locale is.
    /// </summary>
    private float ParseNumber(string valueStr, float fallback)
    {
        float value = 0;
        try
        {
            value = Convert.ToSingle(valueStr, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch
        {
            value = fallback;
        }
        return value;
    }

    /// <summary>
    /// Takes the tagIndex-th element named tagName anywhere under the root, then returns the text
    /// of its lang child whose key equals languageKey. If none matches, the first lang entry is
    /// used, and if there is none, an empty string; for example, asking for "de" when only "en"
    /// exists returns the "en" text.
    /// </summary>
    public static string GetTranslatedTagContent(XmlElement xmlRootElem, string tagName, int tagIndex, string languageKey)
    {
        XmlNodeList nodeTagName = xmlRootElem.GetElementsByTagName(tagName);
        if (nodeTagName == null)
        {
            return string.Empty;
        }
        if (tagIndex < nodeTagName.Count)
        {
            XmlNodeList nodeList = ((XmlElement)nodeTagName[tagIndex]).GetElementsByTagName("lang");
            if (nodeList == null)
            {
                return string.Empty;
            }
            for (int i = 0; i < nodeList.Count; i++)
            {
                if (((XmlElement)nodeList[i]).GetAttribute("key") == languageKey)
                {
                    // found the right content
                    return ((XmlElement)nodeList[i]).InnerText;
                }
            }

            if (nodeList.Count > 0)
            {
                return ((XmlElement)nodeList[0]).InnerText;
            }

            return string.Empty;
        }
        else
        {
            return string.Empty;
        }
    }

	/// <summary>
	/// Maps the type attribute to a Condition, recursing for And and Or; a missing or unknown type
	/// yields ConNever.
	/// </summary>
	private Condition ParseConditionFromXML(XmlElement xmlElemCondition)
	{
		Condition resultCondition = null;
		switch (xmlElemCondition.GetAttribute("type"))
		{
			case "Never": 
			default:
				resultCondition = new ConNever();
				break;
			case "And":
				List<Condition> conditions = new List<Condition>();
				XmlNodeList list = xmlElemCondition.ChildNodes;
				if (list == null) resultCondition = new ConNever();
				else
				{
					// And with no child nodes becomes ConNever; with children but no condition
					// elements, ConLogicAnd gets an empty array.
					if (list.Count == 0) resultCondition = new ConNever();
					else
					{
						for (int i = 0; i < list.Count; i++)
						{
							if (list[i].Name == "condition")
							{
								conditions.Add(ParseConditionFromXML((XmlElement)list[i]));
							}
						}
						resultCondition = new ConLogicAnd(conditions.ToArray());
					}
				}
				break;
			case "Or":
				List<Condition> conditions2 = new List<Condition>();
				list = xmlElemCondition.ChildNodes;
				// Or needs at least two child nodes of any kind, otherwise it becomes ConNever.
				if (list == null) resultCondition = new ConNever();
                else if (list.Count < 2) resultCondition = new ConNever();
                else
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (list[i].Name == "condition")
                        {
                            conditions2.Add(ParseConditionFromXML((XmlElement)list[i]));
                        }
                    }
                    resultCondition = new ConLogicOr(conditions2.ToArray());
                }
				break;
			// TimePlayed counts from MissionHandler's start time, while Time counts from when this
			// condition is parsed; both default to 500 seconds.
			case "TimePlayed":
                if (MissionHandler.Instance != null)
                {
                    resultCondition = new ConTime(ParseNumber(xmlElemCondition.GetAttribute("time"), 500f), MissionHandler.Instance.TimeStart);
                }
                else
                {
                    resultCondition = new ConNever();
                }
				break;
            case "Time":
                resultCondition = new ConTime(ParseNumber(xmlElemCondition.GetAttribute("time"), 500f));
                break;
			case "MainUnitLost":
				resultCondition = new ConPlayerLostMainUnit();
				break;
			case "AllUnitsLost":
				resultCondition = new ConPlayerLostAllUnits();
				break;
			case "AllUnitsLostOf":
				resultCondition = new ConPlayerLostAllUnitsOfClass(xmlElemCondition.GetAttribute("templateName"));
				break;
			case "NoEnemysLeft":
				resultCondition = new ConPlayerEnemysAreDead();
				break;
			case "OtherTeamMemberWon":
				resultCondition = new ConPlayerStatus(ConPlayerStatus.Mode.otherTeamMember, AFPlayer.Status.won);
				break;
			case "OtherPlayerWon":
				resultCondition = new ConPlayerStatus(ConPlayerStatus.Mode.other, AFPlayer.Status.won);
				break;
			case "OwnTeamMemberWon":
				resultCondition = new ConPlayerStatus(ConPlayerStatus.Mode.ownTeamMember, AFPlayer.Status.won);
				break;
			case "OtherTeamMemberLost":
				resultCondition = new ConPlayerStatus(ConPlayerStatus.Mode.otherTeamMember, AFPlayer.Status.dead);
				break;
			case "OtherPlayerLost":
				resultCondition = new ConPlayerStatus(ConPlayerStatus.Mode.other, AFPlayer.Status.dead);
				break;
			case "OwnTeamMemberLost":
				resultCondition = new ConPlayerStatus(ConPlayerStatus.Mode.ownTeamMember, AFPlayer.Status.dead);
				break;
			case "NUnitsOf":
                // A missing or invalid number defaults to 0.
                resultCondition = new ConPlayerHasNUnitOfClass(xmlElemCondition.GetAttribute("templateName"), ParseNumber(xmlElemCondition.GetAttribute("number"), 0));
				break;
			case "DominateObjects":
			{
				if (MissionHandler.Instance != null)
				{
					// The objectKeys attribute is passed to MissionHandler unchanged; a null
					// result turns the condition into ConNever.
					MissionObject[] objectKeystones = MissionHandler.Instance.GetMissionObjects(xmlElemCondition.GetAttribute("objectKeys"));
					if (objectKeystones != null)
					{
                        resultCondition = new ConPlayerDominatesObject(objectKeystones, ParseNumber(xmlElemCondition.GetAttribute("limit"), 0));
					}
					else
					{
						resultCondition = new ConNever();
					}
				}
				else
				{
					resultCondition = new ConNever();
				}
			} break;
			case "CollectObjects":
			{
				if (MissionHandler.Instance != null)
				{
					MissionObject[] objectKeystones = MissionHandler.Instance.GetMissionObjects(xmlElemCondition.GetAttribute("objectKeys"));
					MissionObject objectTargetKeystone = MissionHandler.Instance.GetMissionObject(xmlElemCondition.GetAttribute("objectTargetKey"));

					// Both the collected objects and the target must resolve, or the condition
					// becomes ConNever.
					if (objectKeystones != null && objectTargetKeystone != null)
					{
						resultCondition = new ConObjectsInProximityToObject(objectKeystones, objectTargetKeystone);
					}
					else
					{
						resultCondition = new ConNever();
					}
				}
				else
				{
					resultCondition = new ConNever();
				}
			} break;
		}

		return resultCondition;
	}

	/// <summary>
	/// Returns false when uninitialized or when the list is empty; otherwise true at the first
	/// condition that holds.
	/// </summary>
	public bool CheckSuccsess(AFPlayer player)
	{
		if (!initialized) return false;

		foreach (Condition cond in succsess)
		{
			if (cond.Check(player)) return true;
		}

		return false;
	}

	public bool CheckFail(AFPlayer player)
	{
		if (!initialized) return false; 

		foreach (Condition cond in fail)
		{
			if (cond.Check(player)) return true;
		}

		return false;
	}

	/// <summary>
	/// Each condition's status key is localized by ToolTip.Parse and the results are joined with
	/// newlines, so two conditions give "A\nB".
	/// </summary>
	public string MissionStatusStringWin(AFPlayer player)
	{
		if (!initialized) return string.Empty; 

		string result = string.Empty;
		for (int i = 0; i < succsess.Count; i++)
		{
            result += "\n" + ToolTip.Parse(succsess[i].StatusString(player), Localization.instance);
		}

		return result != string.Empty ? result.Substring(1) : string.Empty; // Without the first '\n'
	}

	public string MissionStatusStringFail(AFPlayer player)
	{
		if (!initialized) return string.Empty; 

		string result = string.Empty;
		for (int i = 0; i < fail.Count; i++)
		{
            result += "\n" + ToolTip.Parse(fail[i].StatusString(player), Localization.instance);
		}

		return result != string.Empty ? result.Substring(1) : string.Empty; // Without the first '\n'
	}


}
