/*
 * Steers this object's rigidbody toward targetPosition with a state machine run in each physics
 * step: it turns to face the target, thrusts forward up to engineMaxSpeed, cruises, then turns its
 * back to the target so forward thrust brakes, and finishes with small direct position nudges. The
 * material colour shows the current state, and every distance is measured to the edge of a sphere
 * of radius reachedLimit around the target.
 */
using UnityEngine;

public class TestInertMovement : MonoBehaviour {
	public enum MvtStatus {
		Idle,
		HoldPosition,
		Launch,
		Accelerate,
		Move,
		Stopping,
	}
	public Transform targetPosition;

	[SerializeField]
	private float engineForce = 2.0f;
	[SerializeField]
	private float engineMaxSpeed = 15.0f;
	[SerializeField]
	private float angularSpeed = 30.0f;
	[SerializeField]
	private float reachedLimit = 2.0f;

	public Vector3 targetOrientation = Vector3.forward;
	
	public MvtStatus mvtStatus = MvtStatus.HoldPosition;
	private float posLimitSet = 0.05f;
	private float posLimitManoeuvre = 0.5f;
	
	private float timeAcceleration = 0.0f;
	private float actualAccelerationD = 0.0f;
	private float originalDistance = 0.0f;

	// Use this for initialization
	void Start () {
		timeAcceleration = engineMaxSpeed / engineForce;
		// Overrides the 0.5 default so the margin scales with reachedLimit: 2.0 * 0.2 = 0.4 with
		// the defaults.
		posLimitManoeuvre = reachedLimit*0.2f;
	}
	
	void FixedUpdate () {
		if(mvtStatus == MvtStatus.Idle) {
			return;
		}
		Vector3 toTarget = targetPosition.position - transform.position;
		// With the target 10 units away and reachedLimit 2, distance is 8; anywhere inside that
		// sphere it is 0.
		float distance = Mathf.Clamp(toTarget.magnitude - reachedLimit, 0, 10000); 
		switch (mvtStatus) {
			// Within posLimitSet the object jumps toward the target by distance + 0.2, within
			// posLimitManoeuvre it creeps, and beyond that originalDistance is recorded and a new
			// run starts.
			case MvtStatus.HoldPosition:
				renderer.material.color = Color.gray;
				RotateTowarts(targetOrientation, false);
				if(distance == 0) {
					break;
				}
				if(distance < posLimitSet) {
					transform.position += toTarget.normalized*(distance + 0.2f);
				} else if(distance < posLimitManoeuvre) {
					Manoeuvre(toTarget);
				} else {
					originalDistance = distance;
					mvtStatus = MvtStatus.Launch;
				}
				break;
			case MvtStatus.Launch:
				renderer.material.color = Color.blue;
				// RotateTowarts returns the angle measured before this step's turn, so thrust
				// starts only once the nose is within 1 degree.
				if(RotateTowarts(toTarget, false) < 1.0f) {
					mvtStatus = MvtStatus.Accelerate;
				}
				break;
			case MvtStatus.Accelerate:
				renderer.material.color = Color.yellow;
				// Dropping back to Launch only above 1.5 degrees, not 1, keeps an angle between
				// the two from toggling the state each step.
				if(RotateTowarts(toTarget, false) > 1.5f) {
					mvtStatus = MvtStatus.Launch;
					break;
				}
				// Squared speeds are compared to avoid a square root; the distance covered so far
				// is kept as the braking distance that Move uses.
				if(rigidbody.velocity.sqrMagnitude > engineMaxSpeed*engineMaxSpeed) {
					rigidbody.velocity = rigidbody.velocity.normalized*engineMaxSpeed;
					actualAccelerationD = originalDistance - distance;
					mvtStatus = MvtStatus.Move;
				} else {
					rigidbody.AddRelativeForce(Vector3.forward*engineForce);
				}
				// This runs after the speed check and can override a switch to Move in the same
				// step; with originalDistance 30, braking starts at 19.8 or less.
				if(distance <= originalDistance*0.66f) {
					actualAccelerationD =distance - originalDistance;
					mvtStatus = MvtStatus.Stopping;
				}
				break;
			case MvtStatus.Move:
				renderer.material.color = Color.green;

				// invert turns the back toward the target ahead of Stopping, where forward thrust
				// then opposes the motion.
				RotateTowarts(toTarget, true);
				if(Vector3.Angle(rigidbody.velocity, toTarget) > 1.5f) {
					mvtStatus = MvtStatus.Launch;
					break;
				}
				// Having accelerated over 20 units with a 0.4 margin, braking starts at 20.4.
				if(distance <= actualAccelerationD + posLimitManoeuvre) {
					mvtStatus = MvtStatus.Stopping;
				}
				break;
			case MvtStatus.Stopping:
				renderer.material.color = Color.red;
				float dotThrust = RotateTowarts(toTarget, true);
				// The order matters: a stop short of the target with velocity not heading toward
				// it relaunches first, then the snap, then the creep, and braking thrust is
				// applied only within 2 degrees of alignment.
				if(distance > posLimitManoeuvre && Vector3.Dot(rigidbody.velocity, toTarget) <= 0) {
					mvtStatus = MvtStatus.Launch;
				} else if(distance < posLimitSet) {
					rigidbody.velocity = Vector3.zero;
					mvtStatus = MvtStatus.HoldPosition;
				} else if(distance < posLimitManoeuvre || rigidbody.velocity.sqrMagnitude <= 0.01) {
					rigidbody.velocity = Vector3.zero;
					Manoeuvre(toTarget);
				} else if(dotThrust < 2.0f) {
					rigidbody.AddRelativeForce(Vector3.forward*engineForce);
				}
				break;
		}
	}

	/// <summary>
	/// Moves the transform directly, outside the rigidbody forces, at a tenth of max speed (1.5
	/// units per second by default); the zero check avoids normalizing a zero vector.
	/// </summary>
	void Manoeuvre(Vector3 toTarget) {
		if(toTarget == Vector3.zero) {
			return;
		}
		transform.position += toTarget.normalized*(engineMaxSpeed*0.1f*Time.deltaTime);

	}



	/// <summary>
	/// Turns by at most angularSpeed * deltaTime above 0.5 degrees, snaps between 0.1 and 0.5, and
	/// leaves smaller angles alone, returning the angle from before the turn.
	/// </summary>
	float RotateTowarts(Vector3 toTarget, bool invert) {
		Quaternion lookRotation = Quaternion.FromToRotation(invert ? Vector3.back : Vector3.forward, toTarget);
		float angle = Quaternion.Angle(lookRotation, transform.rotation);
		if(angle > 0.5f) {
			transform.rotation = Quaternion.RotateTowards(transform.rotation, lookRotation, angularSpeed*Time.deltaTime);
		} else if(angle > 0.1f) {
			transform.rotation = lookRotation;
		}
		return angle;
	}
}
