// The game scene's sounds and music, and the level's playlist and ambience: one blank clip a sound, silent music.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Start
{
    public static partial class Boot
    {
        public const string LevelPlaylistKey = "Sound/Music/PlaylistLevel0.asset";
        public const string LevelAmbienceKey = "Sound/Ambience/LevelAmbienceSetLevel0.asset";

        /// <summary>The sounds the game plays by index, with the clips the highest index its callers pass needs.</summary>
        static readonly Dictionary<string, int> indexedSounds = new Dictionary<string, int>
        {
            { "shutter", 2 }, { "radialMenu", 2 }, { "boosterScreen", 2 }, { "boosterCardPop", 2 }, { "weapon", 3 },
        };

        /// <summary>
        /// The sound manager's data: every sound its groups name, the pooled sources, the menu music on the main output,
        /// the music fades, the volume curve, the boss music sequencer and the ambience sources.
        /// </summary>
        static void SceneSounds(SoundManager soundManager)
        {
            foreach (var group in new[] { "construction", "tile", "particleSounds", "sounds", "combat", "gladiator", "resourceSounds", "puzzleSounds", "shopModules", "characterSounds" })
                Sounds(Get(soundManager, group));
            Sounds(soundManager.GetComponent<AbilitySoundCaster>());
            var tile = Get(soundManager, "tile");
            Set(tile, "edgeSpawn", Enum.GetNames(typeof(TileSounds.EdgeSpawnSoundType)).Select(edge => BlankSound("edgeSpawn" + edge)).ToList());
            Set(tile, "pOILayer", Enum.GetNames(typeof(SoundManager.LandMarkSoundType)).Select(landMark => BlankSound("poiLayer" + landMark)).ToList());

            Set(soundManager.GetComponent<SoundSourcePooler>(), "sourcePool", Sources(soundManager.transform, "PooledSource", 8));
            var outputs = soundManager.GetComponent<AudioOutputs>();
            var menuMusic = (AudioSource)Get(outputs, "main");
            menuMusic.clip = Clip("MenuMusic", 60f);
            menuMusic.loop = true;
            Set(outputs, "ambientMain", Sources(soundManager.transform, "AmbientMain", 2));
            foreach (var source in outputs.AmbientMain) source.loop = true;

            var music = soundManager.GetComponent<MusicSystem>();
            Set(music, "_settings.fadeCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            Set(music, "_settings.maxVolume", 1f);
            var configuration = soundManager.GetComponent<AudioConfiguration>();
            Set(configuration, "volumeCurve", AnimationCurve.Linear(0f, Sound.FADER_DOWN, 1f, Sound.FADER_UP));
            configuration.musicSequencers = new List<MusicSequencer> { BossMusic(soundManager.transform) };
        }

        /// <summary>Gives each sound a sound group or set names (its SoundData fields, and those of its sound sets) its clips.</summary>
        static void Sounds(object group, string prefix = "")
        {
            for (var type = group.GetType(); type != typeof(ScriptableObject) && type != typeof(AudioComponent) && type != typeof(object); type = type.BaseType)
                foreach (var field in type.GetFields(Fields))
                {
                    if (field.IsInitOnly || field.IsNotSerialized || !field.IsPublic && !field.IsDefined(typeof(SerializeField)) || field.GetValue(group) != null) continue;
                    if (field.FieldType == typeof(SoundData)) field.SetValue(group, BlankSound(prefix + field.Name));
                    else if (typeof(ScriptableObject).IsAssignableFrom(field.FieldType))
                    {
                        var set = Deserialize(ScriptableObject.CreateInstance(field.FieldType));
                        set.name = prefix + field.Name;
                        Sounds(set, set.name + ".");
                        field.SetValue(group, set);
                    }
                }
        }

        /// <summary>A sound named for the field that holds it, with one blank clip (more where the game plays it by index).</summary>
        static SoundData BlankSound(string name)
        {
            var sound = Asset<SoundData>(name);
            indexedSounds.TryGetValue(name.Substring(name.LastIndexOf('.') + 1), out var count);
            for (var i = 0; i < Math.Max(1, count); i++) sound._clips.Add(Clip(i == 0 ? name : $"{name}{i}"));
            return sound;
        }

        /// <summary>A blank clip: silent, and as long as the seconds given.</summary>
        static AudioClip Clip(string name, float seconds = 0f)
        {
            var clip = new AudioClip { name = name };
            Set(clip, "sampleCount", (int)(seconds * clip.frequency));
            return clip;
        }

        /// <summary>Audio sources, each on its own child of the parent.</summary>
        static List<AudioSource> Sources(Transform parent, string name, int count)
        {
            var sources = new List<AudioSource>();
            for (var i = 0; i < count; i++)
            {
                var source = new GameObject($"{name}{i}");
                source.transform.SetParent(parent, false);
                sources.Add(Component<AudioSource>(source));
            }
            return sources;
        }

        /// <summary>The boss music: a sequencer with its playlist of three silent stems and a source for each.</summary>
        static MusicSequencer BossMusic(Transform parent)
        {
            var gameObject = new GameObject("BossMusic");
            gameObject.transform.SetParent(parent, false);
            var sequencer = Component<MusicSequencer>(gameObject);
            var playlist = Asset<SequnecerPlaylist>("BossMusic");
            foreach (var stem in new[] { "Main", "Layer1", "Layer2" }) Set(playlist, stem + ".Clip", Clip("BossMusic" + stem, 60f));
            Set(sequencer, "playlist", playlist);
            Set(sequencer, "outputs", Sources(gameObject.transform, "Stem", 3));
            return sequencer;
        }

        /// <summary>The level planet's music playlist and ambience set, registered by address as the assets themselves.</summary>
        static void LevelSounds(LevelPlanetData planet)
        {
            var playlist = Asset<MusicData>("PlaylistLevel0");
            playlist.tracks = new[] { Clip("LevelMusic", 60f) };
            Addressables.Register(LevelPlaylistKey, playlist);
            Set(planet, "musicDataReference", new AssetReference(LevelPlaylistKey));

            var profile = Asset<LevelAmbienceProfile>("LevelAmbienceProfileLevel0");
            Set(profile, "_curves", new[] { new AnimationCurve(new Keyframe(0f, 1f)) });
            var ambience = Asset<LevelAmbienceSet>("LevelAmbienceSetLevel0");
            Set(ambience, "setting", AudioStateControl.Setting.PlanetSurface);
            Set(ambience, "_profile", profile);
            Set(ambience, "_mainlandClips", new List<AudioClip> { Clip("LevelAmbience", 60f) });
            Addressables.Register(LevelAmbienceKey, ambience);
            Set(planet, "ambienceReference", new AssetReference(LevelAmbienceKey));
        }
    }
}
