/*
 * Shows a system message that plays a sound on Start, removes itself through its parent
 * GUI_SysMessageHandler after decayTime, and slides in a queue toward the handler's EndPoint, each
 * message trailing the one before it. Init must be called after creation, because Update does
 * nothing while timeInitialized is still zero. Pressing the message can delete it, select its unit
 * or center the camera on it. The Equals overloads let the handler spot duplicates: same text and
 * same unit, or, when groupRadius is set, same text and a unit within that radius.
 */
using UnityEngine;

public class SysMessage : MonoBehaviour {
	[SerializeField]
	private bool		moveToDestination = true;
	[SerializeField]
	private float		groupRadius;
	[SerializeField]
	private float		decayTime = 60.0f;
	[SerializeField]
	private float		radius = 20.0f;
	[SerializeField]
	private float		pitch = 1.0f;

	[SerializeField]
	private UISprite	background;
	[SerializeField]
	private AudioClip	sound;

	/// <summary>
	/// The radius is stored squared so Equals can compare it against sqrMagnitude without taking a
	/// square root.
	/// </summary>
	private float		sqrGroupRadius;

	/// <summary>
	/// Keeps the unit's position from Init, so centering still works after the subject becomes
	/// null. A zero value means no position was recorded.
	/// </summary>
	private Vector3		backupPosition = Vector3.zero;
	private Unit 		subject;
	private string		messageText = string.Empty;
	private float		timeInitialized;
	private ToolTip		toolTip;
	private GUI_SysMessageHandler	sysMessageHandler;
	private bool		isMouseOver;

	public float Radius { get { return radius; } }
	public Vector2 RadiusRect { get { return (new Vector2(background.transform.localScale.x, background.transform.localScale.y)) * 0.5f; } }
	public Unit Subject { get { return subject; } }

	// ---------------------------------------------------------

	void Start() {
		if (sound != null) {
			NGUITools.PlaySound(sound, GameSettings.AudioVolume.GetVal() * GameSettings.AudioVolumeSystem.GetVal(), pitch);
		}
		sqrGroupRadius = groupRadius * groupRadius;
	}

	// ---------------------------------------------------------

	public void Init(Unit u, string toolTipText) {
		// A missing handler or ToolTip destroys this component before any state is set.
		sysMessageHandler = transform.parent.GetComponent<GUI_SysMessageHandler>();
		if (sysMessageHandler == null) {
			Destroy(this);
			return;
		}
		toolTip = transform.GetComponent<ToolTip>();
		if (toolTip == null) {
			Destroy(this);
			return;
		}

		subject = u;
		if (u != null) backupPosition = u.transform.position;
		messageText = toolTipText;
		toolTip.Text = toolTipText;
		timeInitialized = Time.time;
	}

	void Update() {
		// Zero means Init has not finished.
		if (timeInitialized == 0.0f) return;
		// A decayTime of zero or less turns expiry off. Example: with Init at 10 s and a decay of
		// 60, the message is removed on the first frame at or after 70 s.
		if (decayTime > 0.0f && timeInitialized + decayTime <= Time.time) {
			sysMessageHandler.Remove(this);
			return;
		}
		// Hovering freezes the message so it stays under the cursor.
		if (moveToDestination && !isMouseOver) {
			int idx = sysMessageHandler.IndexOf(this);
			if (idx < 0) {
				Destroy(this);
				return;
			}

			Vector3 dir = (sysMessageHandler.EndPoint.localPosition - transform.localPosition);
			Vector2 shift = Vector2.zero;
			// Inside 2 units (sqrMagnitude below 4), the shift is the remaining distance, so the
			// message snaps onto the end point.
			if (dir.sqrMagnitude < 4.0f) {
				shift = dir;
			} else {
				if (idx == 0) shift = dir.normalized * sysMessageHandler.MessageMoveSpeed;
				else {
					SysMessage priviousMsg = sysMessageHandler.Privious(this);
					if (priviousMsg == null) return;
					Vector2 priviousShift = priviousMsg.transform.localPosition - transform.localPosition;
					// A message more than one speed step behind its predecessor moves at full
					// speed. Closer than that, it moves only while the gap exceeds margin plus
					// both radii, and at no more than that sum. Example: margin 5 and radii 20 and
					// 20 give 45², so it moves while the gap is over 45.
					if (priviousShift.sqrMagnitude > sysMessageHandler.MessageMoveSpeed * sysMessageHandler.MessageMoveSpeed) {
						shift = dir.normalized * sysMessageHandler.MessageMoveSpeed;
					} else {
						float margin = (sysMessageHandler.MessageMargin + this.radius + priviousMsg.Radius) * (sysMessageHandler.MessageMargin + this.radius + priviousMsg.Radius);
						if (priviousShift.sqrMagnitude > margin) {
							float speed = Mathf.Min(Mathf.Sqrt(margin), sysMessageHandler.MessageMoveSpeed);
							shift = dir.normalized * speed;
						}
					}
				}
			}
			if (shift != Vector2.zero) {
				// Larger shifts are speeds per second scaled by deltaTime. Snap shifts with
				// sqrMagnitude from 2.4 up to 4 are applied at once and floored to whole pixels,
				// and this branch also sets z to 0. Anything smaller leaves the message in place.
				if (shift.sqrMagnitude > 4.0f) {
					this.transform.localPosition += new Vector3(shift.x * Time.deltaTime, shift.y * Time.deltaTime, 0.0f);
				} else if (shift.sqrMagnitude >= 2.4f) {
					this.transform.localPosition = new Vector3(Mathf.Floor(this.transform.localPosition.x + shift.x), Mathf.Floor(this.transform.localPosition.y + shift.y), 0.0f);
				}
			}
		}
	}

	void OnHover(bool isOver) {
		isMouseOver = isOver;
	}

	void OnPress(bool isPressed) {
		if (!isPressed) return;

		if (KeyCombinationsHandler.Check("DeleteTarget", KeyCombination.WhenEvent.OnPress)) {
			sysMessageHandler.Remove(this);
		}

		if (KeyCombinationsHandler.Check("SelectTarget", KeyCombination.WhenEvent.OnPress)) {
			if (subject != null ) UnitGUI.Instance.setActiveUnit(subject.gameObject);
		}

		if (KeyCombinationsHandler.Check("CenterOnTarget", KeyCombination.WhenEvent.OnPress)) {
			if (subject != null) {
				CamMovement.Instance.setCenterHard(subject.transform.position);
			} else if (backupPosition != Vector3.zero) {
				CamMovement.Instance.setCenterHard(backupPosition);
			}
		}
	}

	// ---------------------------------------------------------
	public bool Equals(SysMessage b) {
		// When the other message has no unit, only the texts are compared. Example: with
		// groupRadius 10 (squared 100), a unit 8 units away with the same text counts as equal.
		if (b.subject == null) return (messageText == b.messageText);
		if (sqrGroupRadius == 0.0f)
			return (this.subject == b.subject && this.messageText == b.messageText);
		else {
			Vector3 thisPos = this.subject != null ? this.subject.transform.position : this.backupPosition;
			return (thisPos - b.subject.transform.position).sqrMagnitude <= this.sqrGroupRadius && this.messageText == b.messageText;
		}
	}

	public bool Equals(Unit u, string toolTipText) {
		// Same rule as the overload above, applied to a unit and text that have not been made into
		// a message yet.
		if (u == null) return (messageText == toolTipText);
		if (sqrGroupRadius == 0.0f)
			return (this.subject == u && this.messageText == toolTipText);
		else {
			Vector3 thisPos = this.subject != null ? this.subject.transform.position : this.backupPosition;
			return (thisPos - u.transform.position).sqrMagnitude <= this.sqrGroupRadius && this.messageText == toolTipText;
		}

	}
}
