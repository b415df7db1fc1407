/*
 * Serializable level records: RemoteLevel and ManualLevel carry short-named fields, and LevelInfo
 * holds a key and prefab name, set either directly or copied from a RemoteLevel.
 */
using UnityEngine;

[System.Serializable]
public class RemoteLevel
{
	public string k; // key
	public string p; // prefab
	public string t;
}

[System.Serializable]
public class ManualLevel
{
	public string k;
	public int n;
}

[System.Serializable]
public class LevelInfo
{
    public string Key;
    public string Prefab;

    public LevelInfo(string key, string prefab)
    {
        Key = key;
		Prefab = prefab;
    }

	/// <summary>
	/// Copies k and p only; t is not carried into LevelInfo.
	/// </summary>
	public LevelInfo(RemoteLevel remoteLevel)
	{
		Key = remoteLevel.k;
		Prefab = remoteLevel.p;
	}
}
