/*
 * Every tuned AnimationCurve is a serialized field with a default built in code and a read-only
 * property of the same name, so runtime code only reads curves while the asset's inspector values
 * can replace them. Most defaults come from Points, which turns flat time/value pairs into keys
 * and gives each inner key the slope between its neighbours. The rest use Unity's linear
 * constructor or an ease-out helper. What a value means depends on the consumer: a scale, degrees,
 * an offset, a weight or an experience total.
 */
using UnityEngine;

/// <summary>
/// The game's tuned animation curves, one asset read through AssetManager.I.Curves. Curves played
/// by the curve-based transitions use seconds as time (the last key's time is the duration) and
/// absolute values (a scale, or an angle in degrees); the others are lerp weights over progress 0
/// to 1. The field defaults are the curves a new asset starts with.
/// </summary>
[CreateAssetMenu(fileName = "CurveData", menuName = "Data/CurveData", order = 102)]
public class CurveData : ScriptableObject
{
    [Header("Buttons")]
    [SerializeField] private AnimationCurve buttonPop = Points(0f, 1f, 0.08f, 1.15f, 0.2f, 1f);
    /// <summary>
    /// buttonShow grows from 0, overshoots to 1.1 and settles at 1 by 0.25. buttonHide swells
    /// briefly to 1.1 and reaches 0 by 0.2. In buttonPop above, the middle key's slope is (1 - 1) /
    /// (0.2 - 0) = 0, so its 1.15 is a flat peak.
    /// </summary>
    [SerializeField] private AnimationCurve buttonShow = Points(0f, 0f, 0.15f, 1.1f, 0.25f, 1f);
    [SerializeField] private AnimationCurve buttonHide = Points(0f, 1f, 0.08f, 1.1f, 0.2f, 0f);

    [Header("UI")]
    [SerializeField] private AnimationCurve resourcePop = Points(0f, 1f, 0.1f, 1.2f, 0.25f, 1f);
    [SerializeField] private AnimationCurve uiParticleVelocity = Points(0f, 0f, 1f, 1f);
    [SerializeField] private AnimationCurve uiParticleScale = Points(0f, 0f, 1f, 1f);
    /// <summary>
    /// The alpha fades in by 0.15, stays near 1 until time 1, then fades to 0 at 1.3, the same end
    /// time as the position curve below. The inner tangents are (1 - 0) / (1 - 0) = 1 at 0.15 and
    /// (0 - 1) / (1.3 - 0.15) ≈ -0.87 at 1, so the stretch between them is not exactly level.
    /// </summary>
    [SerializeField] private AnimationCurve uiPopupTextAlpha = Points(0f, 0f, 0.15f, 1f, 1f, 1f, 1.3f, 0f);
    /// <summary>
    /// Two keys only, so both tangents stay flat and the 0 to 60 move eases in and out over 1.3.
    /// </summary>
    [SerializeField] private AnimationCurve uiPopupTextPosition = Points(0f, 0f, 1.3f, 60f);
    [SerializeField] private AnimationCurve sliderValue = Points(0f, 0f, 1f, 1f);
    [SerializeField] private AnimationCurve sliderColor = Points(0f, 0f, 1f, 1f);
    /// <summary>
    /// AnimationCurve.Linear gives both keys the constant slope of -360 per unit of time, so
    /// evaluating at 0.25 yields -90 and one unit covers a full negative turn.
    /// </summary>
    [SerializeField] private AnimationCurve rotatingClockwise = AnimationCurve.Linear(0f, 0f, 1f, -360f);

    [Header("World Pop-ups")]
    [SerializeField] private AnimationCurve popupTextAlpha = Points(0f, 0f, 0.1f, 1f, 1f, 1f, 1.35f, 0f);
    /// <summary>
    /// It starts at 0.5, overshoots to 1.15 and reaches 1 at 0.3. The key at 0.15 gets slope (1 -
    /// 0.5) / (0.3 - 0) ≈ 1.67, and the key at 0.3 gets (1 - 1.15) / (1.35 - 0.15) = -0.125, so the
    /// value sags slightly below 1 before the flat final key at 1.35.
    /// </summary>
    [SerializeField] private AnimationCurve popupTextPosition = Points(0f, 0.5f, 0.15f, 1.15f, 0.3f, 1f, 1.35f, 1f);
    [SerializeField] private AnimationCurve popupLocalPosition = Curves.CreateEaseOutCurve(1f);

    [Header("Level")]
    [SerializeField] private AnimationCurve constructionResource = Points(0f, 0.05f, 2f, 0.25f, 5f, 1f);
    [SerializeField] private AnimationCurve groundTileBuild = Points(0f, 0f, 0.7f, 1.1f, 1f, 1f);
    /// <summary>
    /// The value climbs slowly to 0.2 at 0.7, then quickly to 1. The inner key's slope is (1 - 0) /
    /// (1 - 0) = 1.
    /// </summary>
    [SerializeField] private AnimationCurve rewardGibScaleCurve = Points(0f, 0f, 0.7f, 0.2f, 1f, 1f);

    [Header("Resources")]
    [SerializeField] private AnimationCurve resourceWoodHitScale = Points(0f, 1f, 0.06f, 0.92f, 0.16f, 1.04f, 0.3f, 1f);
    /// <summary>
    /// Hit curves start and end at their rest values (scale 1, angle 0) by 0.3, so a hit leaves no
    /// lasting offset. The default X and Z rotations share one shape, and Y is the same shape with
    /// its sign flipped.
    /// </summary>
    [SerializeField] private AnimationCurve resourceWoodHitRotationY = Points(0f, 0f, 0.08f, 6f, 0.18f, -3f, 0.3f, 0f);
    [SerializeField] private AnimationCurve resourceDefaultHitRotationX = Points(0f, 0f, 0.08f, 4f, 0.18f, -2f, 0.3f, 0f);
    [SerializeField] private AnimationCurve resourceDefaultHitRotationY = Points(0f, 0f, 0.08f, -4f, 0.18f, 2f, 0.3f, 0f);
    [SerializeField] private AnimationCurve resourceDefaultHitRotationZ = Points(0f, 0f, 0.08f, 4f, 0.18f, -2f, 0.3f, 0f);
    /// <summary>
    /// The angle swings through 0, 2, 0, -2, 0 over four time units. The inner slopes are 0 at the
    /// peaks (times 1 and 3) and (-2 - 2) / (3 - 1) = -2 at time 2. Both ends sit at 0 with flat
    /// tangents.
    /// </summary>
    [SerializeField] private AnimationCurve resourceWoodIdleRotationZ = Points(0f, 0f, 1f, 2f, 2f, 0f, 3f, -2f, 4f, 0f);
    /// <summary>
    /// Regrow scales rise from 0, overshoot and settle at 1. The wood X and Z axes finish at 0.5,
    /// while Y peaks later and higher (1.15 at 0.4) and finishes at 0.55.
    /// </summary>
    [SerializeField] private AnimationCurve resourceWoodRegenerateScaleX = Points(0f, 0f, 0.35f, 1.1f, 0.5f, 1f);
    [SerializeField] private AnimationCurve resourceWoodRegenerateScaleY = Points(0f, 0f, 0.4f, 1.15f, 0.55f, 1f);
    [SerializeField] private AnimationCurve resourceWoodRegenerateScaleZ = Points(0f, 0f, 0.35f, 1.1f, 0.5f, 1f);
    /// <summary>
    /// Two keys only, so the turn from -45 to 0 eases in and out over 0.55.
    /// </summary>
    [SerializeField] private AnimationCurve resourceWoodRegenerateRotationY = Points(0f, -45f, 0.55f, 0f);
    [SerializeField] private AnimationCurve resourceDefaultRegenerateScaleX = Points(0f, 0f, 0.3f, 1.1f, 0.45f, 1f);
    [SerializeField] private AnimationCurve resourceDefaultRegenerateScaleY = Points(0f, 0f, 0.3f, 1.1f, 0.45f, 1f);
    [SerializeField] private AnimationCurve resourceDefaultRegenerateScaleZ = Points(0f, 0f, 0.3f, 1.1f, 0.45f, 1f);

    /// <summary>
    /// Experience between listed levels is interpolated along the curve. For example, the key at
    /// level 5 gets slope (3000 - 100) / (10 - 1) ≈ 322.2.
    /// </summary>
    [Header("Player")]
    [Tooltip("Total experience needed to reach a level (time = level, value = experience).")]
    [SerializeField] private AnimationCurve playerLevelProgression = Points(0f, 0f, 1f, 100f, 5f, 1000f, 10f, 3000f, 20f, 10000f, 50f, 50000f, 100f, 150000f);

    public AnimationCurve ButtonPop => buttonPop;
    public AnimationCurve ButtonShow => buttonShow;
    public AnimationCurve ButtonHide => buttonHide;

    public AnimationCurve ResourcePop => resourcePop;
    public AnimationCurve UIParticleVelocity => uiParticleVelocity;
    public AnimationCurve UIParticleScale => uiParticleScale;
    public AnimationCurve UIPopupTextAlpha => uiPopupTextAlpha;
    public AnimationCurve UIPopupTextPosition => uiPopupTextPosition;
    public AnimationCurve SliderValue => sliderValue;
    public AnimationCurve SliderColor => sliderColor;
    public AnimationCurve RotatingClockwise => rotatingClockwise;

    public AnimationCurve PopupTextAlpha => popupTextAlpha;
    public AnimationCurve PopupTextPosition => popupTextPosition;
    public AnimationCurve PopupLocalPosition => popupLocalPosition;

    public AnimationCurve ConstructionResource => constructionResource;
    public AnimationCurve GroundTileBuild => groundTileBuild;
    public AnimationCurve RewardGibScaleCurve => rewardGibScaleCurve;

    public AnimationCurve ResourceWoodHitScale => resourceWoodHitScale;
    public AnimationCurve ResourceWoodHitRotationY => resourceWoodHitRotationY;
    public AnimationCurve ResourceDefaultHitRotationX => resourceDefaultHitRotationX;
    public AnimationCurve ResourceDefaultHitRotationY => resourceDefaultHitRotationY;
    public AnimationCurve ResourceDefaultHitRotationZ => resourceDefaultHitRotationZ;
    public AnimationCurve ResourceWoodIdleRotationZ => resourceWoodIdleRotationZ;
    public AnimationCurve ResourceWoodRegenerateScaleX => resourceWoodRegenerateScaleX;
    public AnimationCurve ResourceWoodRegenerateScaleY => resourceWoodRegenerateScaleY;
    public AnimationCurve ResourceWoodRegenerateScaleZ => resourceWoodRegenerateScaleZ;
    public AnimationCurve ResourceWoodRegenerateRotationY => resourceWoodRegenerateRotationY;
    public AnimationCurve ResourceDefaultRegenerateScaleX => resourceDefaultRegenerateScaleX;
    public AnimationCurve ResourceDefaultRegenerateScaleY => resourceDefaultRegenerateScaleY;
    public AnimationCurve ResourceDefaultRegenerateScaleZ => resourceDefaultRegenerateScaleZ;

    public AnimationCurve PlayerLevelProgression => playerLevelProgression;

    /// <summary>
    /// A curve through (time, value) pairs, given flat: Points(0, 0, 1, 5) runs from 0 at time 0 to 5
    /// at time 1. The first and last keys are flat, and each inner key gets the slope between its
    /// neighbours, so the curve passes every point smoothly.
    /// </summary>
    private static AnimationCurve Points(params float[] timeValuePairs)
    {
        // Integer division pairs up the numbers, so a trailing unpaired number is ignored:
        // Points(0, 1, 2) yields one key.
        int count = timeValuePairs.Length / 2;
        var keys = new Keyframe[count];

        for (int i = 0; i < count; i++)
        {
            // Keyframe(time, value) leaves both tangents at 0, which is what keeps the first and
            // last keys flat.
            keys[i] = new Keyframe(timeValuePairs[i * 2], timeValuePairs[i * 2 + 1]);
        }

        // Only inner keys are visited. With two or fewer keys the body never runs, and every key
        // stays flat.
        for (int i = 1; i < count - 1; i++)
        {
            // The key's own value is not used. For keys (0, 0), (0.15, 1.1), (0.25, 1), the middle
            // slope is (1 - 0) / (0.25 - 0) = 4.
            float slope = (keys[i + 1].value - keys[i - 1].value) / (keys[i + 1].time - keys[i - 1].time);
            // Equal in and out tangents keep the curve smooth through the key, with no corner.
            keys[i].inTangent = slope;
            keys[i].outTangent = slope;
        }

        return new AnimationCurve(keys);
    }
}
