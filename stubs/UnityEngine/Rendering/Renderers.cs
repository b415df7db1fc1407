// Stand-in for UnityEngine.Renderer and its kinds, Mesh and MeshFilter (engine rendering): they hold their materials, property blocks, meshes and settings; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        bool[] instanced = new bool[0];
        readonly Dictionary<int, PropertySheet> blocks = new Dictionary<int, PropertySheet>();

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set
            {
                if (shared.Length == 0) sharedMaterials = new[] { value };
                else SetSlot(0, value, false);
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set
            {
                shared = value == null ? new Material[0] : (Material[])value.Clone();
                instanced = new bool[shared.Length];
            }
        }

        /// <summary>The first material, copied for this renderer on first use (as the engine does), so changes stay here.</summary>
        public Material material
        {
            get => shared.Length > 0 ? Instance(0) : null;
            set
            {
                if (shared.Length == 0) sharedMaterials = new[] { value };
                else SetSlot(0, value, true);
            }
        }

        public Material[] materials
        {
            get => Enumerable.Range(0, shared.Length).Select(Instance).ToArray();
            set
            {
                sharedMaterials = value;
                for (var i = 0; i < instanced.Length; i++) instanced[i] = true;
            }
        }

        void SetSlot(int index, Material value, bool owned)
        {
            shared[index] = value;
            instanced[index] = owned;
        }

        Material Instance(int index)
        {
            if (!instanced[index] && shared[index] != null)
                shared[index] = new Material(shared[index]) { name = shared[index].name + " (Instance)" };
            instanced[index] = true;
            return shared[index];
        }

        /// <summary>Fills the block with what was set for the whole renderer (cleared if nothing was).</summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties) => GetPropertyBlock(properties, -1);

        /// <summary>Fills the block with what was set for one material slot (cleared if nothing was).</summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (properties == null) throw new ArgumentNullException(nameof(properties));
            if (blocks.TryGetValue(materialIndex, out var sheet)) properties.properties.CopyFrom(sheet);
            else properties.Clear();
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) => SetPropertyBlock(properties, -1);

        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (properties == null || properties.isEmpty)
            {
                blocks.Remove(materialIndex);
                return;
            }
            var sheet = new PropertySheet();
            sheet.CopyFrom(properties.properties);
            blocks[materialIndex] = sheet;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };

        public Gradient colorGradient { get; set; } = new Gradient();

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length) throw new IndexOutOfRangeException($"LineRenderer.SetPosition index {index} out of bounds (positionCount {positions.Length}).");
            positions[index] = position;
        }

        public Vector3 GetPosition(int index) => positions[index];
    }

    public sealed class TrailRenderer : Renderer
    {
        public bool emitting { get; set; } = true;
    }

    public sealed class Mesh : Object, ICloneableAsset
    {
        Vector3[] vertexArray = new Vector3[0];

        public Mesh() { }

        public Vector3[] vertices { get => (Vector3[])vertexArray.Clone(); set => vertexArray = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        public Bounds bounds { get; set; }

        /// <summary>Fits the bounds to the vertices.</summary>
        public void RecalculateBounds()
        {
            if (vertexArray.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = vertexArray[0], max = vertexArray[0];
            foreach (var v in vertexArray)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        internal Mesh Copy(string copyName)
            => new Mesh { name = copyName, vertexArray = (Vector3[])vertexArray.Clone(), bounds = bounds };

        Object ICloneableAsset.CloneAsset() => Copy(name + "(Clone)");
    }

    public sealed class MeshFilter : Component
    {
        Mesh shared;
        bool instanced;

        public Mesh sharedMesh
        {
            get => shared;
            set
            {
                shared = value;
                instanced = false;
            }
        }

        /// <summary>The mesh, copied for this filter on first use (as the engine does), so changes stay here.</summary>
        public Mesh mesh
        {
            get
            {
                // With no shared mesh, this stub returns null and keeps nothing. Unity instead
                // creates a new empty mesh, assigns it to the filter and returns it.
                if (!instanced && shared != null) shared = shared.Copy(shared.name + " Instance");
                instanced = shared != null;
                return shared;
            }
            set
            {
                shared = value;
                instanced = value != null;
            }
        }
    }
}
