using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Base AI for one owner. Spawn rules come from tiers that follow one another over time.
/// </summary>
public class AIPlayer : MonoBehaviour
{
	/// <summary>
	/// Tiers in order, each lasting `duration` seconds after start. The last tier is kept
	/// indefinitely.
	/// </summary>
	[SerializeField] protected AIPlayerTier[] tiers;

	// TierUnit to spource
	protected List<TierTemplateID> templatesToSpawn;
    // Additional
    protected AFPlayer subjectPlayer;
    protected bool initialized = false;
    // AIBattles
    public AIBehaviour lastHelpRequested;
    public GameObject lastAttakedTarget;
    public GameObject lastSpottedTarget;

    protected static List<AIPlayer> allAIPlayer;
    private static Dictionary<string, int> armorToArmorValue;

	/// <summary>
	/// -1 until UpdateTierStatus has run. ActualTier and the spawn logic need at least one tier.
	/// </summary>
	protected int tierIndex = -1;
    protected float startTime;
    protected float timeInTier;
	
	/// <summary>
	/// Queue entry: tier, tier-unit index and delay in seconds before spawning.
	/// </summary>
	protected class TierTemplateID
	{
		public int tierIndex;
		public int tierUnitIndex;
		public float constructTime;
		public TierTemplateID(int tierIndex, int tierUnitIndex, float constructTime)
		{
			this.tierIndex = tierIndex;
			this.tierUnitIndex = tierUnitIndex;
			this.constructTime = constructTime;
		}
	}

	protected float sleepTime = 10.0f;
    protected Vector3 lastPointOfAttack = Vector3.zero;
	/// <summary>
    /// Properties
    /// </summary>
    public AIPlayerTier ActualTier {
		get {
			UpdateTierStatus();
			return tiers[tierIndex];
		}
	}
    public Vector3 LastPointOfAttack { get { return lastPointOfAttack; } }

    public void SetStartTime()
    {
        startTime = Time.time;
    }
    public float TimeSinceStart
    {
        get { return Time.time - startTime; }
    }

    protected void Awake()
    {
        if (allAIPlayer == null)
        {
            allAIPlayer = new List<AIPlayer>();
        }
    }

    protected void Start()
    {
        // The owner comes from the Unit on this GameObject. The component is destroyed for human
        // or remotely handled owners.
        subjectPlayer = gameObject.GetComponent<Unit>().Owner;
        if (subjectPlayer.playerType == AFPlayer.Type.human)
        {
            UnityEngine.Object.Destroy(this);
            return;
        }
        if (!subjectPlayer.IsHandledByLocalClient())
        {
            UnityEngine.Object.Destroy(this);
            return;
        }
        // Registers as the owner's AI, which AIBehaviour looks up.
        subjectPlayer.aiPlayer = this;

        SetStartTime();
        initialized = true;
        allAIPlayer.Add(this);
        // First tick after 5 s. sleepTime is read here, so subclasses set it in Awake.
        InvokeRepeating("OnTick", 5.0f, sleepTime);
    }

    protected void OnDestroy()
    {
        CancelInvoke("OnTick");
        allAIPlayer.Remove(this);
    }

	protected virtual void OnTick()
	{
		UpdateTierStatus();
	}

    protected void UpdateTierStatus()
    {
        // Walks the tiers and sums durations. With durations 60/120/300, at 150 s the tier is 1
        // and timeInTier is 90. At 600 s, past the 480 s total, it falls back to the last tier
        // with timeInTier 420, counted from that tier's start.
        tierIndex = -1;
        float totalDuration = 0;
        for (int i = 0; i < tiers.Length && tierIndex < 0; i++)
        {
            if (TimeSinceStart < (totalDuration + tiers[i].duration))
            {
                tierIndex = i;
            }
            else
            {
                totalDuration += tiers[i].duration;
            }
        }
		if(tierIndex < 0 || tierIndex > (tiers.Length - 1))
		{
			tierIndex = (tiers.Length - 1);
			totalDuration -= tiers[tierIndex].duration;
		}
        timeInTier = TimeSinceStart - totalDuration;
    }

    public virtual void MsgHandler(string msgKey, Unit u, MCargo.CargoBox[] goods)
	{
		switch(msgKey)
		{
            // Both attack and destruction messages update lastPointOfAttack.
            case "IGSM-UnderAttack": 
                {
                    lastPointOfAttack = u.transform.position;
                }
				break;
            case "IGSM-Destroyed": 
                {
                    lastPointOfAttack = u.transform.position;
				}
                break;
            default: break;
		}
	}

	public static AIPlayer FindAIPlayerFor(AFPlayer player)
	{
		foreach (AIPlayer aip in allAIPlayer)
		{
			// The null check skips destroyed entries still in the list.
			if (aip != null && aip.subjectPlayer.Equals(player))
			{
				return aip;
			}
		}
		return null;
	}

	public void LoadTiersFromXMLFile(string filepath)
    {
        XmlDocument xmlDoc = new XmlDocument();
        // A missing file leaves the current tiers untouched.
        if (!System.IO.File.Exists(filepath))
        {
            return;
        }
        xmlDoc.Load(filepath);
        XmlElement xmlElemData = xmlDoc.DocumentElement;

        XmlNode[] xmlElemTierList = XmlParserGameObject.GetChildElementsByTagName(xmlElemData, AIPlayerTier.XMLTagName);
        // Loading replaces all tiers.
        tiers = new AIPlayerTier[xmlElemTierList.Length];
        for (int i = 0; i < xmlElemTierList.Length; i++)
        {
            tiers[i] = new AIPlayerTier((XmlElement)xmlElemTierList[i]);
        }
    }

    public void SaveTiersAsXMLToFile(string filepath)
    {
        XmlDocument xmlDoc = new XmlDocument();

        XmlDeclaration xmlDeclaration = xmlDoc.CreateXmlDeclaration("1.0", null, null);
        xmlDoc.AppendChild(xmlDeclaration);

        XmlElement xmlElemData = xmlDoc.CreateElement("aiPlayerTiers");
        xmlDoc.AppendChild(xmlElemData);

        if (tiers != null)
        {
            for (int i = 0; i < tiers.Length; i++)
            {
                tiers[i].SaveToXML(xmlDoc, xmlElemData);
            }
        }
        xmlDoc.Save(filepath);
    }
}

[System.Serializable]
public class AIPlayerTier
{
    public const string XMLTagName = "aiPlayerTier";

    public string description = String.Empty;
    public float duration;
    public int unitLimit = 100;
	public int minWaveSize = 5;

	public AIPlayerTierUnit[] tierUnits;

	public AIPlayerTier(XmlElement xmlElemTier)
    {
        LoadFromXML(xmlElemTier);
    }

    public void LoadFromXML(XmlElement xmlElemTier)
    {
        // A wrong tag name leaves the fields unchanged.
        if (xmlElemTier.Name != XMLTagName)
        {
            return;
        }
        description = xmlElemTier.GetAttribute("description");
        duration = XmlParserGameObject.ParseNumber(xmlElemTier.GetAttribute("duration"), 60.0f);
        unitLimit = XmlParserGameObject.ParseNumber(xmlElemTier.GetAttribute("unitLimit"), 100);
        minWaveSize = XmlParserGameObject.ParseNumber(xmlElemTier.GetAttribute("minWaveSize"), 5);
        // Only the first "tierUnits" element is read; GetElementsByTagName searches all
        // descendants.
        XmlElement xmlElemTierUnitList = (XmlElement)xmlElemTier.GetElementsByTagName("tierUnits")[0];
        XmlNode[] xmlElemTierUnitData = XmlParserGameObject.GetChildElementsByTagName(xmlElemTierUnitList, AIPlayerTierUnit.XMLTagName);
        tierUnits = new AIPlayerTierUnit[xmlElemTierUnitData.Length];
        for (int i = 0; i < xmlElemTierUnitData.Length; i++)
        {
            tierUnits[i] = new AIPlayerTierUnit((XmlElement)xmlElemTierUnitData[i]);
        }
    }

    public void SaveToXML(XmlDocument xmlDoc, XmlElement xmlElemParent)
    {
        XmlElement xmlElemTier = xmlDoc.CreateElement(XMLTagName);
        xmlElemParent.AppendChild(xmlElemTier);
        xmlElemTier.SetAttribute("description", description);
        xmlElemTier.SetAttribute("duration", duration.ToString());
        xmlElemTier.SetAttribute("unitLimit", unitLimit.ToString());
		xmlElemTier.SetAttribute("minWaveSize", minWaveSize.ToString());
        XmlElement xmlElemTierUnits = xmlDoc.CreateElement("tierUnits");
        xmlElemTier.AppendChild(xmlElemTierUnits);

        if (tierUnits != null)
        {
            for (int i = 0; i < tierUnits.Length; i++)
            {
                tierUnits[i].SaveToXML(xmlDoc, xmlElemTierUnits);
            }
        }
    }
}

[System.Serializable]
public class AIPlayerTierUnit
{
	public const string XMLTagName = "aiPlayerTierUnit";
	
	public string description = String.Empty;
	public UnitTemplate unitTemplate;

	public int baseCount = 1;
	public int countIncrement = 0;
	public float intervallTime = 60.0f;
	public int maxSpawnCount = 10;
	// counts spawend units
	private int spawend;

	public AIPlayerTierUnit(XmlElement xmlElemTierUnit)
    {
        LoadFromXML(xmlElemTierUnit);
    }

	public AIPlayerTierUnit(UnitTemplate unitTemplate, int baseCount, int countIncrement, float intervallTime, int maxSpawnCount)
	{
		this.unitTemplate = unitTemplate;
		this.baseCount = baseCount;
		this.countIncrement = countIncrement;
		this.intervallTime = intervallTime;
		this.maxSpawnCount = maxSpawnCount;
	}

	#region Properties
	public int unitsSpawend
	{
		get {return spawend;}
		// The tally never goes below 0.
		set {spawend = Mathf.Clamp(value, 0, Int32.MaxValue);}
	}
	#endregion

	/// <summary>
	/// Returns how many more units are allowed; callers only test for &gt; 0, and the result can be
	/// negative. With maxSpawnCount 0 there is no cap and live units of the template are counted.
	/// Otherwise this entry's own tally is counted. Example: baseCount 2, increment 1, interval 60,
	/// 150 s in tier gives 2·1 + 2 = 4 allowed; with 3 already spawned, 1 remains.
	/// </summary>
	public int CanSpawnN(AFPlayer player, int unitLimit, float timeInTier)
	{
		if (timeInTier < 0)
		{
			return 0;
		}

		// A non-positive interval is reset to 60 in place so the division cannot be by zero.
		if(intervallTime <= 0)
        {
            intervallTime = 60.0f;
        }

        // When the player is at or over unitLimit, nothing may spawn.
        if (player.PlayerUnitCount < unitLimit)
		{
			if (maxSpawnCount == 0)
			{
				return (int)(timeInTier / intervallTime) * countIncrement  + baseCount - player.PlayerUnitCountOf(unitTemplate.name);
			}
			else if (spawend >= maxSpawnCount)
			{
				return 0;
			}
			else
			{
				return (int)(timeInTier / intervallTime) * countIncrement + baseCount - spawend;
			}
		}
		return 0;
	}
	public bool CanSpawn(AFPlayer player, int unitLimit, float timeInTier)
	{
		if (timeInTier < 0)
		{
			return false;
		}

		if(intervallTime <= 0)
        {
            intervallTime = 60.0f;
        }
		
		return (CanSpawnN(player, unitLimit, timeInTier) > 0);
    }

	public void LoadFromXML(XmlElement xmlElemTierUnit)
	{
		if (xmlElemTierUnit.Name != XMLTagName)
		{
			return;
		}
		description = xmlElemTierUnit.GetAttribute("description");
		// The template is resolved by name.
		unitTemplate = LevelEngine.GetNwITemplate(xmlElemTierUnit.GetAttribute("unitTemplateName"));
		baseCount = XmlParserGameObject.ParseNumber(xmlElemTierUnit.GetAttribute("baseCount"), 1);
		countIncrement = XmlParserGameObject.ParseNumber(xmlElemTierUnit.GetAttribute("countIncrement"), 0);
        intervallTime = XmlParserGameObject.ParseNumber(xmlElemTierUnit.GetAttribute("intervallTime"), 60.0f);
        maxSpawnCount = XmlParserGameObject.ParseNumber(xmlElemTierUnit.GetAttribute("maxSpawnCount"), 10);
    }
	
	public void SaveToXML(XmlDocument xmlDoc, XmlElement xmlElemParent)
	{
        XmlElement xmlElemTierUnit = xmlDoc.CreateElement(XMLTagName);
        xmlElemParent.AppendChild(xmlElemTierUnit);
        xmlElemTierUnit.SetAttribute("description", description);
        xmlElemTierUnit.SetAttribute("unitTemplateName", unitTemplate.name);
        xmlElemTierUnit.SetAttribute("baseCount", baseCount.ToString());
        xmlElemTierUnit.SetAttribute("countIncrement", countIncrement.ToString());
        xmlElemTierUnit.SetAttribute("intervallTime", intervallTime.ToString());
        xmlElemTierUnit.SetAttribute("maxSpawnCount", maxSpawnCount.ToString());
    }
}
