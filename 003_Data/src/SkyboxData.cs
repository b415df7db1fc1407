/*
 * Pushes a skybox texture and an overlay gradient into global shader properties. The overlay has
 * two slots, A and B, plus a blend value. Apply writes the new overlay into A with blend 0.
 * ApplyTransition first copies the current A values into B, then writes the new overlay into A,
 * then drives the blend from 1 down to 0 over the duration. Remove only turns the skybox flag off.
 */
using System.Collections;
using UnityEngine;

[CreateAssetMenu(fileName = "Skybox", menuName = "Data/Skybox", order = 101)]
public class SkyboxData : ScriptableObject
{
    [Space]
    [SerializeField] 
    Texture2D texture;

    [SerializeField]
    Vector2 overlayPivot = new Vector2(0.5f, 0.5f);

    [Space]
    [SerializeField]
    float overlayAngle;
    
    [Space]
    [SerializeField]
    Gradient overlayGradient = new Gradient();

    public void Apply()
    {
        Shader.SetGlobalFloat(ShaderHash.USE_SKYBOX, 1f);

        Shader.SetGlobalTexture(ShaderHash.SKY_TEXTURE, texture);
        
        Shader.SetGlobalFloat(ShaderHash.SKY_BLEND, 0f);
        
        ApplyOverlay();
    }

    public void Remove()
    {
        Shader.SetGlobalFloat(ShaderHash.USE_SKYBOX, 0f);
    }
    
    public IEnumerator ApplyTransition(float duration, AnimationCurve curve)
    {
        Shader.SetGlobalFloat(ShaderHash.USE_SKYBOX, 1f);

        Shader.SetGlobalTexture(ShaderHash.SKY_TEXTURE, texture);
        
        Shader.SetGlobalFloat(ShaderHash.SKY_BLEND, 1f);
        
        // This copy must run before ApplyOverlay overwrites slot A, or the previous overlay values
        // would be lost.
        Shader.SetGlobalFloat(ShaderHash.SKY_B_OVERLAY_ANGLE, Shader.GetGlobalFloat(ShaderHash.SKY_A_OVERLAY_ANGLE));
        Shader.SetGlobalVector(ShaderHash.SKY_B_OVERLAY_PIVOT, Shader.GetGlobalVector(ShaderHash.SKY_A_OVERLAY_PIVOT));
        
        Shader.SetGlobalInt(ShaderHash.SKY_B_GRADIENT_MODE, Shader.GetGlobalInt(ShaderHash.SKY_A_GRADIENT_MODE));
        var vectors = Shader.GetGlobalVectorArray(ShaderHash.SKY_A_GRADIENT_COLOR_KEYS);
        Shader.SetGlobalVectorArray(ShaderHash.SKY_B_GRADIENT_COLOR_KEYS, vectors);
        var length = Shader.GetGlobalInt(ShaderHash.SKY_A_GRADIENT_COLOR_KEYS_LENGTH);
        Shader.SetGlobalInt(ShaderHash.SKY_B_GRADIENT_COLOR_KEYS_LENGTH, length);
        
        ApplyOverlay();
        
        var t = 0f;

        // Unscaled time keeps the transition running while timeScale is 0. With a duration of 0.5
        // at 60 fps, t grows by about 0.033 per frame, so the loop takes about 30 frames.
        while (t < 1f)
        {
            t += Time.unscaledDeltaTime / duration;
            Shader.SetGlobalFloat(ShaderHash.SKY_BLEND, 1f - curve.Evaluate(t));

            yield return null;
        }
        
        // t can overshoot 1 on the last frame, so the blend is pinned to exactly 0 afterwards.
        Shader.SetGlobalFloat(ShaderHash.SKY_BLEND, 0f);
    }

    void ApplyOverlay()
    {
        // The shader array holds a fixed eight keys, so extra gradient keys are dropped and unused
        // slots stay zero.
        var colorKeys = new Vector4[8];

        for (int i = 0, count = Mathf.Min(overlayGradient.colorKeys.Length, 8);
            i < count;
            i++)
        {
            var c = overlayGradient.colorKeys[i].color;
            var t = overlayGradient.colorKeys[i].time;

            // Each key packs the color's RGB into xyz and the key time into w, and alpha is not
            // sent.
            colorKeys[i] = new Vector4(c.r, c.g, c.b, t);
        }
        
        Shader.SetGlobalFloat(ShaderHash.SKY_A_OVERLAY_ANGLE, overlayAngle);
        Shader.SetGlobalVector(ShaderHash.SKY_A_OVERLAY_PIVOT, new Vector4(overlayPivot.x, overlayPivot.y, 0f, 0f));
        Shader.SetGlobalInt(ShaderHash.SKY_A_GRADIENT_MODE, (int)overlayGradient.mode);
        Shader.SetGlobalVectorArray(ShaderHash.SKY_A_GRADIENT_COLOR_KEYS, colorKeys);
        Shader.SetGlobalInt(ShaderHash.SKY_A_GRADIENT_COLOR_KEYS_LENGTH, overlayGradient.colorKeys.Length);
    }
}
