/*
 * Camera rig in which this object is the pivot: its position and rotation are moved, and the child
 * camera sits along the local back axis at camDistance. Every change turns on this object's
 * renderer as an indicator, and Update hides it again indicatorFadeAfter seconds later. The first
 * instance to run Start becomes Instance.
 */
using UnityEngine;

public class CamMovement : MonoBehaviour {
	public float minCamDistance = 5.0f;
	public float maxCamDistance = 100.0f;

	public float minCamUDRotation = -85.0f;
	public float maxCamUDRotation = 85.0f;

	public GameObject cammera;
	public float indicatorFadeAfter = 2.0f;

	public float initialCamRotUD = 45.0f;
	public float initialCamRotLR = 0.0f;
	public float initialCamDist = 5.0f;

	private float indicatorFade = 0.0f;
	private float camDistance;
	/// <summary>
	/// Pitch is stored separately because eulerAngles.x comes back as 0 to 360, so clamping against
	/// -85 to 85 needs this signed value.
	/// </summary>
	private float angleUD;

	private static CamMovement instance;

    public static CamMovement Instance
    {
        get { return instance; }
    }


	void Start () {
		// Resets to a unit vector so setCamDistance has a direction to scale.
		cammera.transform.localPosition = Vector3.back;
		setCamDistance(initialCamDist);
		rotateLRBy( initialCamRotLR);
		rotateUDBy( initialCamRotUD);
        if (instance == null)
        {
            instance = this;
        }
	}
	
	void Update () {
		// A value of 0 means no fade is pending.
		if(indicatorFade != 0 && indicatorFade <= Time.time)
		{
			renderer.enabled = false;
			indicatorFade = 0;
		}
	}
	
	public Quaternion getRotation()
	{
		return this.transform.rotation;
	}
	public Vector3 getCenter()
	{
		return this.transform.position;
	}
	public void setCenterHard(Vector3 pos)
	{
		this.transform.position = pos;
		activateIndicator();
	}
	
	public void setCamDistance(float d)
	{
		if(d < minCamDistance)
			d = minCamDistance;
		if(d > maxCamDistance)
			d = maxCamDistance;
		// Keeps the direction and sets the length; with the defaults, 150 is clamped to 100.
		cammera.transform.localPosition = cammera.transform.localPosition.normalized * d;
		camDistance = d;
		activateIndicator();
	}
	public void setCamDistanceBy(float d)
	{
		this.setCamDistance(camDistance + d);
	}
	public float GetCamDistanceFac()
	{
		// Normalised zoom: with limits 5 and 100, a distance of 52.5 gives 0.5.
		return (camDistance - minCamDistance) / (maxCamDistance - minCamDistance);
	}
	
	public void SetLRRotationHard(float angle)
	{
		Vector3 r = this.transform.rotation.eulerAngles;
		r.y = angle;
		this.transform.rotation = Quaternion.Euler(r);
		activateIndicator();
	}
	public void rotateLRBy(float angle)
	{
		Vector3 r = this.transform.rotation.eulerAngles;
		r.y += angle;
		this.transform.rotation = Quaternion.Euler( r);
		activateIndicator();
	}
	public void rotateUDBy(float angle)
	{
		Vector3 r = this.transform.rotation.eulerAngles;
		// Starting from 45, adding 50 clamps the pitch to 85.
		angleUD = Mathf.Clamp(angleUD + angle, minCamUDRotation, maxCamUDRotation);
		r.x = angleUD;
		this.transform.rotation = Quaternion.Euler(r);
		activateIndicator();
	}
	
	public void moveLRBy(float a)
	{
		// Uses only the yaw, so movement stays level however far the camera is pitched.
		this.transform.position += Quaternion.Euler(0f,this.transform.rotation.eulerAngles.y, 0f) * Vector3.right*a;
		activateIndicator();
	}
	public void moveFBBy(float a)
	{
		this.transform.position += Quaternion.Euler(0f, this.transform.rotation.eulerAngles.y, 0f)*Vector3.forward*a;
		activateIndicator();
	}
	public void moveUDBy(float a)
	{
		this.transform.position += new Vector3(0,a,0);
		activateIndicator();
	}

	public float GetYRotation()
	{
		return this.transform.rotation.eulerAngles.y;
	}
	
	private void activateIndicator()
	{
		renderer.enabled = true;
		// Each call pushes the fade time further back.
		indicatorFade = Time.time + indicatorFadeAfter;
	}
}
