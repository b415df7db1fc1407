// Stand-in for UnityEngine.Shader, Material and MaterialPropertyBlock (engine rendering): property values kept by id, so Get returns what Set stored; keywords in a set.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>Shader property values by id, as a material, a property block and the global state keep them.</summary>
    internal sealed class PropertySheet
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();

        internal int Count => values.Count;
        internal void Clear() => values.Clear();
        internal void CopyFrom(PropertySheet other)
        {
            values.Clear();
            foreach (var pair in other.values) values[pair.Key] = pair.Value is Array array ? array.Clone() : pair.Value;
        }

        // Ints are kept as floats, as the engine does, so SetInt then GetFloat (or the reverse) agree.
        internal void SetFloat(int id, float value) => values[id] = value;
        internal float GetFloat(int id) => values.TryGetValue(id, out var v) && v is float f ? f : 0f;
        internal void SetVector(int id, Vector4 value) => values[id] = value;
        internal Vector4 GetVector(int id) => values.TryGetValue(id, out var v) ? v is Vector4 x ? x : v is Color c ? (Vector4)c : default : default;
        internal void SetColor(int id, Color value) => values[id] = value;
        internal Color GetColor(int id) => values.TryGetValue(id, out var v) ? v is Color c ? c : v is Vector4 x ? (Color)x : default : default;
        internal void SetMatrix(int id, Matrix4x4 value) => values[id] = value;
        internal Matrix4x4 GetMatrix(int id) => values.TryGetValue(id, out var v) && v is Matrix4x4 m ? m : Matrix4x4.identity;
        internal void SetTexture(int id, Texture value) => values[id] = value;
        internal Texture GetTexture(int id) => values.TryGetValue(id, out var v) ? v as Texture : null;
        /// <summary>
        /// Each call stores a copy of the whole sequence at its own length, so a later longer or
        /// shorter array replaces the earlier one outright. Unity instead fixes an array property's
        /// length at its first set, ignores items beyond that length later, and keeps the old
        /// elements past the end of a shorter array.
        /// </summary>
        internal void SetArray<T>(int id, IEnumerable<T> value) => values[id] = value.ToArray();
        internal T[] GetArray<T>(int id) => values.TryGetValue(id, out var v) && v is T[] a ? (T[])a.Clone() : null;
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly PropertySheet globals = new PropertySheet();
        static readonly HashSet<string> keywords = new HashSet<string>();

        Shader() { }

        public static int PropertyToID(string name)
        {
            if (name == null) throw new ArgumentNullException(nameof(name));
            lock (ids)
            {
                if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }

        public static void SetGlobalFloat(string name, float value) => globals.SetFloat(PropertyToID(name), value);
        public static void SetGlobalFloat(int nameID, float value) => globals.SetFloat(nameID, value);
        public static void SetGlobalInt(string name, int value) => globals.SetFloat(PropertyToID(name), value);
        public static void SetGlobalInt(int nameID, int value) => globals.SetFloat(nameID, value);
        public static void SetGlobalVector(string name, Vector4 value) => globals.SetVector(PropertyToID(name), value);
        public static void SetGlobalVector(int nameID, Vector4 value) => globals.SetVector(nameID, value);
        public static void SetGlobalColor(string name, Color value) => globals.SetColor(PropertyToID(name), value);
        public static void SetGlobalColor(int nameID, Color value) => globals.SetColor(nameID, value);
        public static void SetGlobalMatrix(string name, Matrix4x4 value) => globals.SetMatrix(PropertyToID(name), value);
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) => globals.SetMatrix(nameID, value);
        public static void SetGlobalTexture(string name, Texture value) => globals.SetTexture(PropertyToID(name), value);
        public static void SetGlobalTexture(int nameID, Texture value) => globals.SetTexture(nameID, value);
        public static void SetGlobalVectorArray(string name, Vector4[] values) => globals.SetArray(PropertyToID(name), values);
        public static void SetGlobalVectorArray(int nameID, Vector4[] values) => globals.SetArray(nameID, values);
        public static void SetGlobalVectorArray(string name, List<Vector4> values) => globals.SetArray(PropertyToID(name), values);
        public static void SetGlobalVectorArray(int nameID, List<Vector4> values) => globals.SetArray(nameID, values);
        public static void SetGlobalMatrixArray(string name, Matrix4x4[] values) => globals.SetArray(PropertyToID(name), values);
        public static void SetGlobalMatrixArray(int nameID, Matrix4x4[] values) => globals.SetArray(nameID, values);
        public static void SetGlobalMatrixArray(string name, List<Matrix4x4> values) => globals.SetArray(PropertyToID(name), values);
        public static void SetGlobalMatrixArray(int nameID, List<Matrix4x4> values) => globals.SetArray(nameID, values);

        public static float GetGlobalFloat(string name) => globals.GetFloat(PropertyToID(name));
        public static float GetGlobalFloat(int nameID) => globals.GetFloat(nameID);
        public static int GetGlobalInt(string name) => (int)globals.GetFloat(PropertyToID(name));
        public static int GetGlobalInt(int nameID) => (int)globals.GetFloat(nameID);
        public static Vector4 GetGlobalVector(string name) => globals.GetVector(PropertyToID(name));
        public static Vector4 GetGlobalVector(int nameID) => globals.GetVector(nameID);
        public static Color GetGlobalColor(int nameID) => globals.GetColor(nameID);
        public static Matrix4x4 GetGlobalMatrix(int nameID) => globals.GetMatrix(nameID);
        public static Texture GetGlobalTexture(string name) => globals.GetTexture(PropertyToID(name));
        public static Texture GetGlobalTexture(int nameID) => globals.GetTexture(nameID);
        public static Vector4[] GetGlobalVectorArray(string name) => globals.GetArray<Vector4>(PropertyToID(name));
        public static Vector4[] GetGlobalVectorArray(int nameID) => globals.GetArray<Vector4>(nameID);
        public static Matrix4x4[] GetGlobalMatrixArray(int nameID) => globals.GetArray<Matrix4x4>(nameID);

        public static void EnableKeyword(string keyword) => keywords.Add(keyword);
        public static void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public static bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        public static void EnableKeyword(in GlobalKeyword keyword) => keywords.Add(keyword.name);
        public static void DisableKeyword(in GlobalKeyword keyword) => keywords.Remove(keyword.name);
        public static bool IsKeywordEnabled(in GlobalKeyword keyword) => keywords.Contains(keyword.name);
        public static void SetKeyword(in GlobalKeyword keyword, bool value)
        {
            if (value) EnableKeyword(keyword);
            else DisableKeyword(keyword);
        }

        /// <summary>Forgets every global value and keyword (property ids stay stable).</summary>
        internal static void ResetGlobals()
        {
            globals.Clear();
            keywords.Clear();
        }
    }

    public class Material : Object, ICloneableAsset
    {
        static readonly int MainTexId = Shader.PropertyToID("_MainTex");
        internal readonly PropertySheet properties = new PropertySheet();

        public Material(Shader shader) => this.shader = shader;

        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            name = source.name;
            shader = source.shader;
            properties.CopyFrom(source.properties);
        }

        Object ICloneableAsset.CloneAsset() => new Material(this) { name = name + "(Clone)" };

        public Shader shader { get; set; }
        public Texture mainTexture { get => GetTexture(MainTexId); set => SetTexture(MainTexId, value); }

        public void SetFloat(string name, float value) => properties.SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => properties.SetFloat(nameID, value);
        public void SetInt(string name, int value) => properties.SetFloat(Shader.PropertyToID(name), value);
        public void SetInt(int nameID, int value) => properties.SetFloat(nameID, value);
        public void SetColor(string name, Color value) => properties.SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => properties.SetColor(nameID, value);
        public void SetVector(string name, Vector4 value) => properties.SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => properties.SetVector(nameID, value);
        public void SetMatrix(string name, Matrix4x4 value) => properties.SetMatrix(Shader.PropertyToID(name), value);
        public void SetMatrix(int nameID, Matrix4x4 value) => properties.SetMatrix(nameID, value);
        public void SetTexture(string name, Texture value) => properties.SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => properties.SetTexture(nameID, value);
        public void SetVectorArray(string name, Vector4[] values) => properties.SetArray(Shader.PropertyToID(name), values);
        public void SetVectorArray(int nameID, Vector4[] values) => properties.SetArray(nameID, values);
        public void SetVectorArray(string name, List<Vector4> values) => properties.SetArray(Shader.PropertyToID(name), values);
        public void SetVectorArray(int nameID, List<Vector4> values) => properties.SetArray(nameID, values);

        public float GetFloat(string name) => properties.GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => properties.GetFloat(nameID);
        public int GetInt(string name) => (int)properties.GetFloat(Shader.PropertyToID(name));
        public int GetInt(int nameID) => (int)properties.GetFloat(nameID);
        public Color GetColor(string name) => properties.GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => properties.GetColor(nameID);
        public Vector4 GetVector(string name) => properties.GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => properties.GetVector(nameID);
        public Matrix4x4 GetMatrix(string name) => properties.GetMatrix(Shader.PropertyToID(name));
        public Matrix4x4 GetMatrix(int nameID) => properties.GetMatrix(nameID);
        public Texture GetTexture(string name) => properties.GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => properties.GetTexture(nameID);
        public Vector4[] GetVectorArray(string name) => properties.GetArray<Vector4>(Shader.PropertyToID(name));
        public Vector4[] GetVectorArray(int nameID) => properties.GetArray<Vector4>(nameID);
    }

    public sealed class MaterialPropertyBlock
    {
        internal readonly PropertySheet properties = new PropertySheet();

        public bool isEmpty => properties.Count == 0;
        public void Clear() => properties.Clear();

        public void SetFloat(string name, float value) => properties.SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => properties.SetFloat(nameID, value);
        public void SetInt(string name, int value) => properties.SetFloat(Shader.PropertyToID(name), value);
        public void SetInt(int nameID, int value) => properties.SetFloat(nameID, value);
        public void SetColor(string name, Color value) => properties.SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => properties.SetColor(nameID, value);
        public void SetVector(string name, Vector4 value) => properties.SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => properties.SetVector(nameID, value);
        public void SetTexture(string name, Texture value) => properties.SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => properties.SetTexture(nameID, value);

        public float GetFloat(string name) => properties.GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => properties.GetFloat(nameID);
        public int GetInt(int nameID) => (int)properties.GetFloat(nameID);
        public Color GetColor(string name) => properties.GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => properties.GetColor(nameID);
        public Vector4 GetVector(int nameID) => properties.GetVector(nameID);
        public Texture GetTexture(int nameID) => properties.GetTexture(nameID);
    }

    /// <summary>
    /// An engine asset that Instantiate copies as a whole (a material, a mesh, a texture), rather than as an object tree.
    /// The core's Cloner is meant to call CloneAsset for such objects.
    /// </summary>
    internal interface ICloneableAsset
    {
        Object CloneAsset();
    }
}
