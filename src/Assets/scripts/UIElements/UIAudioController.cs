/*
 * Applies master volume times one category volume (system, music or effect) to a target: a
 * UIPlaySound, an AudioSource or the global AudioListener. Each instance registers itself in a
 * shared static list. The static UpdateAllControlledVolumes re-applies volumes to every registered
 * instance, or only to those of one category. The first Awake creates the list, and it is set back
 * to null when the last instance is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Change the volume of an gameObject in realtime. (it listen for a changment in the settings
/// </summary>
/// 
public class UIAudioController : MonoBehaviour
{
    public enum AudioControlType { System, Musik, Effect }
    public enum AudioTargetType { Button, AudioSource, AudioListener }

    [SerializeField] private AudioControlType audioControlType;
    [SerializeField] private AudioTargetType audioTargetType;

    /// <summary>
    /// Last value passed to SetVolume; 1 until the first apply.
    /// </summary>
    private float lastVolume = 1f;

    private static BetterList<UIAudioController> uiAudioControllers;

    public AudioControlType ControlType { get { return audioControlType; } }
    public AudioTargetType TargetType { get { return audioTargetType; } }
    public float LastVolume { get { return lastVolume; } }

    void Awake()
    {
        if (uiAudioControllers == null) { uiAudioControllers = new BetterList<UIAudioController>(); }

        GameSettings.Init();

        // The AudioSource check runs second, so it wins when both components exist. With neither,
        // the inspector value stays.
        if (transform.GetComponent<UIPlaySound>() != null) { audioTargetType = AudioTargetType.Button; }
        if (transform.GetComponent<AudioSource>() != null) { audioTargetType = AudioTargetType.AudioSource; }

        // The volume is applied before registration, so a new instance is correct even if no
        // broadcast follows.
        OnAudioValuesChange();

        uiAudioControllers.Add(this);
    }

    void Update()
    {

    }

    void OnDestroy()
    {
        uiAudioControllers.Remove(this);
        // The next Awake then builds a fresh list.
        if (uiAudioControllers.size == 0) { uiAudioControllers = null; }
    }

    public static void UpdateAllControlledVolumes()
    {
        if (uiAudioControllers == null) { return; }

        foreach (UIAudioController uiAudioController in uiAudioControllers)
        {
            uiAudioController.OnAudioValuesChange();
        }
    }

    public static void UpdateAllControlledVolumes(AudioControlType type)
    {
        if (uiAudioControllers == null) { return; }

        foreach (UIAudioController uiAudioController in uiAudioControllers)
        {
            if (uiAudioController.ControlType != type) { continue; }
            uiAudioController.OnAudioValuesChange();
        }
    }


    void OnAudioValuesChange()
    {
        switch (audioControlType)
        {
            case AudioControlType.Effect:
                // For example, master 0.8 and effect 0.5 give 0.4.
                SetVolume(GameSettings.AudioVolume.GetVal() * GameSettings.AudioVolumeEffect.GetVal());
                break;
            case AudioControlType.Musik:
                SetVolume(GameSettings.AudioVolume.GetVal() * GameSettings.AudioVolumeMusik.GetVal());
                break;
            case AudioControlType.System:
                SetVolume(GameSettings.AudioVolume.GetVal() * GameSettings.AudioVolumeSystem.GetVal());
                break;
        }
    }

    void SetVolume(float val)
    {
        lastVolume = val;

        switch (audioTargetType)
        {
            // This case and the AudioSource case assume the component found in Awake is still on
            // the object.
            case AudioTargetType.Button:
                transform.GetComponent<UIPlaySound>().volume = val;
                break;
            case AudioTargetType.AudioSource:
                transform.GetComponent<AudioSource>().volume = val;
                break;
            case AudioTargetType.AudioListener:
                AudioListener.volume = val;
                break;
        }
    }
}
