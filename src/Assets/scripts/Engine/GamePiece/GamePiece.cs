/*
 * Base component for map objects. It holds radius, weight and flags set in the inspector, builds
 * two child indicator objects in Awake, and answers visibility through an optional fog-of-war
 * child. Awake must run before any indicator method, because those methods use the instances it
 * creates. Subclasses call base.Awake() from their own Awake.
 */
using UnityEngine;

public class GamePiece : MonoBehaviour  {
	public enum FoWModes {
		visible, discover, fow
	}
	[SerializeField]
	protected GamePiece.FoWModes fowMode = GamePiece.FoWModes.fow;

	public GamePiece.FoWModes FoWMode { get { return fowMode; } }

	#region Propetys
	[SerializeField]
	protected float radius;
	public float Radius { get { return radius; } }

	[SerializeField]
	protected int weight;
	public int Weight { get { return weight; } }

	// mobile means it can create Fow and can aquisition targets
	[SerializeField]
	private bool mobile = true;
	public bool Mobile { get { return mobile; } }

	[SerializeField]
	protected  bool isTowable;
	public bool IsTowable { get { return isTowable; } }

	/// <summary>
	/// Not serialized, so it starts false and changes only through the IsTowed setter.
	/// </summary>
	protected  bool isTowed;
	public bool IsTowed { get { return isTowed; } set { isTowed = value; } }
	#endregion

	[SerializeField]
	private GameObject radiusIndPrefab;
	private GameObject radiusInd;
	[SerializeField]
	private GameObject markIndPrefab;
	private GameObject markInd;

	protected AFPlayer owner;
	public AFPlayer Owner { get { return owner; } }

	protected FogOfWarSubject fowSubject;

	protected void Awake() {
		// Without its own prefab, the mark indicator reuses the range ring prefab, so both are
		// instantiated from the same object.
		if (!markIndPrefab) { markIndPrefab = radiusIndPrefab; }

		// create a radius ring
		radiusInd = Instantiate(radiusIndPrefab) as GameObject;
		radiusInd.transform.parent = transform;
		radiusInd.transform.localPosition = Vector3.zero;
		// The ring is scaled uniformly by the radius as it is when Awake runs; nothing here
		// rescales it if the radius changes later.
		radiusInd.transform.localScale = new Vector3(radius, radius, radius);
		HideRangeInd();

		// create a general ind
		markInd = Instantiate(markIndPrefab) as GameObject;
		markInd.transform.parent = transform;
		markInd.transform.localPosition = Vector3.zero;
		// This goes through the clamped setter: a radius of 0 gives 0.1, which is raised to 0.2,
		// and a radius of 3 gives 3.1.
		MarkIndRadius = radius + 0.1f;
		

		// get the relevant fow target of this object
		Transform scannerTransform = transform.FindChild("ScannerTarget");
		// Objects without a child named ScannerTarget keep a null subject, so IsVisibleFor reports
		// them as invisible to every player.
		if (scannerTransform != null) {
			fowSubject = scannerTransform.GetComponent<FogOfWarSubject>();
		} else {
			fowSubject = null;
		}
	}

	void Update() {

	}

	public bool RangeIndStatus() {
		return radiusInd.activeSelf;
	}

	public void ShowRangeInd() {
		radiusInd.SetActive(true);
	}

	public void HideRangeInd() {
		radiusInd.SetActive(false);
	}

	public float MarkIndRadius {
		get {
			return markInd.transform.localScale.x;
		}
		set {
			// The scale is kept between 0.2 and 500. The getter reads only the x axis, which
			// equals the other axes after any set.
			float newValue = Mathf.Clamp(value, 0.2f, 500);
			markInd.transform.localScale = new Vector3(newValue, newValue, newValue);
		}
	}

	public bool MarkIndStatus() {
		return markInd.activeSelf;
	}

	public void ShowMarkInd(Material mat) {
		markInd.renderer.material = mat;
		markInd.SetActive(true);
	}

	public void HideMarkInd() {
		markInd.SetActive(false);
	}

	public bool IsVisibleFor(AFPlayer player, bool considerAllies) {
		// return false if there is no Subject on this GamePiece
		if (fowSubject == null) {
			return false;
		}
		return fowSubject.IsVisibleFor(player, considerAllies);
	}
}
