// Stand-in for the engine's Instantiate: clones an object tree and its components' serialized fields; references inside the tree point at the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ICloneableAsset cloneable) return cloneable.CloneAsset();
            if (original is ScriptableObject asset)
            {
                var copy = ScriptableObject.New(asset.GetType());
                copy.name = asset.name + "(Clone)";
                CopyFields(asset, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
                Lifecycle.Assets.Add(copy);
                Messages.Send(copy, "Awake");
                Messages.Send(copy, "OnEnable");
                return copy;
            }
            var sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            // Only GameObjects, components and ScriptableObjects can be cloned here. Unity's
            // Instantiate also copies other objects such as materials and meshes.
            if (sourceRoot == null) throw new ArgumentException("Can't instantiate " + original.GetType().Name);

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Lifecycle.suspendMessages++;
            GameObject root;
            try
            {
                root = CloneTree(sourceRoot, map);
                root.name = sourceRoot.name + "(Clone)";
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component source && !(source is Transform))
                        CopyFields(source, (Component)pair.Value, map);
                if (parent != null) root.transform.SetParent(parent, worldPositionStays);
                if (position.HasValue) root.transform.position = position.Value;
                if (rotation.HasValue) root.transform.rotation = rotation.Value;
            }
            finally
            {
                Lifecycle.suspendMessages--;
            }
            foreach (var clone in map.Values.OfType<MonoBehaviour>().ToArray())
                if (clone.gameObject.activeInHierarchy && !clone.destroyed) Lifecycle.Activate(clone);
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name, source.transform.GetType());
            map[source] = clone;
            clone.layer = source.layer;
            clone.tag = source.tag;
            if (!source.activeSelf) clone.SetActive(false);
            var t = clone.transform;
            map[source.transform] = t;
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            CopyFields(source.transform, t, map, typeof(Transform));
            foreach (var component in source.components.Skip(1).Where(c => !c.destroyed))
            {
                var copy = Lifecycle.Attach(clone, component.GetType(), false);
                map[component] = copy;
                if (component is Behaviour behaviour) ((Behaviour)copy).enabled = behaviour.enabled;
            }
            foreach (var child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(t, false);
            return clone;
        }

        /// <summary>Copies what the engine serializes: public and [SerializeField] fields of the object's own classes, and every field of the engine's stand-in components.</summary>
        static void CopyFields(object source, object target, Dictionary<object, object> map, Type stopAt = null)
        {
            for (var type = source.GetType(); type != null && type != stopAt && type != typeof(MonoBehaviour) && type != typeof(Behaviour)
                && type != typeof(Component) && type != typeof(ScriptableObject) && type != typeof(Object); type = type.BaseType)
            {
                var engineType = type.Assembly == typeof(Object).Assembly;
                foreach (var field in type.GetFields(Fields))
                {
                    if (field.IsLiteral || field.IsNotSerialized || field.IsInitOnly && !engineType) continue;
                    if (!engineType && !Serialized(field)) continue;
                    field.SetValue(target, Copy(field.GetValue(source), map));
                }
            }
        }

        internal static bool Serialized(FieldInfo field)
            => !field.IsNotSerialized && (field.IsPublic || field.IsDefined(typeof(SerializeField)) || field.IsDefined(typeof(SerializeReference)));

        static object Copy(object value, Dictionary<object, object> map)
        {
            // A null field stays null here. Outside [SerializeReference], Unity's serializer fills
            // a null [Serializable] class field with a new instance when it copies.
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
            if (value is Object unityObject) return map.TryGetValue(unityObject, out var mapped) ? mapped : value;
            if (value is Delegate) return null;
            // Through this map, a plain object reached twice becomes one shared clone, and cycles
            // are kept. Outside [SerializeReference], Unity's serializer gives every field its own
            // copy and keeps no shared references.
            if (map.TryGetValue(value, out var done)) return done;
            var type = value.GetType();
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (var i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (var item in (IList)value) copy.Add(Copy(item, map));
                return copy;
            }
            // Any type marked serializable in .NET passes here, Dictionary included, though Unity
            // does not serialize dictionaries.
            if (!type.IsSerializable && !type.IsValueType) return null;
            if (type.IsValueType && type.Assembly == typeof(Object).Assembly) return value;
            var clone = type.IsValueType || type.GetConstructor(Type.EmptyTypes) == null ? RuntimeHelpers.GetUninitializedObject(type) : Activator.CreateInstance(type);
            if (!type.IsValueType) map[value] = clone;
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (var field in t.GetFields(Fields))
                    if (!field.IsLiteral && (Serialized(field) || t.Assembly == typeof(Object).Assembly && !field.IsNotSerialized))
                        field.SetValue(clone, Copy(field.GetValue(value), map));
            return clone;
        }
    }
}
