/*
 * Maps particle sound types to their sound assets through a dictionary that DataSetup rebuilds
 * from the serialized fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ParticleSounds
{
    /// <summary>
    /// Unity does not serialize Dictionary, so this stays empty until DataSetup runs.
    /// </summary>
    public Dictionary<ParticleSoundType, SoundData> particleSoundSet = new Dictionary<ParticleSoundType, SoundData>();


    public void DataSetup()
    {
        // None maps to null, so looking it up finds an entry but no sound. playerLevelUp has no
        // entry.
        particleSoundSet = new Dictionary<ParticleSoundType, SoundData>
        {
            {ParticleSoundType.None, null},
            {ParticleSoundType.Lightning, lightning},
            {ParticleSoundType.FlameBurst, flameBurst},
            {ParticleSoundType.FlameThrower, flameThrower},
            {ParticleSoundType.Arrows, arrows},
            {ParticleSoundType.MiscProjectile, miscProjectile},
        };
    }

    public SoundData playerLevelUp;
    public SoundData lightning;
    public SoundData flameBurst;
    public SoundData flameThrower;
    public SoundData arrows;
    public SoundData miscProjectile;
}
