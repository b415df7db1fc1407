/*
 * Static helpers that play SoundData clips, either on an AudioSource the caller passes in or on an
 * idle source taken from SoundManager.I.Pool.SourcePool. Before using the pool, the helpers drop
 * null or empty sounds and, in positional overloads, positions at or beyond maxDistance from the
 * nearest player in LevelManager.I.CurrentLevel; some PlayClip overloads also skip while
 * Time.timeScale is 0. Setup then copies volume, pitch and mixer group from sourceData. Positional
 * setup branches on SoundManager.I.State.SinglePlayerMode: it either positions a 3D source or
 * plays 2D with volume scaled by the nearest player's distance. The class also holds shared mixer
 * strings and levels, a retrigger limiter and decibel helpers.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

public static class Sound
{
	/// <summary>
	/// These are public static fields, not const, so any code can reassign them at runtime.
	/// </summary>
	public static string MASTER = "master";
	public static string SOUNDS = "gameplayVol";
	public static string UI = "uiVol";
	public static string MUSIC = "musicVol";
	public static string AMBIENCE = "nature";
	public static string AMBIENT_FILTER_A = "ambientFilter";
	public static string AMBIENT_FILTER_B = "ambientFilter1";
	public static string UNDERWATER_FILTER = "underwaterFilter";
	public static string AMBIENT_SEND = "dungeonSend";
	public static string AMBIENT_RETURN = "dungeonReturn";
	public static string PORTAL_MIX = "portalMix";
	public static string MUSIC_FILTER = "musicFilter";
	public static string MUSIC_MIX = "mainLine";
	public static string BOSS_MUSIC_MIX = "bossFight";

	public static float FADER_DOWN = -80f;
	public static float FADER_UP = 0f;
	public static float MUSIC_FILTER_OFF = 15000f;
	public static float MUSIC_FILTER_ON = 1500f;
	public static float UNDERWATER_ON = 3600;
	public static float UNDERWATER_OFF = 16800;
	public static float RETURN_MIX = -18f;

	/// <summary>
	/// Unlike PlaySound, this skips the NoSoundIn check, and index is not bounds-checked.
	/// </summary>
	public static void ForcePlay(AudioSource source, SoundData sound, int index = 0)
	{
		SetFunnel(ref source, sound.sourceData);
		source.PlayOneShot(sound.Clips[index]);
	}

	public static void ForcePlayRandom(AudioSource source, SoundData sound)
	{
		SetFunnel(ref source, sound.sourceData);
		source.PlayOneShot(sound.RandomClip());
	}

	/// <summary>
	/// Assigns source.clip and calls Play, so whatever clip the caller's source was playing is
	/// replaced rather than layered.
	/// </summary>
	public static void PlayClip(AudioSource source, SoundData sound)
	{
		source.clip = sound.RandomClip();
		SetFunnel(ref source, sound.sourceData);
		source.Play();
	}

	public static void PlaySound(AudioSource source, SoundData sound)
	{
		if (NoSoundIn(sound)) return;
		SetFunnel(ref source, sound.sourceData);
		source.PlayOneShot(sound.RandomClip());
	}

	/// <summary>
	/// id is not checked against Clips.Count here, unlike the pooled GameObject overload.
	/// </summary>
	public static void PlaySound(AudioSource source, SoundData sound, int id)
	{
		if (NoSoundIn(sound)) return;
		SetFunnel(ref source, sound.sourceData);
		source.PlayOneShot(sound.Clips[id]);
	}

	public static void PlayClip(SoundData sound)
	{
		if (Time.timeScale == 0) return;
		if (NoSoundIn(sound)) return;

		// GetNextSource returns null when every pooled source is busy, and the sound is then
		// dropped instead of cutting another one off.
		var source = GetNextSource();
		if (!source) return;

		SourceSetup(ref source, sound, sound.RandomClip());

		source.Play();
	}
	
	public static void PlayClip(SoundData sound, Vector3 coords, int index)
	{
		if (Time.timeScale == 0) return;
		if (NoSoundIn(sound)) return;
		if (!InAudibleRange(coords, sound.sourceData.maxDistance)) return;
						
		var source = GetNextSource();
		if (!source) return;
		
		SourceSetup(ref source, sound, coords, sound.Clips[index]);
		
		source.Play();
	}

	public static void PlayClip(SoundData sound, Vector3 coords)
	{
		if (Time.timeScale == 0) return;
		if (NoSoundIn(sound)) return;
		if (!InAudibleRange(coords, sound.sourceData.maxDistance)) return;

		var source = GetNextSource();
		if (!source) return;
		
		SourceSetup(ref source, sound, coords, sound.RandomClip());
		
		source.Play();
	}

	/// <summary>
	/// Unlike the pooled PlayClip overloads, this has no Time.timeScale check, so it still plays
	/// while time is stopped.
	/// </summary>
	public static void PlaySound(SoundData sound)
	{
		if (NoSoundIn(sound)) return;
		
		var source = GetNextSource();
		if (!source) return;
		
		// The clip is cleared because PlayOneShot ignores source.clip, and a leftover clip from an
		// earlier PlayClip use of this pooled source should not linger on it.
		SourceSetup(ref source, sound.sourceData);
		source.PlayOneShot(sound.RandomClip());
	}

	public static void PlaySound(SoundData sound, int id)
	{
		if (NoSoundIn(sound)) return;
		
		var source = GetNextSource();
		if (!source) return;
		
		SourceSetup(ref source, sound.sourceData);
		source.PlayOneShot(sound.Clips[id]);
	}

	public static void PlaySound(SoundData sound, GameObject coords)
	{
		if (NoSoundIn(sound)) return;
		if (!InAudibleRange(coords.transform.position, sound.sourceData.maxDistance)) return;

		var source = GetNextSource();
		if (!source) return;
		
		SetSourceParams(ref source, sound.sourceData, coords.transform.position);
		source.PlayOneShot(sound.RandomClip());
	}

	public static void PlaySound(SoundData sound, GameObject coords, int id)
	{
		if (NoSoundIn(sound)) return;
		if (!InAudibleRange(coords.transform.position, sound.sourceData.maxDistance)) return;

		var source = GetNextSource();
		if (!source) return;
		
		SetSourceParams(ref source, sound.sourceData, coords.transform.position);
		
		// An out-of-range id plays nothing, but the pooled source has already been configured by
		// this point.
		if (id < sound.Clips.Count)
			source.PlayOneShot(sound.Clips[id]);
	}

	public static void PlaySound(SoundData sound, Vector3 coords)
	{
		if (NoSoundIn(sound)) return;
		if (!InAudibleRange(coords, sound.sourceData.maxDistance)) return;

		var source = GetNextSource();
		if (!source) return;
		
		SetSourceParams(ref source, sound.sourceData, coords);
		
		source.PlayOneShot(sound.RandomClip());
	}

	private static void SourceSetup(ref AudioSource source, SoundData sound, AudioClip clip)
	{
		source.clip = clip;
		source.pitch = sound.sourceData.SetPitch();
		source.volume = sound.sourceData.volume;
		source.outputAudioMixerGroup = sound.sourceData.output;
		source.spatialBlend = 0;
	}

	private static void SourceSetup(ref AudioSource source, SoundData sound, Vector3 target, AudioClip clip)
	{
		source.clip = clip;
		source.pitch = sound.sourceData.SetPitch();
		source.outputAudioMixerGroup = sound.sourceData.output;

		// Single-player plays fully 3D at target, with the source's own maxDistance set 10 units
		// past the range that InAudibleRange already enforced. Otherwise playback is 2D, and
		// volume comes from the distance to the nearest player.
		if (SoundManager.I.State.SinglePlayerMode)
		{
			source.volume = sound.sourceData.volume;
			source.gameObject.transform.position = target;
			source.spatialBlend = 1;
			source.maxDistance = sound.sourceData.maxDistance + 10;
		}
		else
		{
			source.spatialBlend = 0;
			// Example: maxDistance 30, volume 0.8, nearest player 16 away: InverseLerp(30, 2, 16)
			// = 0.5, so the volume is 0.4; at 2 or closer it is 0.8, and at 30 or farther it is 0.
			source.volume = Attenuate(sound.sourceData.maxDistance, sound.sourceData.volume, target);
		}
		
	}

	private static void SourceSetup(ref AudioSource source, AudioSourceData data)
	{
		source.clip = null;
		source.spatialBlend = 0;
		source.volume = data.volume;
		source.pitch = data.pitch;
		source.pitch = data.SetPitch();
		source.outputAudioMixerGroup = data.output;
	}

	/// <summary>
	/// This mirrors the positional SourceSetup, but it uses data.pitch as stored instead of
	/// data.SetPitch().
	/// </summary>
	private static void SetSourceParams(ref AudioSource source, AudioSourceData data, Vector3 target)
	{
		source.clip = null;

		source.pitch = data.pitch;
		source.outputAudioMixerGroup = data.output;
		
		if (SoundManager.I.State.SinglePlayerMode)
		{
			source.volume = data.volume;
			source.gameObject.transform.position = target;
			source.spatialBlend = 1;
			source.maxDistance = data.maxDistance +10;
		}
		else
		{
			source.spatialBlend = 0;
			source.volume =	Attenuate(data.maxDistance, data.volume, target);
		}
	}
	
	/// <summary>
	/// Only volume, pitch and 2D blend are set; the source keeps its current clip and mixer group.
	/// </summary>
	private static void SetFunnel(ref AudioSource source, AudioSourceData data)
	{
		source.spatialBlend = 0;
		source.volume = data.volume;
		source.pitch = data.SetPitch();
	}

	/// <summary>
	/// Returns the first source in pool order that is not playing. Sources busy with a PlayOneShot
	/// report isPlaying, so they are skipped too.
	/// </summary>
	public static AudioSource GetNextSource()
	{
		foreach (AudioSource source in SoundManager.I.Pool.SourcePool)
		{
			if (!source.isPlaying) return source;
		}
		return null;
	}

	private static float PitchRandomiser(SoundData data, float value)
	{
		return Random.Range(data.sourceData.pitch, data.sourceData.pitch + value);
	}

	private static bool NoSoundIn(SoundData sound)
	{
		// The implicit bool check on sound rejects null before Clips is touched.
		return !sound || sound.Clips.IsNullOrEmpty();
	}

	private static float GetDistanceAsFloat(Vector3 position)
	{
		// The search starts at Infinity, so with no players the result is Infinity. InAudibleRange
		// checks PlayerCount first.
		float nearest = Mathf.Infinity;
		foreach (Player player in LevelManager.I.CurrentLevel.Players)
		{
			float distance = Vector3.Distance(player.transform.position, position);
			if (distance < nearest) nearest = distance;
		}
		return nearest;
	}
	public static bool InAudibleRange(Vector3 position, float range)
	{
		if (LevelManager.I.CurrentLevel.PlayerCount == 0) return false;
		// The comparison is strict, so a source exactly at range counts as out of range.
		return GetDistanceAsFloat(position) < range;
	}

	public static float CoopAttenuate(float range, float maxVolume, Vector3 position)
	{
		var closeness = Mathf.InverseLerp(range, 2, GetDistanceAsFloat(position));

		return Mathf.Lerp(0, maxVolume, closeness);
	}
	

	private static float Attenuate(float range, float maxVolume, Vector3 position)
	{
		var closeness = Mathf.InverseLerp(range, 2, GetDistanceAsFloat(position));

		return Mathf.Lerp(0, maxVolume, closeness);
	}

	/// <summary>
	/// lastTimePlayed is the caller's own timestamp, updated by ref. Example: threshold 0.2 and
	/// last play at 5.0 means a call at 5.1 is ignored, while a call at 5.25 runs action and stores
	/// 5.25.
	/// </summary>
	public static void LimitedRetrigger(ref float lastTimePlayed, float threshold, Action action)
	{
		if (Time.time > lastTimePlayed + threshold)
		{
			action.Invoke();
			lastTimePlayed = Time.time;
		}
	}
	
	public static float GetDecibelsFullScale(AudioClip audioClip)
	{
		// Streaming clips cannot hand over sample data through GetData, so this returns 0 for
		// them.
		if (audioClip.loadType == AudioClipLoadType.Streaming) return 0;

		float[] data = new float[audioClip.samples];
		audioClip.GetData(data, 0);

		float outdB = 0;

		foreach (float s in data)
		{
			outdB += Mathf.Pow(s, 2);
		}

		// Root mean square of every sample: square, sum, divide by the count, then take the square
		// root.
		var rmsValue = Mathf.Sqrt(outdB / data.Length);
	
		// Decibels relative to an amplitude of 0.1, rounded to two decimals; for example, RMS 0.05
		// gives 20·log10(0.5) = -6.02. An all-silent clip gives RMS 0, and Log10(0) yields
		// negative infinity.
		return Mathf.Round(20 * Mathf.Log10(rmsValue / 0.1f) * 100) / 100;
	}

	public static float GetDecibels(float inputValue)
	{
		// Converts an amplitude ratio to decibels, rounded to two decimals: 1 gives 0, and 0.5
		// gives -6.02.
		return Mathf.Round(20 * Mathf.Log10(inputValue) * 100) / 100;
	}
}
