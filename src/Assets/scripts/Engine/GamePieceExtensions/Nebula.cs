/*
 * Gas field on the map, owned by the environment player, that keeps a static registry of all live
 * instances for nearest and in-range lookups. The remaining gas changes only through Init,
 * CollectGas or the SyncUnminiedGas RPC; Init and CollectGas send the new value, buffered, to the
 * other peers. Each frame it swaps between its high-detail and low-detail particle children by
 * distance to the camera.
 */
using UnityEngine;
using System.Xml;

public class Nebula : GamePiece
{
	#region Properts
	private int unminiedGas;
	public int UnminiedGas { get { return unminiedGas; } }
	
	private GameObject lowRes;
	private GameObject highRes;

	private string toolTipText;

	public Color NebulaColor {
		set {
			// Needs Start to have found both children; the getter reads only the high-detail one.
			highRes.particleSystem.startColor = value;
			lowRes.particleSystem.startColor = value;
		}
		get {
			return highRes.particleSystem.startColor;
		}
	}
	#endregion



	#region static list keeping
	static private BetterList<Nebula> nebulas;
	public static Nebula[] Nebulas {
		get {
			// Returns a new array copy, or null before any nebula has run Awake.
			return nebulas != null ? nebulas.ToArray() : null;
		}
	}
	#endregion

	#region Methodes
	void Awake () {
		base.Awake();
		owner = NetworkMaster.EnviromentPlayer;

		if (nebulas == null)
			nebulas = new BetterList<Nebula>();

		nebulas.Add(this);
	}
	
	void Start () {
		lowRes = transform.FindChild("LowRes").gameObject;
		highRes = transform.FindChild("HighRes").gameObject;

		if (cammeraTransform == null && CamMovement.Instance)
			cammeraTransform = CamMovement.Instance.cammera.transform;
	}

	private static Transform cammeraTransform = null;
	void Update () {
		// handle detail fade
		if (cammeraTransform != null) {
			if (GameSettings.DetailFade((transform.position - cammeraTransform.position).sqrMagnitude)) {
				// far away
				if (highRes.activeSelf) {
					highRes.SetActive(false);
					lowRes.SetActive(true);
				}
			} else {
				if (lowRes.activeSelf) {
					highRes.SetActive(true);
					lowRes.SetActive(false);
				}
			}
		}
	}
	
	void OnDestroy() {
		nebulas.Remove(this);
	}
	
	public int CollectGas(int amount) {
		// Negative requests take nothing, and larger ones are cut to what is left: with 30 left,
		// asking for 50 returns 30 and leaves 0.
		if (amount < 0) { return 0; }
		if (unminiedGas >= amount) {
			unminiedGas -= amount;
		} else {
			amount = unminiedGas; unminiedGas = 0;
		}
		// Buffered, so peers that join later also receive the latest amount.
		networkView.RPC("SyncUnminiedGas", RPCMode.OthersBuffered, unminiedGas);
		return amount;
	}
	
	[RPC]
	private void SyncUnminiedGas(int val) {
		unminiedGas = val;
	}
	
	public void Init(int gasAmount) {
		unminiedGas = gasAmount;
		networkView.RPC("SyncUnminiedGas", RPCMode.OthersBuffered, gasAmount);
	}

	public bool IsInRange(Vector3 position) {
		return (transform.position - position).sqrMagnitude < radius*radius;
	}

	public static Nebula FindNearest(Vector3 position, bool hasGas) {
		if (nebulas == null)
			return null;

		float minDist = float.MaxValue; Nebula foundNebula = null;
		foreach (Nebula n in nebulas) {
			float testDist = (n.transform.position - position).sqrMagnitude;
			if (testDist < minDist &&
			    (!hasGas || n.UnminiedGas > 0)) {
				minDist = testDist;
				foundNebula = n;
			}
		}
		return foundNebula;
	}

	public static Nebula FindOneInRange(Vector3 position, bool hasGas) {
		if (nebulas == null)
			return null;
		
		float minDist = float.MaxValue; Nebula foundNebula = null;
		foreach (Nebula n in nebulas) {
			float testDist = (n.transform.position - position).sqrMagnitude;
			// Only nebulas whose own radius contains the position qualify; among these the nearest
			// wins, and hasGas skips empty ones.
			if (testDist < n.radius*n.radius &&
			    testDist < minDist &&
			    (!hasGas || n.UnminiedGas > 0)) {
				minDist = testDist;
				foundNebula = n;
			}
		}
		return foundNebula;
	}

	public System.Xml.XmlElement AppendToXmlElement(System.Xml.XmlElement xmlElement) {
		xmlElement.SetAttribute("unminedGas", unminiedGas.ToString());
		return xmlElement;
	}
	
	public void FromXmlElement(System.Xml.XmlElement xmlElement) {
		// Goes through Init, so loading also sends the amount to the other peers.
		Init(System.Convert.ToInt32(xmlElement.GetAttribute("unminedGas")));
	}

	#endregion
}
