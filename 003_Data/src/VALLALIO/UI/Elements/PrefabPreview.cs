/*
 * Shows a 3D object in a UI preview. It prepares the Preview, obtains or reuses an object keyed by
 * its name, places it with the given local transform and remembers it as the current object.
 * SetupPreview first loads the prefab by address, while SetupSkinPreview uses the given GameObject
 * directly. ReleasePreview hands the preview scene back and clears the current object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace VALLALIO.UI.Elements
{
    public class PrefabPreview : MonoBehaviour
    {
        [SerializeField] private Preview preview;

        public RawImage PreviewRawImage => preview.RawImage;

        private PreviewObject _currentPreviewObject;

        public PreviewObject CurrentPreviewObject => _currentPreviewObject;

        public void SetupPreview<T>(string previewAddress, Vector3 position, Quaternion rotation, Vector3 scale, Action callback = null) where T : UnityEngine.Object
        {
            preview.Setup();

            AssetManager.LoadAsset<T>(previewAddress, (previewPrefab) =>
            {
                // If the preview was released before the load finished, Scene is null and nothing
                // is created.
                if (preview.Scene == null)
                {
                    return;
                }

                // An object already in the scene under this name is re-enabled rather than
                // instantiated. In that case the callback does not run and CurrentPreviewObject
                // keeps its previous value.
                if (preview.Show(previewPrefab.name))
                {
                    return;
                }

                var previewObject = previewPrefab.GetGameObject();
                _currentPreviewObject = GameUI.I.ConvertToPreviewObject(Instantiate(previewObject));

                InitializePreview(position, rotation, scale);

                preview.Add(previewPrefab.name, CurrentPreviewObject);
                
                callback?.Invoke();
            }, false, true);
        }

        public void SetupSkinPreview(GameObject pawnSkin, Vector3 position, Quaternion rotation, Vector3 scale,
            Action callback = null)
        {
            preview.Setup();
            
            // Same reuse rule as SetupPreview: no new instance, no callback and no change to
            // CurrentPreviewObject.
            if (preview.Show(pawnSkin.name))
            {
                return;
            }
            
            _currentPreviewObject = GameUI.I.ConvertToPreviewObject(Instantiate(pawnSkin));
            
            InitializePreview(position, rotation, scale);
            
            preview.Add(pawnSkin.name, CurrentPreviewObject);
            
            callback?.Invoke();
        }

        private void InitializePreview(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            // Position, rotation and scale are applied as local values after the object is
            // initialized with the scene.
            CurrentPreviewObject.Initialize(preview.Scene);
            
            CurrentPreviewObject.transform.localPosition = position;
            CurrentPreviewObject.transform.localRotation = rotation;
            CurrentPreviewObject.transform.localScale = scale;
        }

        public Animator GetPreviewAnimator()
        {
            // Returns null when no object has been created, or after ReleasePreview.
            if (!CurrentPreviewObject)
            {
                return null;
            }

            return CurrentPreviewObject.GetComponentInChildren<Animator>();
        }

        public void ReleasePreview()
        {
            preview.Release();
            _currentPreviewObject = null;
        }
    }
}
