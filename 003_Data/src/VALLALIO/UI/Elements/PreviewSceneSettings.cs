/*
 * Serializable camera settings for a preview scene: clear flags, background color, projection
 * type, orthographic size, field of view, an optional material override and the camera
 * orientation. All of them are exposed read-only.
 */
using UnityEngine;

namespace VALLALIO.UI.Elements {
    [System.Serializable]
    public class PreviewSceneSettings {
        [SerializeField]
        private CameraClearFlags cameraClearFlags = CameraClearFlags.SolidColor;
        /// <summary>
        /// Defaults to fully transparent black.
        /// </summary>
        [SerializeField]
        private Color backgroundColor = new Color(0f, 0f, 0f, 0f);
        [SerializeField]
        private CameraProjectionType projectionType;
        /// <summary>
        /// Both the orthographic size and the field of view are kept, whatever the projection type.
        /// </summary>
        [SerializeField]
        private float orthographicSize = 3.2f;
        [SerializeField]
        private float fov = 30f;
        [SerializeField]
        private Optional<Material> overrideMaterial = default;

        /// <summary>
        /// Defaults to an orientation built from (0, 0, 10), (0, 180, 0) and Vector3.one.
        /// </summary>
        [field: SerializeField]
        public Orientation CameraOrientation {
            get;
            private set;
        } = new Orientation(new Vector3(0f, 0f, 10f), new Vector3(0f, 180f, 0f), Vector3.one);

        public CameraClearFlags CameraClearFlags {
            get {
                return cameraClearFlags;
            }
        }
        public Color BackgroundColor {
            get {
                return backgroundColor;
            }
        }
        public CameraProjectionType CameraProjectionType {
            get {
                return projectionType;
            }
        }
        public float OrthographicSize {
            get {
                return orthographicSize;
            }
        }
        public float Fov {
            get {
                return fov;
            }
        }
        public Optional<Material> OverrideMaterial {
            get {
                return overrideMaterial;
            }
        }

        /// <summary>
        /// True only for the SolidColor and Skybox clear flags; Depth and Nothing give false.
        /// </summary>
        private bool ShowBackgroundColor() {
            return cameraClearFlags == CameraClearFlags.SolidColor || cameraClearFlags == CameraClearFlags.Skybox;
        }
    }
}
