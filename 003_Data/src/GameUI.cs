/*
 * Holds a particle-settings struct and a single MonoBehaviour that runs the shared UI canvas.
 * Screens are kept one per type in `Screens` and reached through typed properties that `SetScreen`
 * fills. `OpenScreen` and `PreLoadUI` load a missing screen by the enum's name through
 * `AssetManager`, and `Setup` waits on those typed properties to preload screens one after
 * another. The class also flies pooled sprite particles toward a target rect, hands out a render
 * texture for each preview scene, and plays a shutter transition. `Initialize` must run before
 * `Setup` and before a deferred pairing-screen open, because it assigns `_processManager`.
 */
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Rennotra.ProcessManagement;
using InputManagement;
using VALLALIO.UI.Elements;
using Sirenix.OdinInspector;
using UI;
using UI.Elements;
using UI.PerPlayerUI;
using UI.Screens.CoopScreen;
using UI.Screens.MainMenuScreen;
using UI.Screens.PauseScreen;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Value bundle read only by ParticleSequence. Both curves are sampled over their last key's time,
/// so each curve needs at least one key. The first two constructors chain into the full one and
/// fill the missing sprite and curves from AssetManager.I.
/// </summary>
public struct ParticleSettings {
  public RectTransform target;
  public Sprite sprite;
  public AnimationCurve velocityCurve;
  public AnimationCurve scaleCurve;
  /// <summary>
  /// Seconds the particle drifts on its random start velocity before it begins homing on the
  /// target.
  /// </summary>
  public float delay;

  /// <summary>
  ///   Total duration is delay + duration.
  /// </summary>
  public float duration;

  /// <summary>
  /// Fraction before the end of the homing phase at which the callback fires. With the default 0.25
  /// the callback runs when normalized t reaches 0.75, which is 0.3 s into a 0.4 s duration.
  /// </summary>
  public float callbackOffset;
  /// <summary>
  /// Scales a random vector inside the unit circle. That velocity is added to the position once per
  /// frame and is not scaled by delta time, so the first frame can move the particle up to this
  /// many canvas units.
  /// </summary>
  public float force;
  /// <summary>
  /// Each frame velocity loses velocity * damping * dt. With 6 at 60 fps, each frame keeps 90% of
  /// the previous velocity.
  /// </summary>
  public float damping;
  /// <summary>
  /// Uniform scale the scale curve blends toward. The default of 0 shrinks the particle away by the
  /// end.
  /// </summary>
  public float targetScale;

  public ParticleSettings(RectTransform target, float delay = 0.4f, float duration = 0.4f,
                          float callbackOffset = 0.25f, float force = 30.0f, float damping = 6.0f,
                          float targetScale = 0) : this(target, AssetManager.I.Assets.TicketSprite,
                                                        AssetManager.I.Curves.UIParticleVelocity,
                                                        AssetManager.I.Curves.UIParticleScale, delay, duration,
                                                        callbackOffset, force, damping, targetScale) { }

  public ParticleSettings(RectTransform target, Sprite sprite, float delay = 0.4f, float duration = 0.4f,
                          float callbackOffset = 0.25f, float force = 30.0f, float damping = 6.0f,
                          float targetScale = 0) : this(target, sprite, AssetManager.I.Curves.UIParticleVelocity,
                                                        AssetManager.I.Curves.UIParticleScale, delay, duration,
                                                        callbackOffset, force, damping, targetScale) { }

  public ParticleSettings(RectTransform target, Sprite sprite, AnimationCurve velocityCurve, AnimationCurve scaleCurve,
                          float delay = 0.4f, float duration = 0.4f, float callbackOffset = 0.25f, float force = 30.0f, float damping = 6.0f, float targetScale = 0) {
    this.target = target;
    this.sprite = sprite;
    this.velocityCurve = velocityCurve;
    this.scaleCurve = scaleCurve;
    this.delay = delay;
    this.duration = duration;
    this.callbackOffset = callbackOffset;
    this.force = force;
    this.damping = damping;
    this.targetScale = targetScale;
  }
}

public class GameUI : MonoBehaviour {
  /// <summary>
  /// Maps each spawned preview scene to the texture created for it, so release frees exactly that
  /// texture. An empty map is also the signal that resets _previewIndex.
  /// </summary>
  private readonly Dictionary<PreviewScene, RenderTexture> _previews = new Dictionary<PreviewScene, RenderTexture>();
  
  /// <summary>
  /// One instance per screen type. Dictionary.Add throws on a duplicate key, so two initialScreens
  /// with the same Type make Initialize throw.
  /// </summary>
  public Dictionary<GameScreenType, GameScreen> Screens { get; } = new Dictionary<GameScreenType, GameScreen>();

  [Header("Main")] 
  [SerializeField] private Canvas canvas;
  [SerializeField] private RectTransform canvasRect;
  [Space]
  [SerializeField] private ResourcePanel resourcePanel;

  [SerializeField] private TutorialPanel tutorialPanel;
  [SerializeField] private PopUpManager popPopUpManager;
  [Space]
  [SerializeField] private Transform screenHolder;

  [SerializeField] private Transform previewHolder;
  [SerializeField] private RectTransform particleHolder;
  [Space]
  [SerializeField] private GameScreen[] initialScreens;

  [SerializeField] private LoadingScreen loadingScreen;
  [Header("Camera")] [SerializeField] private Camera uiCamera;
  [Header("Elements")] [SerializeField] private Animator transitionAnimator;
  [Header("Prefabs")] [SerializeField]  private Image particlePrefab;
  [SerializeField] private PreviewScene previewScenePrefab;
  [Header("ControlsOverlay")] [SerializeField] private ControlsOverlay controlsOverlay;

  public static GameUI I { get; private set; }

  public Canvas Canvas => canvas;
  public RectTransform CanvasRect => canvasRect;
  public ResourcePanel ResourcePanel => resourcePanel;
  public TutorialPanel TutorialPanel => tutorialPanel;
  public PopUpManager PopUpManager => popPopUpManager;
  public Camera UICamera => uiCamera;
  public LoadingScreen LoadingScreen => loadingScreen;
  public Level Level { get; private set; }
  public LevelData CurrentLevelData { get; private set; }
  public MainMenuScreen MainMenuScreen { get; private set; }
  public GameplayScreen GameplayScreen { get; private set; }
  public SettingsScreen SettingsScreen { get; private set; }
  public PauseScreen PauseScreen { get; private set; }
  public PortalScreen PortalScreen { get; private set; }
  public CoopScreen CoopScreen { get; private set; }
  public SaveSlotScreen SaveSlotScreen { get; private set; }
  public SelectActionTypeScreen SelectActionTypeScreen { get; private set; }

  public GameScreen CurrentScreen { get; private set; }
  public GameScreen PreviousScreen { get; private set; }

  public bool OutOfStorageNotified { get; private set; }

  /// <summary>
  ///   front-facing UI elements that are controller-driven:
  ///   - controls layout
  ///   - container for pinging UI
  /// </summary>
  public ControlsOverlay ControlsOverlay => controlsOverlay;

  private InputManager _inputManager;
  /// <summary>
  /// Counts previews handed out since the map was last empty. It spaces preview scenes 20 units
  /// apart.
  /// </summary>
  private int _previewIndex;
  private ProcessManager _processManager;

  /// <summary>
  /// The first instance claims I, and any later instance destroys its own GameObject.
  /// </summary>
  private void Awake() {
    if( I ) {
      Destroy( gameObject );
      return;
    }

    I = this;
  }

  private void OnDestroy() {
    if( I == this )
      I = null;
  }

  /// <summary>
  /// Names the deferred pairing-screen process so OnDisable can cancel it before it opens the
  /// screen.
  /// </summary>
  private readonly ProcessHandle _pairingScreenProcess = new ProcessHandle("GameUI/OpenPairingScreen");
  private void OnDisable() {
    _processManager.Kill(_pairingScreenProcess);
  }

  /// <summary>
  /// Registers the screens placed in the scene as inactive and initializes each one. Indexing
  /// Gameplay afterwards throws if no initial screen has that type, and the cast throws if that
  /// screen is not a GameplayScreen.
  /// </summary>
  public void Initialize(LevelData levelData) {
    _inputManager = InputManager.I;
    _processManager = AssetManager.I.ProcessManager;

    CurrentLevelData = levelData;

    resourcePanel.Initialize();

    foreach (var screen in initialScreens) {
      screen.gameObject.SetActive( false );
      Screens.Add( screen.Type, screen );
      screen.Initialize( this );
    }

    GameplayScreen = (GameplayScreen) Screens[GameScreenType.Gameplay];
  }

  /// <summary>
  /// Reacts only when the overlay opens. It pauses only while the game is loaded, started and not
  /// already paused, and not while quitting, restarting or running the tutorial rocket's entry
  /// sequence.
  /// </summary>
  private void OnSteamOverlayToggled(bool toggle) {
    if (!toggle) return;
    if (GameManager.QuittingApplication || GameManager.Restarting || !GameManager.I.GameLoaded || !GameManager.I.GameStarted || GameManager.I.paused || World.Tutorial.TutorialRocket.EnterSequenceInProgress) return;
    OpenScreen(GameScreenType.Pause);
  }

  /// <summary>
  /// Preloads screens strictly one after another. Each wait polls the property that SetScreen
  /// assigns in the load callback, so a load that never finishes stalls the coroutine. MainMenu is
  /// preloaded only when pairing is queued or the game starts in the main menu or character
  /// selection, and it also waits for that screen's Loaded flag.
  /// </summary>
  public IEnumerator Setup(Level level) {
    Level = level;

    controlsOverlay.Initialize();
    
    if( GameManager.PairingQueued || GameManager.StartGameState == StartGameStateType.MainMenu || GameManager.StartGameState == StartGameStateType.CharacterSelection ) {
      PreLoadUI( GameScreenType.MainMenu );
      while( !MainMenuScreen || !MainMenuScreen.Loaded )
        yield return null;
    }
    

    PreLoadUI( GameScreenType.Coop );
    while( !CoopScreen )
      yield return null;

    PreLoadUI( GameScreenType.Settings );
    while( !SettingsScreen )
      yield return null;

    PreLoadUI( GameScreenType.SaveSlot );
    while( !SaveSlotScreen )
      yield return null;

    PreLoadUI( GameScreenType.SelectActionType );
    while( !SelectActionTypeScreen )
      yield return null;
    
    PreLoadUI( GameScreenType.PortalScreen );
    while( !PortalScreen )
      yield return null;
  }

  /// <summary>
  /// Only the current screen is ticked, and only when the caller drives this method.
  /// </summary>
  public void OnUpdate() {
    if( CurrentScreen )
      CurrentScreen.OnUpdate();
  }

  /// <summary>
  /// Opening the type that is already current does nothing unless forced. A registered screen opens
  /// at once. Otherwise the prefab is loaded under the enum name, and calls made while that load is
  /// still running are dropped along with their callbacks. Once loaded, the screen is instantiated
  /// under screenHolder, initialized, registered, stored in its typed property and opened.
  /// </summary>
  public void OpenScreen( GameScreenType screenType, bool forced = false, bool onTopOfCurrent = false, bool animate = true, Action onOpen = null, Action onPreOpen = null ) {
    if( CurrentScreen && CurrentScreen.Type == screenType && !forced )
      return;

    if( Screens.ContainsKey( screenType ) ) {
      OpenScreen( Screens[screenType], animate, onOpen, onPreOpen );
      return;
    }

    var assetKey = screenType.ToString();
    if( AssetManager.GetAssetState( assetKey ) == LoadedAssetState.Loading )
      return;

    AssetManager.LoadAsset<GameScreen>( assetKey, screen => {
      var instantiatedScreen = Instantiate( screen, screenHolder );
      instantiatedScreen.Initialize( this );
      Screens.Add( screenType, instantiatedScreen );
      SetScreen( instantiatedScreen );
      OpenScreen( instantiatedScreen, animate, onOpen, onPreOpen );
    } );
  }

  /// <summary>
  /// The resource and tutorial panels show only for Gameplay. MainMenu hides them instantly, and
  /// every other type hides them with the animate flag. onPreOpen runs after CurrentScreen already
  /// points at the new screen but before its Open.
  /// </summary>
  private void OpenScreen( GameScreen gameScreen, bool animate = true, Action onOpen = null, Action onPreOpen = null ) {
    switch( gameScreen.Type ) {
      case GameScreenType.MainMenu:
        resourcePanel.Hide( false );
        tutorialPanel.Hide( false );
        break;
      case GameScreenType.Gameplay:
        resourcePanel.Show();
        tutorialPanel.Show();
        break;
      case GameScreenType.Pause:
        resourcePanel.Hide( animate );
        tutorialPanel.Hide( animate );
        break;
      default:
        resourcePanel.Hide( animate );
        tutorialPanel.Hide( animate );
        break;
    }

    PreviousScreen = CurrentScreen;
    CurrentScreen  = gameScreen;
    onPreOpen?.Invoke();
    
    CurrentScreen.Open( animate );
    onOpen?.Invoke();
  }

  /// <summary>
  /// Uses the same load path as OpenScreen but leaves the instance inactive and does not touch
  /// CurrentScreen. Here SetScreen runs before Initialize, so the typed property is visible as soon
  /// as the callback starts.
  /// </summary>
  public void PreLoadUI( GameScreenType screenType ) {
    if( Screens.ContainsKey( screenType ) )
      return;

    var key = screenType.ToString();
    if( AssetManager.GetAssetState( key ) == LoadedAssetState.Loading )
      return;

    AssetManager.LoadAsset<GameScreen>( key, screen => {
      var instantiatedScreen = Instantiate( screen, screenHolder );
      SetScreen( instantiatedScreen );
      instantiatedScreen.Initialize( this );
      instantiatedScreen.gameObject.SetActive( false );
      Screens.Add( screenType, instantiatedScreen );
    } );
  }

  /// <summary>
  /// Stops the screen's coroutines, destroys it, removes it from Screens and unloads its asset by
  /// the enum name. The typed property keeps the destroyed object, which Unity's overloaded bool
  /// test reads as false.
  /// </summary>
  public void UnloadScreen(GameScreenType screenType) {
    if(!Screens.ContainsKey(screenType))
      return;
    
    Screens[screenType].StopAllCoroutines();
    Destroy(Screens[screenType].gameObject);
    Screens.Remove(screenType);
    AssetManager.UnloadAsset(screenType.ToString());
  }

  /// <summary>
  /// Stores the instance in the property that matches its runtime type. A type with no case here is
  /// still kept in Screens but gets no typed property.
  /// </summary>
  private void SetScreen( GameScreen screen ) {
    switch( screen ) {
      case PauseScreen pauseScreen:
        PauseScreen = pauseScreen;
        break;
      case GameplayScreen gameplayScreen:
        GameplayScreen = gameplayScreen;
        break;
      case MainMenuScreen mainMenuScreen:
        MainMenuScreen = mainMenuScreen;
        break;
      case SettingsScreen settingsScreen:
        SettingsScreen = settingsScreen;
        break;
      case CoopScreen coopScreen:
        CoopScreen = coopScreen;
        break;
      case SaveSlotScreen saveSlotScreen:
        SaveSlotScreen = saveSlotScreen;
        break;
      case SelectActionTypeScreen selectActionTypeScreen:
        SelectActionTypeScreen = selectActionTypeScreen;
        break;
      case PortalScreen portalScreen:
        PortalScreen = portalScreen;
        break;
    }
  }

  /// <summary>
  /// Moves the current screen into PreviousScreen and leaves none current. OnUpdate then ticks
  /// nothing, and the same type can be opened again without forcing.
  /// </summary>
  public void CloseCurrentScreen( bool animate = true ) {
    if( !CurrentScreen )
      return;

    CurrentScreen.Close( animate );
    
    PreviousScreen = CurrentScreen;
    CurrentScreen  = null;
  }
  
  public void ClickFeedback(SoundManager.ButtonType type = SoundManager.ButtonType.Default) {
    SoundManager.I.ButtonClick(type);
  }

  /// <summary>
  /// While restarting, not loaded, or during the rocket entry sequence, pairing is only queued;
  /// Setup later preloads MainMenu because of that queue. Otherwise it closes every player's own
  /// screens, and closes the shared screen without animation unless that screen is Null, Gameplay
  /// or Coop. Before the game starts, Coop opens now or once the start sequence finishes. After it
  /// starts, an already open Coop screen is left alone.
  /// </summary>
  public void OpenContextualPairingScreen() {
    if(GameManager.QuittingApplication) return;
    if (GameManager.Restarting || !GameManager.I.GameLoaded || World.Tutorial.TutorialRocket.EnterSequenceInProgress) {
      GameManager.EnqueuePairing();
      return;
    }
    if( Level )
      foreach( var player in Level.Players )
        player.PlayerCanvas.Screens.CloseAllOpened();

    if( CurrentScreen && CurrentScreen.Type != GameScreenType.Null && CurrentScreen.Type != GameScreenType.Gameplay && CurrentScreen.Type != GameScreenType.Coop )
      CurrentScreen.Close( false );

    if( !GameManager.I.GameStarted ) {
      if( GameManager.I.GameStarting )
        EventManager.Events.StartGameSequenceFinished.AddListener( () => OpenScreen( GameScreenType.Coop, true, false, false ) );
      else
        OpenScreen( GameScreenType.Coop, true, false, false );
    } else if( CoopScreen ) {
      if( CoopScreen.Opened )
        return;

      // While the Coop screen is mid-toggle, opening waits for its OnClosed and then one more
      // frame through the process manager.
      if( GameManager.I.GameStarted && CoopScreen.Toggling )
        CoopScreen.OnClosed.AddListener( () => OpenPairingScreen(true) );
      else
        OpenPairingScreen();
    } else
      OpenPairingScreen();
  }

  /// <summary>
  /// Force-opens Coop without animation. The deferred path runs under _pairingScreenProcess, so
  /// disabling this object cancels it.
  /// </summary>
  public void OpenPairingScreen(bool waitForNextFrame = false) {
    void Open() {
      OpenScreen( GameScreenType.Coop, true, false, false );
    }

    if(waitForNextFrame)
      _processManager.Run(_pairingScreenProcess, CoroutineExt.WaitForNextFrame(), Open);
    else
      Open();
  }

  /// <summary>
  /// Checks the first touch's finger id while that touch is began, stationary or moved. If that
  /// check does not hit, it falls back to the default pointer check. Needs a current EventSystem.
  /// </summary>
  public static bool IsPointerOverUI() {
    var touch = Input.touchCount > 0 ? Input.GetTouch(0) : default;

    if( Input.touchCount > 0 && (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Stationary ||
        touch.phase == TouchPhase.Moved) )
      if( EventSystem.current.IsPointerOverGameObject( touch.fingerId ) )
        return true;

    return EventSystem.current.IsPointerOverGameObject();
  }

  /// <summary>
  /// The start is already in canvas anchored coordinates. The target rect's world position is
  /// mapped through uiCamera into the same space.
  /// </summary>
  public void SpawnParticle(ParticleSettings settings, Vector2 startAnchoredPosition, Action onComplete = null) {
    var targetAnchoredPosition = CanvasExt.WorldToCanvas(settings.target.position, uiCamera, canvasRect);
    var velocity               = UnityEngine.Random.insideUnitCircle * settings.force;
    StartCoroutine(ParticleSequence(settings, startAnchoredPosition, targetAnchoredPosition, velocity, onComplete));
  }

  /// <summary>
  /// Maps the world-space start through the given camera and the target through uiCamera, so both
  /// end up in canvas anchored coordinates.
  /// </summary>
  public void SpawnParticle(ParticleSettings settings, Vector3 startWorldPosition, Camera camera, Action onComplete = null) {
    var startAnchoredPosition  = CanvasExt.WorldToCanvas(startWorldPosition, camera, canvasRect);
    var targetAnchoredPosition = CanvasExt.WorldToCanvas(settings.target.position, uiCamera, canvasRect);
    var velocity               = UnityEngine.Random.insideUnitCircle * settings.force;
    StartCoroutine(ParticleSequence(settings, startAnchoredPosition, targetAnchoredPosition, velocity, onComplete));
  }

  /// <summary>
  /// Launches particles spacing real seconds apart, and the target is sampled once before the first
  /// one. Every particle gets onUpdate, and only the last also gets onComplete. For amount 5 the
  /// loop runs i = 3..0 and spawns four, then the final one makes five. An amount of 1 or less
  /// still spawns that final particle.
  /// </summary>
  public void SpawnParticleCircle(ParticleSettings settings, int amount, Vector2 startAnchoredPosition, 
                                  float spacing = 0.015f, Action onUpdate = null, Action onComplete = null) {
    IEnumerator Routine() {
      var wait = new WaitForSecondsRealtime(spacing);

      var targetAnchoredPosition = CanvasExt.WorldToCanvas(settings.target.position, uiCamera, canvasRect);
      // amount - 2 because the last one will call the callback and we're 0 indexed
      for( var i = amount - 2; i >= 0; i-- ) {
        StartCoroutine(ParticleSequence(settings, startAnchoredPosition, targetAnchoredPosition, 
                                        UnityEngine.Random.insideUnitCircle * settings.force, onUpdate));
        yield return wait;
      }

      // Delegate + treats null as empty, so onUpdate, onComplete or both may be null.
      StartCoroutine(ParticleSequence(settings, startAnchoredPosition, targetAnchoredPosition, 
                                      UnityEngine.Random.insideUnitCircle * settings.force, onUpdate + onComplete));
    }

    StartCoroutine(Routine());
  }

  /// <summary>
  /// Same as the anchored-start version, except the world start is converted once through the given
  /// camera before the first spawn.
  /// </summary>
  public void SpawnParticleCircle(ParticleSettings settings, int amount, Vector3 startWorldPosition, Camera camera,
                                  float spacing = 0.015f, Action onUpdate = null, Action onComplete = null) {
    IEnumerator Routine() {
      var wait = new WaitForSecondsRealtime(spacing);

      var startAnchoredPosition  = CanvasExt.WorldToCanvas(startWorldPosition, camera, canvasRect);
      var targetAnchoredPosition = CanvasExt.WorldToCanvas(settings.target.position, uiCamera, canvasRect);
      for( var i = amount - 2; i >= 0; i-- ) {
        StartCoroutine(ParticleSequence(settings, startAnchoredPosition, targetAnchoredPosition,
                                        UnityEngine.Random.insideUnitCircle * settings.force, onUpdate));
        yield return wait;
      }

      StartCoroutine(ParticleSequence(settings, startAnchoredPosition, targetAnchoredPosition, 
                                      UnityEngine.Random.insideUnitCircle * settings.force, onUpdate + onComplete));
    }

    StartCoroutine(Routine());
  }

  /// <summary>
  /// The first phase lasts delay real seconds and only drifts on damped velocity. The second runs
  /// normalized t from 0 to 1 over duration. Each frame a goal is lerped from the current position
  /// toward the target by the velocity curve, then the position is lerped toward that goal by t.
  /// Because Lerp clamps t, the last frame lands on the goal, which is the target only if the
  /// velocity curve ends at 1.
  /// </summary>
  public IEnumerator ParticleSequence(ParticleSettings settings, Vector2 startAnchoredPosition, 
                                      Vector2 targetAnchoredPosition, Vector2 velocity, Action callback = null) {
    SoundManager.I.UIParticleSpawn();
    var particle = PoolManager.Spawn(particlePrefab);
    var particleRect = particle.rectTransform;
    particle.sprite = settings.sprite;
    particleRect.SetParent(particleHolder);
    particleRect.localScale                       = Vector3.one;
    particleRect.anchoredPosition3D               = startAnchoredPosition;
    
    var t = 0.0f;
    while (t < settings.delay) {
      t += Time.unscaledDeltaTime;
      velocity -= velocity * settings.damping * Time.unscaledDeltaTime;
      particleRect.anchoredPosition += velocity;
      yield return null;
    }

    var targetScale = new Vector3(settings.targetScale, settings.targetScale, settings.targetScale);
    // Curves are sampled at t times their last key's time, which stretches each curve over the
    // phase. For a last key at 2 and t = 0.5, the curve is sampled at 1.
    var velocityDuration = settings.velocityCurve[settings.velocityCurve.length - 1].time;
    var scaleDuration    = settings.scaleCurve[settings.scaleCurve.length - 1].time;
    // With no callback the landing sound plays on the frame t reaches 1. With the default offset
    // and a callback, the sound and callback fire together at t = 0.75.
    var callbackTime     = callback == null ? 1.0f : 1.0f - settings.callbackOffset;
    t = 0;
    var callbackInvoked = false;
    while( t < 1.0f ) {
      t += Time.unscaledDeltaTime / settings.duration;
      velocity -= velocity * settings.damping * Time.unscaledDeltaTime;
      var target = Vector2.Lerp(particleRect.anchoredPosition, targetAnchoredPosition, settings.velocityCurve.Evaluate(t * velocityDuration));
      particleRect.anchoredPosition = Vector2.Lerp(particleRect.anchoredPosition + velocity, target, t);
      particleRect.localScale       = Vector3.Lerp(Vector3.one, targetScale, settings.scaleCurve.Evaluate(t * scaleDuration));
      if( t >= callbackTime && !callbackInvoked ) {
        callbackInvoked = true;
        SoundManager.I.UIParticleLand();
        callback?.Invoke();
      }

      yield return null;
    }

    // The instance goes back to the pool keyed by the prefab it was spawned from.
    PoolManager.Return(particlePrefab, particle);
  }
  
  /// <summary>
  /// Moves the whole hierarchy to the UI preview layer and makes every rigidbody kinematic,
  /// including ones on inactive children, so physics does not move the preview.
  /// </summary>
  public PreviewObject ConvertToPreviewObject( GameObject previewInstance ) {
    previewInstance.SetLayerRecursive( AssetManager.I.Assets.Layers.uiPreview );
    foreach (var rb in previewInstance.GetComponentsInChildren<Rigidbody>(true))
      rb.isKinematic = true;
    return previewInstance.AddComponent<PreviewObject>();
  }

  public RenderTexture GetPreviewTexture(RectTransform rectTransform, PreviewSceneSettings sceneSettings, out PreviewScene previewScene) 
    => GetPreviewTexture(rectTransform.sizeDelta, sceneSettings, out previewScene);

  /// <summary>
  /// Spawns a pooled scene under previewHolder at local (1000, 1000 + index * 20), so previews held
  /// at the same time do not overlap. The third one gets y = 1040. The texture size is the
  /// truncated sizeDelta with a 24-bit depth buffer. The caller must hand the scene back through
  /// ReleasePreviewTexture to free the texture.
  /// </summary>
  public RenderTexture GetPreviewTexture( Vector2 sizeDelta, PreviewSceneSettings sceneSettings, out PreviewScene previewScene ) {
    previewScene = PoolManager.Spawn(previewScenePrefab);
    if(previewScene == null)
      Debug.Log("preview is null");
    if(previewScenePrefab == null)
      Debug.Log("previewPrefab is null");
    var previewTransform = previewScene.transform;
    previewTransform.SetParent( previewHolder );
    previewTransform.localScale    = Vector3.one;
    previewTransform.localRotation = Quaternion.identity;
    previewTransform.localPosition = new Vector3( 1000, 1000 + _previewIndex++ * 20, 0 );

    var renderTexture = new RenderTexture( (int) sizeDelta.x, (int) sizeDelta.y, 24 );
    previewScene.Initialize( renderTexture, sceneSettings );
    _previews.Add( previewScene, renderTexture );
    return renderTexture;
  }

  /// <summary>
  /// Ignores scenes this class did not hand out. The index resets only once every preview has been
  /// released, so slots are reused only after all are freed.
  /// </summary>
  public void ReleasePreviewTexture( PreviewScene previewScene ) {
    if( !_previews.ContainsKey( previewScene ) )
      return;

    _previews[previewScene].Release();
    _previews.Remove( previewScene );
    if( _previews.Count == 0 )
      _previewIndex = 0;
    
    PoolManager.Return(previewScenePrefab, previewScene);
  }

  /// <summary>
  /// Plays the shutter sound at once, then activates and triggers the animator. The callback runs
  /// after 0.5 s of real time, which timeScale does not affect, so it still fires while the game is
  /// paused.
  /// </summary>
  public void ShowTransition( bool shutterSound = false, Action callback = null ) {
    IEnumerator Sequence() {
      transitionAnimator.gameObject.SetActive( true );
      transitionAnimator.SetTrigger( AnimHash.Show );
      yield return new WaitForSecondsRealtime( 0.5f );
      callback?.Invoke();
    }

    if( shutterSound )
      SoundManager.I.ShutterTransition( true );
    StartCoroutine( Sequence() );
  }

  /// <summary>
  /// Deactivates the animator object only after the 0.51 s wait and before the callback, so the
  /// callback sees the transition already hidden.
  /// </summary>
  public void HideTransition( bool shutterSound = false, Action callback = null ) {
    IEnumerator Sequence() {
      transitionAnimator.SetTrigger( AnimHash.Hide );
      yield return new WaitForSecondsRealtime( 0.51f );
      transitionAnimator.gameObject.SetActive( false );
      callback?.Invoke();
    }

    if( shutterSound )
      SoundManager.I.ShutterTransition( false );
    StartCoroutine( Sequence() );
  }

  /// <summary>
  /// Does nothing when no debug panel instance exists.
  /// </summary>
  public void OpenDebug() {
    if( DebugPanel.I != null )
      DebugPanel.I.OpenPanel();
  }
}
