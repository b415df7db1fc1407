// Stand-in for UnityEngine.Rendering.CommandBuffer, RenderTargetIdentifier, GlobalKeyword, CameraEvent and BuiltinRenderTextureType (engine rendering): nothing renders, so a buffer only counts the commands recorded since its last Clear.
namespace UnityEngine.Rendering
{
    public enum CameraEvent
    {
        BeforeDepthTexture = 0, AfterDepthTexture = 1, BeforeDepthNormalsTexture = 2, AfterDepthNormalsTexture = 3,
        BeforeGBuffer = 4, AfterGBuffer = 5, BeforeLighting = 6, AfterLighting = 7, BeforeFinalPass = 8, AfterFinalPass = 9,
        BeforeForwardOpaque = 10, AfterForwardOpaque = 11, BeforeImageEffectsOpaque = 12, AfterImageEffectsOpaque = 13,
        BeforeSkybox = 14, AfterSkybox = 15, BeforeForwardAlpha = 16, AfterForwardAlpha = 17,
        BeforeImageEffects = 18, AfterImageEffects = 19, AfterEverything = 20
    }

    public enum BuiltinRenderTextureType
    {
        None = 0, CurrentActive = 1, CameraTarget = 2, Depth = 3, DepthNormals = 4
    }

    /// <summary>Names a render target: a built-in one, a temporary one by property id, or a texture.</summary>
    public struct RenderTargetIdentifier
    {
        public readonly BuiltinRenderTextureType type;
        public readonly int nameID;
        public readonly Texture texture;

        public RenderTargetIdentifier(BuiltinRenderTextureType type) { this.type = type; nameID = -1; texture = null; }
        public RenderTargetIdentifier(int nameID) { type = BuiltinRenderTextureType.None; this.nameID = nameID; texture = null; }
        public RenderTargetIdentifier(Texture texture) { type = BuiltinRenderTextureType.None; nameID = -1; this.texture = texture; }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
        public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);
        public static implicit operator RenderTargetIdentifier(string name) => new RenderTargetIdentifier(Shader.PropertyToID(name));
        public static implicit operator RenderTargetIdentifier(Texture texture) => new RenderTargetIdentifier(texture);
    }

    public readonly struct GlobalKeyword
    {
        public readonly string name;

        public GlobalKeyword(string name) => this.name = name;

        public static GlobalKeyword Create(string name) => new GlobalKeyword(name);
        public override string ToString() => name;
    }

    public class CommandBuffer
    {
        public string name { get; set; } = "";

        /// <summary>How many commands were recorded since the last Clear (the stand-in never executes them).</summary>
        public int commandCount { get; private set; }

        public void Clear() => commandCount = 0;

        void Record() => commandCount++;

        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter) => Record();
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format) => Record();
        public void ReleaseTemporaryRT(int nameID) => Record();
        /// <summary>
        /// Every command here only increments commandCount and keeps none of its arguments, so
        /// running such a buffer could never blit, copy, allocate or switch a target. In Unity the
        /// buffer stores each command and performs it when the buffer executes.
        /// </summary>
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) => Record();
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) => Record();
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass) => Record();
        public void CopyTexture(RenderTargetIdentifier src, RenderTargetIdentifier dst) => Record();
        public void SetRenderTarget(RenderTargetIdentifier rt) => Record();
        /// <summary>
        /// The global setters and keyword calls on a buffer never reach Shader's global values or
        /// keyword set, so Shader.GetGlobalFloat and Shader.IsKeywordEnabled will not see them. In
        /// Unity they take effect when the buffer executes.
        /// </summary>
        public void SetGlobalFloat(string name, float value) => Record();
        public void SetGlobalFloat(int nameID, float value) => Record();
        public void SetGlobalVector(string name, Vector4 value) => Record();
        public void SetGlobalVector(int nameID, Vector4 value) => Record();
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) => Record();
        public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) => Record();
        public void EnableKeyword(in GlobalKeyword keyword) => Record();
        public void DisableKeyword(in GlobalKeyword keyword) => Record();
        public void SetKeyword(in GlobalKeyword keyword, bool value) => Record();
    }
}
