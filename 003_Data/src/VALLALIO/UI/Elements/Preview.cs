/*
 * Displays a preview scene's render texture in a RawImage, showing a smaller spinning loading icon
 * until an object is ready. Setup initializes components lazily, obtains the render texture and
 * scene from GameUI once, and switches to the loading state. Add and Show switch back to the
 * full-size render texture, and Release returns the scene to GameUI. The loading spin runs as a
 * process on the shared ProcessManager and is killed on disable. A resolution change recreates the
 * render texture while a scene is held.
 */
using System;
using System.Collections;
using Rennotra.ProcessManagement;
using UnityEngine;
using UnityEngine.UI;

namespace VALLALIO.UI.Elements
{
    [RequireComponent(typeof(RawImage), typeof(RectTransform))]
    public sealed class Preview : MonoBehaviour
    {
        [SerializeField] private PreviewSceneSettings previewSceneSettings;
        
        private const float LoadingIconScale = 0.25f;

        private Texture _loadingTexture;

        private RenderTexture _renderTexture;
        private RawImage _rawImage;
        private RectTransform _rectTransform;
        private Vector2 _defaultSize;
        private Vector2 _loadingSize;

        public PreviewScene Scene { get; private set; }
        
        public RawImage RawImage
        {
            get
            {
                // Falls back to GetComponent before Initialize has cached the component.
                if (!_rawImage)
                {
                    return GetComponent<RawImage>();
                }

                return _rawImage;
            }
        }

        /// <summary>
        /// A single enumerator, created in SetupLoading and reused by every Hide.
        /// </summary>
        private IEnumerator _loadingTransition;
        private bool _initialized;
        
        private ProcessManager _processManager;
        private readonly ProcessHandle _iconProcess = new ProcessHandle("Preview/Icon");

        private void Start()
        {
            Initialize();
        }

        private void OnEnable()
        {
            ScreenResolutionListener.OnResolutionChange += HandleResolutionChange;
        }

        private void OnDisable()
        {
            // The manager is set only by Initialize, which may not have run before the object is
            // disabled.
            if (_processManager != null)
            {
                _processManager.Kill(_iconProcess);
            }
            
            ScreenResolutionListener.OnResolutionChange -= HandleResolutionChange;
        }

        public void Setup()
        {
            Initialize();

            // Repeated calls keep the existing scene and texture.
            if (Scene)
            {
                return;
            }

            SetIconSizes();

            _renderTexture = GameUI.I.GetPreviewTexture(_defaultSize, previewSceneSettings, out var scene);

            Scene = scene;
            // A new scene starts in the loading state until Add or Show is called.
            Hide();

            _rawImage.enabled = true;
        }

        public void Release()
        {
            if (!Scene)
            {
                return;
            }

            // If GameUI no longer exists, nothing is released and Scene stays set.
            if (!GameUI.I)
            {
                return;
            }

            GameUI.I.ReleasePreviewTexture(Scene);

            Scene = null;
        }

        public void Add(string previewObjectKey, PreviewObject previewObject)
        {
            // Requires a scene from Setup, because Scene is not checked here.
            Scene.Add(previewObjectKey, previewObject);
            Scene.Enable(previewObjectKey);

            HideLoading();
        }

        public bool Show(string previewObjectKey)
        {
            // Returns false when there is no scene or the key is unknown, so callers create the
            // object instead.
            if (!Scene || !Scene.Contains(previewObjectKey))
            {
                return false;
            }

            Scene.Enable(previewObjectKey);

            HideLoading();
            return true;
        }

        public void Hide()
        {
            // Already in the loading state, so size and texture are left as they are.
            if(_processManager.Running(_iconProcess))
            {
                return;
            }
            
            _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _loadingSize.x);
            _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _loadingSize.y);
            _rawImage.texture = _loadingTexture;

            // The spin starts only while this object is active in the hierarchy; otherwise the
            // icon is shown without rotating.
            if (gameObject.activeInHierarchy)
            {
                _processManager.Run(_iconProcess, _loadingTransition);
            }
        }

        private void Initialize()
        {
            if (_initialized)
            {
                return;
            }

            _processManager = AssetManager.I.ProcessManager;
            
            SetComponents();
            SetupLoading();

            _initialized = true;
        }

        private void HideLoading()
        {
            _processManager.Kill(_iconProcess);
            // Undoes the loading spin's Z rotation before restoring the full size.
            _rectTransform.localRotation = Quaternion.identity;
            _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _defaultSize.x);
            _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _defaultSize.y);
            _rawImage.texture = _renderTexture;
        }

        private void HandleResolutionChange(Vector2Int resolution)
        {
            if (!Scene)
            {
                return;
            }

            SetIconSizes();

            // The texture is recreated at _defaultSize. Because SetIconSizes keeps a size it has
            // already measured, this is the size measured at the first Setup.
            _renderTexture.Release();
            _renderTexture.width = (int) _defaultSize.x;
            _renderTexture.height = (int) _defaultSize.y;
            _renderTexture.Create();
        }

        private void SetComponents()
        {
            if (!_rectTransform)
            {
                _rectTransform = (RectTransform) this.transform;
            }

            if (!_rawImage)
            {
                _rawImage = GetComponent<RawImage>();
            }
        }

        private void SetIconSizes()
        {
            // Sizes are measured once, and after that the stored values are kept.
            if (_defaultSize != Vector2.zero)
            {
                return;
            }

            _defaultSize = _rectTransform.rect.size;

            if (_defaultSize == Vector2.zero)
            {
                // A zero-size rect throws here instead of producing a zero-size texture.
                throw new Exception("Preview size is zero");
            }

            // The loading icon is a square a quarter of the shorter side. For example, a 400 by
            // 300 rect gives a 75 by 75 icon.
            var loadingImageLength = Mathf.Min(_defaultSize.x, _defaultSize.y) * LoadingIconScale;
            _loadingSize = new Vector2(loadingImageLength, loadingImageLength);
        }

        private void SetupLoading()
        {
            _loadingTexture = AssetManager.I.Assets.LoadingSprite.texture;

            // Built once: a looping rotation of this RectTransform about Z that follows the
            // clockwise curve.
            _loadingTransition = new TransitionLocalRotation(_rectTransform, CustomTransition.Axis.Z,
                AssetManager.I.Curves.RotatingClockwise, null, CustomTransition.Type.Looping).GetTransition(true);
        }
    }
}
