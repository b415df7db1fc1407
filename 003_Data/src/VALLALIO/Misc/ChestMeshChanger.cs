/*
 * Changes how a chest looks by assigning new meshes to its bottom and top mesh filters.
 */
using UnityEngine;

namespace VALLALIO.Misc {
    public class ChestMeshChanger : MonoBehaviour {
        [SerializeField]
        private MeshFilter bottomMeshFilter;
        [SerializeField]
        private MeshFilter topMeshFilter;

        public void SetMesh(Mesh bottomMesh, Mesh topMesh) {
            bottomMeshFilter.mesh = bottomMesh;
            topMeshFilter.mesh = topMesh;
        }
    }
}
