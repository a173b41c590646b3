/*
 * Plays in-game and fight music through one non-looping AudioSource, choosing a random clip
 * whenever the current one ends. StartFightMusik and StartNormalMusik set transition states. With
 * a UIAudioController present, Update fades the volume to zero over falloffTime, then stops,
 * restores LastVolume and enters the target state, so a clip from the new set starts on a later
 * frame. Without a controller it stops at once. Fight music lasts fightMusicTime after the last
 * request, checked by TestForNormalMusik every half of that time and whenever a clip ends.
 */
using UnityEngine;

public class MusicHandler : MonoBehaviour {
	public enum MusicStatus {
		normal,
		fight,
		toNormal,
		toFight
	}

	// ---------------------------------------------------------
	[SerializeField] AudioSource	audioSource;
	[SerializeField] AudioClip[]	inGameMusic;
	[SerializeField] AudioClip[]	inFightMusic;

	[SerializeField] float			falloffTime = 1.0f;

	[SerializeField] float			fightMusicTime = 30.0f;

	private float					lastTimeFightMusikRequested;
	private MusicStatus				musikStatus;

	private AudioClip				playing;

	// ---------------------------------------------------------
	private static MusicHandler		instance = null;
	UIAudioController				audioController;

	// ---------------------------------------------------------
	public static MusicHandler Instance { get { return instance;  } }
	// ---------------------------------------------------------
	
	void Start () {
		// The audio source and both clip lists are required, or the component removes itself.
		if (audioSource == null) {
			Destroy(this);
			return;
		}

		if (inGameMusic.Length == 0) {
			Destroy(this);
			return;
		}

		if (inFightMusic.Length == 0) {
			Destroy(this);
			return;
		}

		// Only the first instance is reachable through Instance.
		if (instance == null) {
			instance = this;
		}

		audioController = transform.GetComponent<UIAudioController>();

		// With looping off, isPlaying turns false when a clip ends, and Update then picks the next
		// clip.
		audioSource.loop = false;
		audioSource.playOnAwake = false;

		audioSource.clip = inGameMusic[0];
		audioSource.Play();
	}

	void Update () {
		// Checking for volume above zero keeps a muted source from being restarted.
		if (audioSource.isPlaying == false && audioSource.volume > 0.0f) {
			if (musikStatus == MusicStatus.normal) {
				audioSource.clip = inGameMusic[Random.Range(0, inGameMusic.Length)];
			} else if (musikStatus == MusicStatus.fight) {
				// Example: with the last request at 100 s and fightMusicTime 30, a clip ending at
				// 125 s is followed by another fight clip, and one ending at 131 s switches back
				// to normal music.
				if (lastTimeFightMusikRequested + fightMusicTime >= Time.time) {
					audioSource.clip = inFightMusic[Random.Range(0, inFightMusic.Length)];
				} else {
					musikStatus = MusicStatus.normal;
					audioSource.clip = inGameMusic[Random.Range(0, inGameMusic.Length)];
				}
			}
			audioSource.Play();

		} else if (audioController) {
			if (musikStatus == MusicStatus.toNormal || musikStatus == MusicStatus.toFight) {
				if (audioSource.volume > 0.0f) {
					// Volume drops by 1/falloffTime per second, so with falloffTime 1 a
					// full-volume track goes silent in one second.
					audioSource.volume = Mathf.Clamp01(audioSource.volume - 1.0f / falloffTime * Time.deltaTime);
					return;
				} else {
					audioSource.Stop();
					// Restoring the controller's volume lets the next clip play at the normal
					// level.
					audioSource.volume = audioController.LastVolume;
					if (musikStatus == MusicStatus.toNormal) {
						musikStatus = MusicStatus.normal;
					} else if (musikStatus == MusicStatus.toFight) {
						musikStatus = MusicStatus.fight;
					}
				}
			}
		} else if (musikStatus == MusicStatus.toNormal || musikStatus == MusicStatus.toFight) {
			audioSource.Stop();
			if (musikStatus == MusicStatus.toNormal) {
				musikStatus = MusicStatus.normal;
			} else if (musikStatus == MusicStatus.toFight) {
				musikStatus = MusicStatus.fight;
			}
		}
	}

	public void StartFightMusik() {
		lastTimeFightMusikRequested = Time.time;

		if (musikStatus != MusicStatus.fight) {
			musikStatus = MusicStatus.toFight;
			// Only one check is pending at a time, and repeated requests just refresh the
			// timestamp.
			if (!IsInvoking("TestForNormalMusik")) Invoke("TestForNormalMusik", fightMusicTime * 0.5f);
		}
	}

	public void StartNormalMusik() {
		musikStatus = MusicStatus.toNormal;
		// Cancelling the pending check stops it from switching again later.
		if (IsInvoking("TestForNormalMusik")) CancelInvoke("TestForNormalMusik");
	}

	void TestForNormalMusik() {
		// Example: a request at 0 s with fightMusicTime 30 is checked at 15 s, which reschedules,
		// and at 30 s, which switches to normal music.
		if (lastTimeFightMusikRequested + fightMusicTime <= Time.time) {
			StartNormalMusik();
		} else {
			Invoke("TestForNormalMusik", fightMusicTime * 0.5f);
		}
	}
}
