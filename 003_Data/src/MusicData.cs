/*
 * Playlist asset made of an array of tracks and a flag that makes MusicSystem start the playlist
 * at a random track.
 */
using Sirenix.OdinInspector;
using UnityEngine;

[CreateAssetMenu(fileName = "Playlist", menuName = "Sound/MusicData", order = 1)]
public class MusicData : ScriptableObject
{
    public bool dungeonPlaylist;
    public AudioClip[] tracks;
}
