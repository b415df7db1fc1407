// Stand-in for UnityEngine.ScriptableObject: a data asset created by CreateInstance, with its Awake and OnEnable messages.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var asset = New(type);
            asset.name = "";
            Lifecycle.Assets.Add(asset);
            Messages.Send(asset, "Awake");
            Messages.Send(asset, "OnEnable");
            return asset;
        }

        /// <summary>By the parameterless constructor when the type has one, else with no constructor run (fields at their defaults), as the engine's loader makes an asset.</summary>
        internal static ScriptableObject New(Type type)
            => type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? (ScriptableObject)Activator.CreateInstance(type, true)
                : (ScriptableObject)RuntimeHelpers.GetUninitializedObject(type);
    }
}
