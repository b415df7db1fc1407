using System;
using System.Collections.Generic;
using UnityEngine;

namespace UberUtilities
{
    /// <summary>
    /// The post process values a camera uses: which effects are on and their settings. A camera gets
    /// its profile directly, or from the last Post Process Volume that applies to it.
    /// </summary>
    [CreateAssetMenu(fileName = "UberPostProcessProfile", menuName = "Uber Shader Framework/Uber Post Process Profile")]
    public class UberPostProcessProfile : ScriptableObject
    {
        #region SSAO
        [field: SerializeField] public Parameter<bool> SSAOEnabled { get; private set; } = new Parameter<bool>(false);
        [field: SerializeField] public Parameter<float> SSAOIntensity { get; private set; } = new Parameter<float>(1f);
        /// <summary>
        /// The occlusion range remapped to 0..1: x is the new minimum, y the new maximum.
        /// </summary>
        [field: SerializeField] public Parameter<Vector4> SSAORemap { get; private set; } = new Parameter<Vector4>(new Vector4(0f, 1f, 0f, 0f));
        [field: SerializeField] public Parameter<Color> SSAOColor { get; private set; } = new Parameter<Color>(Color.black);
        #endregion

        #region Bloom
        [field: SerializeField] public Parameter<bool> BloomEnabled { get; private set; } = new Parameter<bool>(false);
        [field: SerializeField] public Parameter<float> BloomThreshold { get; private set; } = new Parameter<float>(1f);
        [field: SerializeField] public Parameter<float> BloomThresholdSoftness { get; private set; } = new Parameter<float>(0.5f);
        [field: SerializeField] public Parameter<float> BloomBrightnessClamp { get; private set; } = new Parameter<float>(10f);
        /// <summary>
        /// 0 weighs every mip the same; 1 shifts the weight toward the wider, smaller mips.
        /// </summary>
        [field: SerializeField] public Parameter<float> BloomFalloff { get; private set; } = new Parameter<float>(0.5f);
        [field: SerializeField] public Parameter<float> BloomIntensity { get; private set; } = new Parameter<float>(1f);
        [field: SerializeField] public Parameter<float> BloomBlend { get; private set; } = new Parameter<float>(0.5f);
        #endregion

        #region Distortion
        [field: SerializeField] public Parameter<bool> DistortionEnabled { get; private set; } = new Parameter<bool>(false);
        [field: SerializeField] public Parameter<float> DistortionIntensity { get; private set; } = new Parameter<float>(0f);
        #endregion

        #region Chromatic Aberration
        [field: SerializeField] public Parameter<bool> ChromaticAberrationEnabled { get; private set; } = new Parameter<bool>(false);
        [field: SerializeField] public Parameter<float> ChromaticAberrationIntensity { get; private set; } = new Parameter<float>(0f);
        #endregion

        #region Vignette
        [field: SerializeField] public Parameter<bool> VignetteEnabled { get; private set; } = new Parameter<bool>(false);
        [field: SerializeField] public Parameter<float> VignetteOpacity { get; private set; } = new Parameter<float>(0.5f);
        [field: SerializeField] public Parameter<float> VignetteFalloff { get; private set; } = new Parameter<float>(0.5f);
        [field: SerializeField] public Parameter<float> VignetteSoftness { get; private set; } = new Parameter<float>(0.5f);
        [field: SerializeField] public Parameter<Color> VignetteColor { get; private set; } = new Parameter<Color>(Color.black);
        #endregion

        #region Color LUT
        [field: SerializeField] public Parameter<bool> ColorLutEnalbed { get; private set; } = new Parameter<bool>(false);
        /// <summary>
        /// A 64x64 or 512x512 lookup texture. Compares equal to null while no texture is assigned.
        /// </summary>
        [field: SerializeField] public Parameter<Texture2D> ColorLut { get; private set; } = new Parameter<Texture2D>(null);
        [field: SerializeField] public Parameter<float> ColorLutIntensity { get; private set; } = new Parameter<float>(1f);
        #endregion

        #region Color Correction
        [field: SerializeField] public Parameter<bool> ColorCorrectionEnabled { get; private set; } = new Parameter<bool>(false);
        [field: SerializeField] public Parameter<float> ColorCorrectionBrightness { get; private set; } = new Parameter<float>(0f);
        [field: SerializeField] public Parameter<float> ColorCorrectionContrast { get; private set; } = new Parameter<float>(1f);
        [field: SerializeField] public Parameter<float> ColorCorrectionSaturation { get; private set; } = new Parameter<float>(1f);
        [field: SerializeField] public Parameter<float> ColorCorrectionHueShift { get; private set; } = new Parameter<float>(0f);
        #endregion

        /// <summary>
        /// An inspector edit re-records the buffers (the enabled flags pick the passes and keywords)
        /// and re-uploads the values of every camera.
        /// </summary>
        private void OnValidate()
        {
            UberCameraEventHandler.RaiseCommandBuffersChanged();
            UberCameraEventHandler.RaisePropertiesChanged();
        }

        /// <summary>
        /// One profile value. It converts to its value wherever the value is expected, and compares
        /// equal to null when the value is null or a destroyed engine object, as engine objects do.
        /// </summary>
        [Serializable]
        public sealed class Parameter<T>
        {
            [SerializeField]
            private T value;

            public T Value
            {
                get
                {
                    return value;
                }
            }

            public Parameter(T value)
            {
                this.value = value;
            }

            public static implicit operator T(Parameter<T> parameter)
            {
                return ReferenceEquals(parameter, null) ? default : parameter.value;
            }

            public static bool operator ==(Parameter<T> a, Parameter<T> b)
            {
                bool aNull = IsNull(a);
                bool bNull = IsNull(b);
                if (aNull || bNull)
                {
                    return aNull && bNull;
                }

                return EqualityComparer<T>.Default.Equals(a.value, b.value);
            }

            public static bool operator !=(Parameter<T> a, Parameter<T> b)
            {
                return !(a == b);
            }

            public override bool Equals(object obj)
            {
                return obj is Parameter<T> other && this == other;
            }

            public override int GetHashCode()
            {
                return IsNull(this) ? 0 : EqualityComparer<T>.Default.GetHashCode(value);
            }

            public override string ToString()
            {
                return IsNull(this) ? "null" : value.ToString();
            }

            private static bool IsNull(Parameter<T> parameter)
            {
                if (ReferenceEquals(parameter, null))
                {
                    return true;
                }

                // UnityEngine.Object overloads ==, so a destroyed texture also counts as null.
                if (parameter.value is UnityEngine.Object engineObject)
                {
                    return engineObject == null;
                }

                return parameter.value == null;
            }
        }
    }
}
