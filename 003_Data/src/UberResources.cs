/*
 * Asset, created from the editor's asset menu, that holds the framework's shader references and
 * can bake a base lookup texture to a PNG. GenerateBaseLUT picks a square size from
 * BaseLutResolution and renders GenerateBaseLutShader into a cached RenderTexture.
 * SaveRenderTextureToDisk then reads that texture back into a Texture2D and writes it into the
 * project's Assets folder.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "UberResources", menuName = "Uber Shader Framework/Uber Resources")]
public class UberResources : GraphicsModule<UberResources>
{
    #region Variables
    [SerializeField]
    private Shader _ssaoShader;
    [SerializeField]
    private Shader _bloomShader;
    [SerializeField]
    private Shader _postProcessShader;
    [SerializeField]
    private Shader _shadowCasterShader;
    [SerializeField]
    private Shader _generateBaseLutShader;

    public Shader SSAOShader { get { return _ssaoShader; } private set { _ssaoShader = value; } }
    public Shader BloomShader { get { return _bloomShader; } private set { _bloomShader = value; } }
    public Shader PostProcessShader { get { return _postProcessShader; } private set { _postProcessShader = value; } }
    public Shader ShadowCasterShader { get { return _shadowCasterShader; } private set { _shadowCasterShader = value; } }
    public Shader GenerateBaseLutShader { get { return _generateBaseLutShader; } private set { _generateBaseLutShader = value; } }
    public LUTResolution BaseLutResolution { get { return _baseLutResolution; } private set { _baseLutResolution = value; } }
    #endregion

    #region LUT Variables
    /// <summary>
    /// This is a file name without extension: GenerateBaseLUT appends .png and writes the file
    /// directly into Application.dataPath, so the default gives &lt;dataPath&gt;/BaseLUT.png.
    /// </summary>
    [SerializeField]
    private string _baseLutName = "BaseLUT";
    [SerializeField]
    private LUTResolution _baseLutResolution = LUTResolution._512x512;

    public enum LUTResolution
    {
        _64x64,
        _512x512
    }

    /// <summary>
    /// This field is not serialized, so the first GenerateBaseLUT after a reload rebuilds it, and
    /// later calls reuse it while its size still matches.
    /// </summary>
    private RenderTexture lutTexture;
    #endregion

    public void GenerateBaseLUT()
    {
        int lutSize = BaseLutResolution == LUTResolution._64x64 ? 64 : 512;

        // Switching BaseLutResolution from _512x512 to _64x64 fails the size test and creates a
        // new 64x64 texture with no depth buffer and linear read/write.
        if (lutTexture == null || lutTexture.width != lutSize || lutTexture.height != lutSize)
        {
            lutTexture = new RenderTexture(lutSize, lutSize, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            lutTexture.wrapMode = TextureWrapMode.Clamp;
            lutTexture.Create();
        }

        // The temporary material passes the size as _Resolution, and the shader fills the whole
        // target in one blit with no source texture. The material is destroyed right after the
        // blit.
        Material generateBaseLutMaterial = new Material(GenerateBaseLutShader);
        generateBaseLutMaterial.SetInt("_Resolution", lutSize);
        Graphics.Blit(null, lutTexture, generateBaseLutMaterial);
        Object.DestroyImmediate(generateBaseLutMaterial);

        string filePath = Application.dataPath + "/" + _baseLutName + ".png";
        SaveRenderTextureToDisk(lutTexture, filePath);
        Debug.Log("Base LUT saved to: " + filePath);
    }

    private void SaveRenderTextureToDisk(RenderTexture renderTexture, string filePath)
    {
        // ReadPixels copies from the active render texture, so the LUT is made active for the read
        // and the previous target is restored afterwards.
        RenderTexture currentRT = RenderTexture.active;
        RenderTexture.active = renderTexture;
        Texture2D tempTex = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);
        tempTex.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
        tempTex.Apply();
        byte[] bytes = tempTex.EncodeToPNG();
        System.IO.File.WriteAllBytes(filePath, bytes);
        RenderTexture.active = currentRT;
        Object.DestroyImmediate(tempTex);
    }
}
