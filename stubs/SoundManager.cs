// Stand-in for the SoundManager audio package: no audio device; it keeps the current music, crossfade time and
// volumes on a persistent component made on first use, and logs each sound and music change.
using System;
using UnityEngine;

public enum SoundDuckingSetting { DoNotDuck, OnlyDuckMusic, OnlyDuckSFX, DuckAll }

/// <summary>Music clips for a level; the first one plays.</summary>
public class SoundConnection
{
    public string level;
    public AudioClip[] soundsToPlay;
}

public class SoundManager : MonoBehaviour
{
    private static SoundManager s;
    private AudioClip music, sfx;
    private float volumeSFX = 1, volumeMusic = 1, crossDuration;

    private static SoundManager I
    {
        get
        {
            if (s == null) {
                GameObject g = new GameObject("SoundManager");
                DontDestroyOnLoad(g);
                s = g.AddComponent<SoundManager>();
            }
            return s;
        }
    }

    /// <summary>The music playing, or null.</summary>
    public static AudioClip CurrentMusic => I.music;

    public static AudioClip LastSFX => I.sfx;

    public static float CrossDuration => I.crossDuration;

    /// <summary>Logs the clip; the other arguments only matter to a real mixer.</summary>
    public static void PlaySFX(AudioClip clip, bool option, float delay, float volume, float pitch, Vector3 location,
        Action runOnEnd = null, SoundDuckingSetting ducking = SoundDuckingSetting.DoNotDuck, float duckVolume = 0, float duckPitch = 1)
    {
        I.sfx = clip;
        Debug.Log("Sound: " + clip.name);
    }

    public static float GetVolumeSFX() => I.volumeSFX;

    public static float GetVolumeMusic() => I.volumeMusic;

    public static void SetVolumeMusic(float volume) => I.volumeMusic = volume;

    public static SoundConnection CreateSoundConnection(string level, AudioClip[] clips) =>
        new SoundConnection { level = level, soundsToPlay = clips };

    public static void SetCrossDuration(float seconds) => I.crossDuration = seconds;

    public static void PlayConnection(SoundConnection connection, bool option, float delay) => SetMusic(connection.soundsToPlay[0]);

    public static void StopMusic() => SetMusic(null);

    private static void SetMusic(AudioClip clip)
    {
        I.music = clip;
        Debug.Log("Music: " + (clip != null ? clip.name : "none"));
    }
}
