// The engine's part of loading scene data: serialized fields, set as a scene or an asset holds them.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Start
{
    public static partial class Boot
    {
        static Transform prefabs;

        /// <summary>A prefab: a template under the inactive holder, so only its clones run.</summary>
        static GameObject Prefab(string name, params Type[] components)
        {
            var prefab = new GameObject(name);
            prefab.transform.SetParent(prefabs, false);
            foreach (var type in components) Deserialize(prefab.AddComponent(type));
            return prefab;
        }

        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>A data asset as loaded from disk: created, with its serialized arrays, lists and classes present.</summary>
        public static T Asset<T>(string name = null) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = name ?? typeof(T).Name;
            Deserialize(asset);
            return asset;
        }

        /// <summary>Sets a serialized field (private ones too, of a base class, or inside a serialized struct/class by a dotted path).</summary>
        public static void Set(object target, string path, object value)
        {
            var dot = path.IndexOf('.');
            var field = Field(target.GetType(), dot < 0 ? path : path.Substring(0, dot));
            if (dot < 0)
            {
                field.SetValue(target, value);
                return;
            }
            var inner = field.GetValue(target);
            Set(inner, path.Substring(dot + 1), value);
            field.SetValue(target, inner);
        }

        /// <summary>
        /// Gives each named reference a plain element of its own type under the component: a child object, or a child
        /// holding that component, as a scene wires its UI and parts together.
        /// </summary>
        public static T Wire<T>(T component, params string[] paths) where T : Component
        {
            foreach (var path in paths)
            {
                var type = FieldType(component.GetType(), path);
                // A part of a UI element is a UI element too.
                var child = new GameObject(path, component.transform is RectTransform ? typeof(RectTransform) : typeof(Transform));
                child.transform.SetParent(component.transform, false);
                Set(component, path, type == typeof(GameObject) ? child : Deserialize(child.AddComponent(type)));
                LocalizedText(child);
            }
            return component;
        }

        /// <summary>Points each named reference at the component of its type on the same object, adding it there if missing.</summary>
        public static T Link<T>(T component, params string[] fields) where T : Component
        {
            foreach (var field in fields)
            {
                var type = FieldType(component.GetType(), field);
                Set(component, field, component.GetComponent(type) ?? Deserialize(component.gameObject.AddComponent(type)));
            }
            return component;
        }

        /// <summary>
        /// Gives each named Localize part its term, as the scene holds it; a params manager gets a Localize with the term
        /// on its own object, whose text the manager's parameters fill.
        /// </summary>
        static T Terms<T>(T component, params (string field, string term)[] terms) where T : Component
        {
            foreach (var (field, term) in terms)
            {
                var part = (Component)Get(component, field);
                Set(part as I2.Loc.Localize ?? Component<I2.Loc.Localize>(part.gameObject), "mTerm", term);
                LocalizedText(part.gameObject);
            }
            return component;
        }

        /// <summary>A Localize part fills the text on its own object.</summary>
        static void LocalizedText(GameObject part)
        {
            if (part.GetComponent<I2.Loc.Localize>() && !part.GetComponent<TMPro.TMP_Text>()) Component<TMPro.TextMeshProUGUI>(part);
        }

        public static object Get(object target, string field) => Field(target.GetType(), field).GetValue(target);

        static FieldInfo Field(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var info = t.GetField(name, Fields) ?? t.GetField($"<{name}>k__BackingField", Fields);
                if (info != null && !info.IsNotSerialized) return info;
            }
            throw new MissingFieldException(type.Name, name);
        }

        static Type FieldType(Type type, string path)
        {
            foreach (var name in path.Split('.')) type = Field(type, name).FieldType;
            return type;
        }

        /// <summary>
        /// What the engine's serializer gives a loaded object: a serialized array, list or [Serializable] class is never
        /// null (empty, or with its defaults); references to engine objects stay null until the data names one.
        /// </summary>
        static T Deserialize<T>(T target, int depth = 0)
        {
            if (target == null || depth > 8) return target;
            for (var type = target.GetType(); type != null && type.Assembly != typeof(Object).Assembly && type != typeof(object); type = type.BaseType)
                foreach (var field in type.GetFields(Fields))
                {
                    if (field.IsLiteral || field.IsInitOnly || field.IsNotSerialized) continue;
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField))) continue;
                    var value = field.GetValue(target);
                    if (value == null && (value = Empty(field.FieldType)) != null) field.SetValue(target, value);
                    if (value == null || value is Object || value is string || field.FieldType.IsPrimitive || field.FieldType.IsEnum) continue;
                    Deserialize(value, depth + 1);
                    if (field.FieldType.IsValueType) field.SetValue(target, value);
                }
            return target;
        }

        public static T Component<T>(GameObject gameObject) where T : Component
        {
            return Deserialize(gameObject.AddComponent<T>());
        }

        static object Empty(Type type)
        {
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (type == typeof(string)) return "";
            if (typeof(Object).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || !type.IsSerializable || typeof(Delegate).IsAssignableFrom(type)) return null;
            return type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
        }
    }
}
