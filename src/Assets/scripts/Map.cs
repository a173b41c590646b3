/*
 * Keeps a map's settings and its spawnpoint, asteroid and nebula child groups, and moves them to
 * and from an XML file. ExportToXML writes each child's transform, a prefab name cut from the
 * object name, and that child's own data. ImportFromXML reads the file back, network-instantiates
 * every object, and sends buffered RPCs so that other clients parent each object under the same
 * group. It then tells the level engine that the map is loaded. FindPrefabWithName links the two
 * directions by matching the saved prefab name against the prefab arrays.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml;

public class Map : MonoBehaviour {
	
	[SerializeField]private string mapName;
	[SerializeField]private string mapDescription;
	
	/// <summary>
	/// Default size; it is exported and imported as a Vector3.
	/// </summary>
	private Vector3 mapDimensions = new Vector3(500,400,500);
	private int spawnpoints = 8;
	
	[SerializeField] private GameObject spawnpointPrefab;
	[SerializeField] private GameObject[] asteroidPrefabs;
	[SerializeField] private Material[] asteroidMaterials;
	[SerializeField] private GameObject asteroidSpawnPrefab;
	[SerializeField] private GameObject[] nebulaPrefabs;
	
	[SerializeField] private LevelEngine levelEngine;
	
	private Transform asteroidRoot;		//Objekint to save Asteroids
	private Transform spawnpointRoot;	//Objekint to save Spawnpoint
	private Transform nebulaRoot;		//Objekint to save Nebulas

	public Vector3 MapDimensions
	{
		set{ mapDimensions = value;}
		get{ return mapDimensions; }
	}

	public int Spawnpoints
	{
		// Limited to 2..8, so an imported count of 20 is stored as 8.
		set{ spawnpoints = Mathf.Clamp(value,2,8);}
		get{ return spawnpoints; }
	}

	/// <summary>
	/// Caches the three group children by name; a missing child leaves the field null.
	/// </summary>
	void Start () 
	{
		if(asteroidRoot == null){asteroidRoot = gameObject.transform.FindChild("Asteroids");}
		if(spawnpointRoot == null){spawnpointRoot = gameObject.transform.FindChild("SpawnPoints");}
		if(nebulaRoot == null){nebulaRoot = gameObject.transform.FindChild ("Nebulas");}
	}
	
	void Update () 
	{
	
	}

	public Transform GetSpawnpoint(int spIndex)
	{
		Transform spawnPoints = transform.FindChild("SpawnPoints");
		// Clamps the index to the spawnpoint count, so index 10 with 8 spawnpoints returns child
		// 7.
		return spawnPoints.GetChild(Mathf.Clamp(spIndex,0,(Spawnpoints-1)));
	}
	
	public GameObject[] GetAsteroidPrefabs()
	{
		return asteroidPrefabs;
	}
	public Material[] GetAsteroidMaterials()
	{
		return asteroidMaterials;
	}
	public GameObject GetAsteroidSpawnPrefab()
	{
		return asteroidSpawnPrefab;
	}
	
	public GameObject[] GetNebulaPrefabs()
	{
		return nebulaPrefabs;
	}
	
	public string GetMapName()
	{
		return mapName;
	}
	public void SetMapName( string val )
	{
		mapName = val;
	}

	public void ExportToXML()
	{
		// Repeats the lookups so export works even when it runs before Start.
		if(asteroidRoot == null){asteroidRoot = gameObject.transform.FindChild("Asteroids");}
		if(spawnpointRoot == null){spawnpointRoot = gameObject.transform.FindChild("SpawnPoints");}
		if(nebulaRoot == null){nebulaRoot = gameObject.transform.FindChild ("Nebulas");}
		
		// The file name is the map name plus .xml under the configured map folder.
		string filepath	= GameSettings.pathMap + mapName + ".xml";
		XmlDocument doc = new XmlDocument();
		XmlDeclaration xmlDecl = doc.CreateXmlDeclaration("1.0",null,null);
		doc.AppendChild(xmlDecl);
		
		XmlElement map = doc.CreateElement("map");
		doc.AppendChild(map);
		map.SetAttribute("name",mapName);
		
		XmlElement descr = doc.CreateElement("description");
		descr.AppendChild(doc.CreateTextNode(mapDescription));
		map.AppendChild(descr);
		map.SetAttribute("spawnpointCount",Spawnpoints.ToString());
		
		XmlElement mapDimens = XmlParserGameObject.GetXmlElemFromVector3(doc,"mapDimensions",MapDimensions);
		map.AppendChild(mapDimens);
		
		//spawnpoints eintragen
		XmlElement spawnpoints = doc.CreateElement("spawnpoints");
		map.AppendChild(spawnpoints);
		// Each entry records its position among the children in attribute n.
		for(int i = 0; i < spawnpointRoot.childCount; i++ )
		{
			XmlElement spawnpoint = XmlParserGameObject.GetXmlElemFromGameObject(doc, "spawnpoint",spawnpointRoot.GetChild(i).gameObject);
			spawnpoint.SetAttribute("n", i.ToString() );
			spawnpoints.AppendChild(spawnpoint);
		}
		
		//Spiel Asteroiden ein
		XmlElement asteroids = doc.CreateElement("asteroids");
		map.AppendChild(asteroids);
		for(int i = 0; i < asteroidRoot.childCount; i++ )
		{
			XmlElement asteroid = XmlParserGameObject.GetXmlElemFromGameObject(doc, "asteroid",asteroidRoot.GetChild(i).gameObject);
			asteroid.SetAttribute("n", i.ToString() );
			// Objects whose names begin with AsteroidSpawn are stored under that fixed name and
			// imported from the dedicated spawn prefab.
			if(asteroidRoot.GetChild(i).gameObject.name.StartsWith("AsteroidSpawn"))
			{
				asteroid.SetAttribute("prefabName", "AsteroidSpawn" );
			}
			else
			{
				// Takes the first 11 characters of the object name, which import must match
				// exactly against an asteroid prefab name; a shorter name throws
				// ArgumentOutOfRangeException.
				asteroid.SetAttribute("prefabName", asteroidRoot.GetChild(i).gameObject.name.Substring(0,11) );
			}
			// Needs an Asteroid component on every child, or the call fails on null.
			asteroid.AppendChild( asteroidRoot.GetChild(i).GetComponent<Asteroid>().GetXmlElementCustomization(doc) );
			
			asteroids.AppendChild(asteroid);
		}

		//Spiele Nebelliecken ein
			
		XmlElement nebulas = doc.CreateElement("nebulas");
		map.AppendChild(nebulas);
		for(int i = 0; i < nebulaRoot.childCount; i++ )
		{
			XmlElement nebula = XmlParserGameObject.GetXmlElemFromGameObject(doc, "nebula",nebulaRoot.GetChild(i).gameObject);
			nebula.SetAttribute("n", i.ToString() );
			// Nebula prefab names are cut to 9 characters in the same way.
			nebula.SetAttribute("prefabName", nebulaRoot.GetChild(i).name.Substring(0,9) );
			
			// The Nebula component writes its own data into the element that FromXmlElement reads
			// back on import.
			nebulaRoot.GetChild(i).GetComponent<Nebula>().AppendToXmlElement( nebula );
			
			nebulas.AppendChild(nebula);
		}

		// Overwrites any existing file at this path.
		doc.Save(filepath);
	}
	
	public void ImportFromXML(string filepath)
	{
		if(asteroidRoot == null){asteroidRoot = gameObject.transform.FindChild("Asteroids");}
		if(spawnpointRoot == null){spawnpointRoot = gameObject.transform.FindChild("SpawnPoints");}
		if(nebulaRoot == null){nebulaRoot = gameObject.transform.FindChild ("Nebulas");}

		XmlDocument doc = new XmlDocument();
		// Turns off external resource resolution, so loading does not fetch DTDs or external
		// entities.
		doc.XmlResolver = null;
		// A missing file makes import return without creating anything or sending mapLoaded.
		if(!File.Exists( filepath )){return;}
		doc.Load(filepath);
		
		XmlElement eMap = doc.DocumentElement;

		SetMapName(eMap.GetAttribute("name"));
		// Passes through the clamping setter; a missing or non-numeric attribute makes Convert
		// throw.
		Spawnpoints		= Convert.ToInt32(eMap.GetAttribute("spawnpointCount"));		
		// Reads the first mapDimensions element; the other sections also assume their element
		// exists.
		MapDimensions	= XmlParserGameObject.GetVector3FromXmlElem((XmlElement)eMap.GetElementsByTagName("mapDimensions")[0]);		
		
		mapDescription = ((XmlElement)eMap.GetElementsByTagName("description")[0]).InnerText;
		XmlElement eSpawnpoints	= (XmlElement)eMap.GetElementsByTagName("spawnpoints").Item(0);
		XmlElement eAsteroids	= (XmlElement)eMap.GetElementsByTagName("asteroids").Item(0);
		XmlElement eNebulas		= (XmlElement)eMap.GetElementsByTagName("nebulas").Item(0);
		
		for(int i = 0; i < eSpawnpoints.ChildNodes.Count; i++)
		{
			// Objects are created at the origin on every client, and their saved transform is
			// applied afterwards.
			GameObject go	= (GameObject)Network.Instantiate(spawnpointPrefab,Vector3.zero,Quaternion.identity,(int)GameSettings.NetGroup.InGame);
			
			XmlParserGameObject.SetGameObjectFromXmlElem(go,(XmlElement)(eSpawnpoints.ChildNodes.Item(i)));
			
			//wir benutzen den network parent, dadurch ist der parent bei allen synchron
			go.transform.parent = spawnpointRoot;
			// The parent is set here locally, and the buffered RPC repeats it on other clients,
			// including those that join later.
			networkView.RPC("AttachToSpawnpointRoot",RPCMode.OthersBuffered,go.networkView.viewID);
		}
		
		for(int i = 0; i < eAsteroids.ChildNodes.Count; i++)
		{
			GameObject go;
			Asteroid scr;
			
			XmlElement eA	= (XmlElement)eAsteroids.ChildNodes.Item(i);
			
			if(eA.GetAttribute("prefabName") != "AsteroidSpawn")
			{
				// An unknown prefab name falls back to the first asteroid prefab.
				GameObject prefab = FindPrefabWithName(asteroidPrefabs,eA.GetAttribute("prefabName"));
				if( prefab != null)
				{
					go	= (GameObject)Network.Instantiate(prefab,Vector3.zero,Quaternion.identity,(int)GameSettings.NetGroup.InGame);
				}
				else
				{
					go	= (GameObject)Network.Instantiate(asteroidPrefabs[0],Vector3.zero,Quaternion.identity,(int)GameSettings.NetGroup.InGame);
				}
				scr = go.GetComponent<Asteroid>();
				scr.CustomizeFromXmlElement(eA,asteroidMaterials);
				
			}
			else
			{
				go	= (GameObject)Network.Instantiate(asteroidSpawnPrefab,Vector3.zero,Quaternion.identity,(int)GameSettings.NetGroup.InGame);
				scr = go.GetComponent<Asteroid>();
				
				// Spawn asteroids are customized without the material array.
				scr.CustomizeFromXmlElement(eA);
			}
			
			// Applies the saved transform after customization, so the RPCs below send final
			// values.
			XmlParserGameObject.SetGameObjectFromXmlElem(go,eA);
			
			go.networkView.RPC("CustomizePos",RPCMode.OthersBuffered,go.transform.position);
			// Sends the unmined mass, rotation animation and the x scale, treated as a uniform
			// size.
			go.networkView.RPC("CustomizeInit",RPCMode.OthersBuffered,scr.GetUnminedMass(),scr.GetRotationAnim(),go.transform.localScale.x);
			
			//wir benutzen den network parent, dadurch ist der parent bei allen synchron
			go.transform.parent = asteroidRoot;
			networkView.RPC("AttachToAsteroidRoot",RPCMode.OthersBuffered,go.networkView.viewID);
			
		}
		
		for(int i = 0; i < eNebulas.ChildNodes.Count; i++)
		{
			XmlElement eN	= (XmlElement)eNebulas.ChildNodes.Item(i);

			// Unknown nebula names fall back to the first nebula prefab.
			GameObject prefab = FindPrefabWithName(nebulaPrefabs,eN.GetAttribute("prefabName"));
			if( prefab == null)
				prefab = nebulaPrefabs[0];
			GameObject go	= (GameObject)Network.Instantiate(prefab,Vector3.zero,Quaternion.identity,(int)GameSettings.NetGroup.InGame);
			
			XmlParserGameObject.SetGameObjectFromXmlElem(go,eN);
		
			go.GetComponent<Nebula>().FromXmlElement(eN);
			
			//wir benutzen den network parent, dadurch ist der parent bei allen synchron
			go.transform.parent = nebulaRoot;
			networkView.RPC("AttachToNebulaRoot",RPCMode.OthersBuffered,go.networkView.viewID);
		}
		
		// Sent last and buffered for all, so the level engine, including on clients that join
		// later, is told only after every object has been created.
		levelEngine.networkView.RPC("mapLoaded",RPCMode.AllBuffered);
	}
	
	//findet in einem objektarray den prefab mit dem entsprechenden Namen
	public static GameObject FindPrefabWithName(GameObject[] prefabs,string name)
	{	
		// Returns null for a null or empty array, or when no name matches.
		if(prefabs == null ){return null;}
		if(prefabs.Length == 0){return null;}
		
		for(int i=0;i < prefabs.Length; i++)
		{
			// The comparison is exact and case-sensitive, so saved names must equal prefab names
			// in full.
			if(prefabs[i].name == name)
			{
				return prefabs[i];
			}
		}
		return null;
	}

	[RPC]
	public void AttachToSpawnpointRoot(NetworkViewID netViewID)
	{
		// A view ID that cannot be resolved is logged and skipped.
		NetworkView netview = NetworkView.Find(netViewID);
		if(netview == null)
		{
			Debug.Log("ViewId not found:" + netViewID);
			return;
		}
		netview.gameObject.transform.parent = spawnpointRoot;
	}
	
		[RPC]
	public void AttachToAsteroidRoot(NetworkViewID netViewID)
	{
		NetworkView netview = NetworkView.Find(netViewID);
		if(netview == null)
		{
			Debug.Log("ViewId not found:" + netViewID);
			return;
		}
		netview.gameObject.transform.parent = asteroidRoot;
		
	}

	[RPC]
	public void AttachToNebulaRoot(NetworkViewID netViewID)
	{
		NetworkView netview = NetworkView.Find(netViewID);
		if(netview == null)
		{
			Debug.Log("ViewId not found:" + netViewID);
			return;
		}
		netview.gameObject.transform.parent = nebulaRoot;
	}
	
	private void InitializeFlowFiled()
	{
		
			
		if(particleSystem)
		{
			
			
			// This estimate is only logged; the array is then sized at 125000.
			int particleCount  =Mathf.CeilToInt((mapDimensions.x / 5 +1) * (mapDimensions.z / 5 +1) * (mapDimensions.z / 5 +1));
			Debug.Log ("particleCount:" + particleCount);
			particleCount = 125000;
			ParticleSystem.Particle[] particles = new ParticleSystem.Particle[particleCount];
			
			int count = 0;
			// Steps of 10 from -50 to 40 on each axis give 10×10×10 = 1000 particles, well under
			// the array size.
			for(int x = -50; x < 50; x = x+10)
			{
				for(int y = -50; y < 50; y = y+10)
				{
					for(int z = -50; z < 50; z = z+10)
					{
						if(count<particleCount)
						{
							particles[count] = new ParticleSystem.Particle();
							particles[count].color = Color.white;	//muss gesetztwerden, wird sonst übenombmene von letztem parikel
							particles[count].size = 5;
							particles[count].lifetime = 0;
							particles[count].startLifetime = float.MaxValue;
							particles[count].position = new Vector3(x,y,z);
							particles[count].velocity = Vector3.zero;
							
							count++;
						}
					}
				}
			}
			
			// Only the first count entries are applied.
			particleSystem.SetParticles(particles,count);
			
			Debug.Log ("particleCount:" + particleSystem.particleCount);
			particleSystem.Play ();
			
			
		}
		
	}
	
	
	
	
}
