/*
 * Keeps scene lights sorted into six lists by type and quality, copies each list into fixed-size
 * Vector4 arrays, and uploads those arrays as global shader properties. AddLight picks a list from
 * a light's Type and Quality, RemoveLight takes the light out of every list, and UpdateLightType
 * does both and then a full rebuild. UpdateLights rewrites the array slots from the lists, then
 * either uploads everything and enables POINT_LIGHTS_ENABLED or disables that keyword when no
 * light is registered. UpdateSingleLight rewrites one light's slot and re-uploads only its
 * category's arrays, so the counts and keyword must come from an earlier full update. A light's
 * position in its list is its array slot, so any change to list order must be followed by
 * UpdateLights.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Renders dynamic point lights. Lights can be added to the renderer and updated at runtime, but existing light
/// cannot differ the quality and type, which is set when light is initialized [see: PointLight.Initialize()].
/// If lights are updated by script or some other modules, perform a direct call to the UpdateLights() method.
/// </summary>
[CreateAssetMenu(fileName = "Point Light Renderer", menuName = "Graphics Modules/Point Light Renderer")]
///<see cref="PointLight"/>
public class PointLightRenderer : GraphicsModule<PointLightRenderer>
{
    ///<summary> Holds a collection of all the registered lights in the scene. </summary>   
    public List<PointLight> registeredLights = new List<PointLight>();

    ///<summary> Holds a collection of all the vertex lights in the scene. </summary>   
    public List<PointLight> pointLightsVertex = new List<PointLight>();

    ///<summary> Holds a collection of all the pixel lights in the scene. </summary>   
    public List<PointLight> pointLightsPixel = new List<PointLight>();

    ///<summary> Holds a collection of all the vertex volumetric lights in the scene. </summary>   
    public List<PointLight> volumeLightsVertex = new List<PointLight>();

    ///<summary> Holds a collection of all the pixel volumetric lights in the scene. </summary>   
    public List<PointLight> volumeLightsPixel = new List<PointLight>();

    ///<summary> Holds a collection of all the vertex spot lights in the scene. </summary>  
    public List<PointLight> spotLights = new List<PointLight>();

    ///<summary> Holds a collection of all the pixel projector lights in the scene. </summary>  
    public List<PointLight> projectorLights = new List<PointLight>();

    ///<summary> Use static lights for environment, dynamic lights for players, particles, etc. </summary>  
    public bool staticLights = true;
    public Mesh lightBounds;

    /// <summary>
    /// Property IDs are looked up once and cached statically, so each upload call passes an int
    /// instead of hashing a name string. Each vertex and pixel category has a length plus
    /// positions, colors and properties.
    /// </summary>
    private static readonly int PointLightsVertexLengthHash = Shader.PropertyToID("_PointLightsVertexLength");
    private static readonly int PointLightsVertexPositionsHash = Shader.PropertyToID("_PointLightsVertexPositions");
    private static readonly int PointLightsVertexColorsHash = Shader.PropertyToID("_PointLightsVertexColors");
    private static readonly int PointLightsVertexPropertiesHash = Shader.PropertyToID("_PointLightsVertexProperties");

    private static readonly int VolumeLightsVertexLengthHash = Shader.PropertyToID("_VolumeLightsVertexLength");
    private static readonly int VolumeLightsVertexPositionsHash = Shader.PropertyToID("_VolumeLightsVertexPositions");
    private static readonly int VolumeLightsVertexColorsHash = Shader.PropertyToID("_VolumeLightsVertexColors");
    private static readonly int VolumeLightsVertexPropertiesHash = Shader.PropertyToID("_VolumeLightsVertexProperties");

    private static readonly int PointLightsPixelLengthHash = Shader.PropertyToID("_PointLightsPixelLength");
    private static readonly int PointLightsPixelPositionsHash = Shader.PropertyToID("_PointLightsPixelPositions");
    private static readonly int PointLightsPixelColorsHash = Shader.PropertyToID("_PointLightsPixelColors");
    private static readonly int PointLightsPixelPropertiesHash = Shader.PropertyToID("_PointLightsPixelProperties");

    private static readonly int VolumeLightsPixelLengthHash = Shader.PropertyToID("_VolumeLightsPixelLength");
    private static readonly int VolumeLightsPixelPositionsHash = Shader.PropertyToID("_VolumeLightsPixelPositions");
    private static readonly int VolumeLightsPixelColorsHash = Shader.PropertyToID("_VolumeLightsPixelColors");
    private static readonly int VolumeLightsPixelPropertiesHash = Shader.PropertyToID("_VolumeLightsPixelProperties");

    /// <summary>
    /// Spot lights add a fourth array for their normals, so they use five properties instead of
    /// four.
    /// </summary>
    private static readonly int SpotLightsLengthHash = Shader.PropertyToID("_SpotLightsLength");
    private static readonly int SpotLightsPositionsHash = Shader.PropertyToID("_SpotLightsPositions");
    private static readonly int SpotLightsColorsHash = Shader.PropertyToID("_SpotLightsColors");
    private static readonly int SpotLightsNormalsHash = Shader.PropertyToID("_SpotLightsNormals");
    private static readonly int SpotLightsPropertiesHash = Shader.PropertyToID("_SpotLightsProperties");

    /// <summary>
    /// Projector lights send both a normal and a tangent so the shader gets two axes of the
    /// projector's frame, plus one texture shared by all projectors.
    /// </summary>
    private static readonly int ProjectorLightsLengthHash = Shader.PropertyToID("_ProjectorLightsLength");
    private static readonly int ProjectorLightsPositionsHash = Shader.PropertyToID("_ProjectorLightsPositions");
    private static readonly int ProjectorLightsNormalsHash = Shader.PropertyToID("_ProjectorLightsNormals");
    private static readonly int ProjectorLightsTangentsHash = Shader.PropertyToID("_ProjectorLightsTangents");
    private static readonly int ProjectorLightsPropertiesHash = Shader.PropertyToID("_ProjectorLightsProperties");
    private static readonly int ProjectorLightsColorsHash = Shader.PropertyToID("_ProjectorLightsColors");
    private static readonly int ProjectorLightsTextureHash = Shader.PropertyToID("_ProjectorLightsTexture");

    /// <summary>
    /// Vertex categories hold up to 150 lights each; slot i holds the data of list entry i, and
    /// UpdateLights stops writing once i reaches this length.
    /// </summary>
    private Vector4[] pointLightsVertexPositions = new Vector4[150];
    private Vector4[] pointLightsVertexColors = new Vector4[150];
    private Vector4[] pointLightsVertexProperties = new Vector4[150];

    private Vector4[] volumeLightsVertexPositions = new Vector4[150];
    private Vector4[] volumeLightsVertexColors = new Vector4[150];
    private Vector4[] volumeLightsVertexProperties = new Vector4[150];

    /// <summary>
    /// Pixel point and pixel volume lights are capped at 16 slots each, far fewer than the vertex
    /// categories.
    /// </summary>
    private Vector4[] pointLightsPixelPositions= new Vector4[16];
    private Vector4[] pointLightsPixelColors = new Vector4[16];
    private Vector4[] pointLightsPixelProperties = new Vector4[16];

    private Vector4[] volumeLightsPixelPositions = new Vector4[16];
    private Vector4[] volumeLightsPixelColors = new Vector4[16];
    private Vector4[] volumeLightsPixelProperties = new Vector4[16];

    /// <summary>
    /// Spot arrays also hold 16 slots; UpdateLights caps the spot loop at the pixel point array
    /// length, which is also 16.
    /// </summary>
    private Vector4[] spotLightsPositions = new Vector4[16];
    private Vector4[] spotLightsColors = new Vector4[16];
    private Vector4[] spotLightsNormals = new Vector4[16];
    private Vector4[] spotLightsProperties = new Vector4[16];

    /// <summary>
    /// Projectors have the smallest capacity, 8 slots per array.
    /// </summary>
    private Vector4[] projectorLightsPositions = new Vector4[8];
    private Vector4[] projectorLightsNormals = new Vector4[8];
    private Vector4[] projectorLightsTangents = new Vector4[8];
    private Vector4[] projectorLightsProperties = new Vector4[8];
    private Vector4[] projectorLightsColors = new Vector4[8];

    /// <summary>
    /// Only one texture is kept for every projector, so the value here is whichever projector was
    /// written last.
    /// </summary>
    private Texture2D projectorLightsTexture;

    public Material boundsMaterial;

    /// <summary>
    /// Manual lighting update. Should be used when no transforms have been changed but the updated light has not been awaken.
    /// </summary>
    public void UpdateLights()
    {
        // Each loop walks one list and writes slot i from entry i. Null entries are skipped, so
        // their slots keep whatever data was written before instead of being cleared.
        for (int i = 0; i < pointLightsVertex.Count; i++)
        {
            // Lists can grow past the array capacity; extra lights are left out of the arrays
            // instead of causing an out-of-range write.
            if (i >= pointLightsVertexPositions.Length) { break; }
            // A destroyed or missing light leaves a null in the list; skipping it avoids reading
            // its transform.
            if (pointLightsVertex[i] != null)
            {
                var pointLight = pointLightsVertex[i];
                // Color packs RGB with intensity in w and position has w = 0; for a light at (1,
                // 2, 3) with pure red color and intensity 2, this gives color (1, 0, 0, 2) and
                // position (1, 2, 3, 0).
                var pointLightColor = new Vector4(pointLight.Color.r, pointLight.Color.g, pointLight.Color.b, pointLight.Intesity);
                var pointLightPosition = new Vector4(pointLight.transform.position.x, pointLight.transform.position.y, pointLight.transform.position.z, 0);
                var pointLightProperty = new Vector4(pointLight.Falloff, pointLight.Range, 0f, 0f);
                pointLightsVertexPositions[i] = pointLightPosition;
                pointLightsVertexColors[i] = pointLightColor;
                pointLightsVertexProperties[i] = pointLightProperty;
            }
        }

        // Vertex volume lights use the same layout as vertex point lights: position, color with
        // intensity, and (Falloff, Range, 0, 0).
        for (int i = 0; i < volumeLightsVertex.Count; i++)
        {
            if (i >= volumeLightsVertexPositions.Length) { break; }
            if (volumeLightsVertex[i] != null)
            {
                var volumeLight = volumeLightsVertex[i];
                var volumeLightColor = new Vector4(volumeLight.Color.r, volumeLight.Color.g, volumeLight.Color.b, volumeLight.Intesity);
                var volumeLightPosition = new Vector4(volumeLight.transform.position.x, volumeLight.transform.position.y, volumeLight.transform.position.z, 0);
                var volumeLightProperty = new Vector4(volumeLight.Falloff, volumeLight.Range, 0f, 0f);
                volumeLightsVertexPositions[i] = volumeLightPosition;
                volumeLightsVertexColors[i] = volumeLightColor;
                volumeLightsVertexProperties[i] = volumeLightProperty;
            }
        }

        // Pixel point lights fill the 16-slot arrays with the same three-vector layout.
        for (int i = 0; i < pointLightsPixel.Count; i++)
        {
            if (i >= pointLightsPixelPositions.Length) { break; }
            if (pointLightsPixel[i] != null)
            {
                var pointLight = pointLightsPixel[i];
                var pointLightColor = new Vector4(pointLight.Color.r, pointLight.Color.g, pointLight.Color.b, pointLight.Intesity);
                var pointLightPosition = new Vector4(pointLight.transform.position.x, pointLight.transform.position.y, pointLight.transform.position.z, 0);
                var pointLightProperty = new Vector4(pointLight.Falloff, pointLight.Range, 0f, 0f);
                pointLightsPixelPositions[i] = pointLightPosition;
                pointLightsPixelColors[i] = pointLightColor;
                pointLightsPixelProperties[i] = pointLightProperty;
            }
        }

        // The bound is taken from the pixel point array, which has the same 16 slots as the pixel
        // volume arrays being written.
        for (int i = 0; i < volumeLightsPixel.Count; i++)
        {
            if (i >= pointLightsPixelPositions.Length) { break; }
            if (volumeLightsPixel[i] != null)
            {
                var volumeLight = volumeLightsPixel[i];
                var volumeLightColor = new Vector4(volumeLight.Color.r, volumeLight.Color.g, volumeLight.Color.b, volumeLight.Intesity);
                var volumeLightPosition = new Vector4(volumeLight.transform.position.x, volumeLight.transform.position.y, volumeLight.transform.position.z, 0);
                var volumeLightProperty = new Vector4(volumeLight.Falloff, volumeLight.Range, 0f, 0f);
                volumeLightsPixelPositions[i] = volumeLightPosition;
                volumeLightsPixelColors[i] = volumeLightColor;
                volumeLightsPixelProperties[i] = volumeLightProperty;
            }
        }

        // Spot lights carry a normal and a four-value property vector (Angle, Softness, Falloff,
        // Range) instead of the (Falloff, Range) pair.
        for (int i = 0; i < spotLights.Count; i++)
        {
            if (i >= pointLightsPixelPositions.Length) { break; }
            if (spotLights[i] != null)
            {
                var spotLight = spotLights[i];
                var spotLightColor = new Vector4(spotLight.Color.r, spotLight.Color.g, spotLight.Color.b, spotLight.Intesity);
                var spotLightPosition = new Vector4(spotLight.transform.position.x, spotLight.transform.position.y, spotLight.transform.position.z, 0);

                // Both points are mapped through the same transform one local unit apart on Z, so
                // their difference is the local +Z axis scaled and rotated into world space;
                // normalizing removes the scale. With no rotation and unit scale at p, the points
                // are p and p - (0, 0, 1), giving the normal (0, 0, 1).
                Vector3 localPosition = spotLight.transform.TransformPoint(spotLight.transform.localPosition);
                Vector3 localForeward = spotLight.transform.TransformPoint(spotLight.transform.localPosition + Vector3.back);
                var spotLightNormal = Vector3.Normalize((localPosition - localForeward));

                spotLightsPositions[i] = spotLightPosition;
                spotLightsColors[i] = spotLightColor;
                spotLightsNormals[i] = spotLightNormal;
                // Angle and Softness come first, then Falloff and Range.
                spotLightsProperties[i] = new Vector4(spotLight.Angle, spotLight.Softness, spotLight.Falloff, spotLight.Range);
            }
        }

        // Projectors are capped by their own 8-slot arrays.
        for (int i = 0; i < projectorLights.Count; i++)
        {
            if (i >= projectorLightsPositions.Length) { break; }
            if (projectorLights[i] != null)
            {
                var projectorLight = projectorLights[i];
                var projectorLightPosition = new Vector4(projectorLight.transform.position.x, projectorLight.transform.position.y, projectorLight.transform.position.z, 0);

                // The normal and tangent are built as Vector4 values with w = 0. The result of
                // TransformDirection is a Vector3, so w stays 0 after the implicit conversion.
                Vector4 projectorLightNormal = new Vector4(1, 0, 0, 0);
                projectorLightNormal = projectorLight.transform.TransformDirection(projectorLightNormal);

                Vector4 projectorLightTangent = new Vector4(0, 0, 1, 0);
                projectorLightTangent = projectorLight.transform.TransformDirection(projectorLightTangent);

                var projectorLightColor = new Vector4(projectorLight.Color.r, projectorLight.Color.g, projectorLight.Color.b, projectorLight.Intesity);

                // Projector properties use the spot layout (Angle, Softness, Falloff, Range), as
                // UpdateSingleLight writes them into the same array.
                var projectorLightProperty = new Vector4(projectorLight.Angle, projectorLight.Softness, projectorLight.Falloff, projectorLight.Range);
                // The texture is read here but stored in one shared field, not per slot.
                var projectorLightTexture = projectorLight.Texture;

                projectorLightsPositions[i] = projectorLightPosition;
                projectorLightsNormals[i] = projectorLightNormal;
                projectorLightsTangents[i] = projectorLightTangent;
                projectorLightsColors[i] = projectorLightColor;
                projectorLightsProperties[i] = projectorLightProperty;

                // Each non-null projector overwrites this field in turn, so with several
                // projectors the last one in the list decides the texture uploaded.
                projectorLightsTexture = projectorLightTexture;
            }
        }

        // registeredLights is used only as a switch here: the arrays are built from the six
        // category lists, and the uploaded lengths are those lists' counts, not the registered
        // count.
        if (registeredLights.Count > 0) { UpdateShaderArrays(); } 
        else { DisablePointLights(); }
    }

    /// <summary>
    /// Updates a single light at runtime.
    /// </summary>
    /// <param name="pointLight">Light to be updated.</param>
    /// <param name="updateTransforms">True if transformation updates are performed.</param>
    /// <param name="updateProperties">True of color and other property updates are performed.</param>
    public void UpdateSingleLight(PointLight pointLight, bool updateTransforms, bool updateProperties)
    {
        // Type and then Quality pick which list and arrays to touch, using the same branching as
        // AddLight; if the light changed type or quality without UpdateLightType, it is not found
        // in the matching list and no slot is written.
        if (pointLight.Type == PointLight.LightType.PointLight) //Point light
        {
            if (pointLight.Quality == Quality.Vertex)
            {
                // IndexOf is a linear search by reference, and the index found is the array slot
                // that UpdateLights gave this light.
                var vertexIndex = pointLightsVertex.IndexOf(pointLight);
                var validIndex = vertexIndex >= 0;
                // A light that is not in the list (index -1) writes nothing, though the category's
                // arrays are still re-uploaded below.
                if (updateTransforms && validIndex)
                {
                    var pointLightPosition = new Vector4(pointLight.transform.position.x, pointLight.transform.position.y, pointLight.transform.position.z, 0);
                    pointLightsVertexPositions[vertexIndex] = pointLightPosition;
                }
                if (updateProperties && validIndex)
                {
                    var pointLightColor = new Vector4(pointLight.Color.r, pointLight.Color.g, pointLight.Color.b, pointLight.Intesity);
                    var pointLightProperty = new Vector4(pointLight.Falloff, pointLight.Range, 0f, 0f);
                    pointLightsVertexColors[vertexIndex] = pointLightColor;
                    pointLightsVertexProperties[vertexIndex] = pointLightProperty;
                }
            }
            else //Pixel
            {
                var pixelIndex = pointLightsPixel.IndexOf(pointLight);
                var validIndex = pixelIndex >= 0;
                if (updateTransforms && validIndex)
                {
                    var pointLightPosition = new Vector4(pointLight.transform.position.x, pointLight.transform.position.y, pointLight.transform.position.z, 0);
                    pointLightsPixelPositions[pixelIndex] = pointLightPosition;
                }
                if (updateProperties && validIndex)
                {
                    var pointLightColor = new Vector4(pointLight.Color.r, pointLight.Color.g, pointLight.Color.b, pointLight.Intesity);
                    var pointLightProperty = new Vector4(pointLight.Falloff, pointLight.Range, 0f, 0f);
                    pointLightsPixelColors[pixelIndex] = pointLightColor;
                    pointLightsPixelProperties[pixelIndex] = pointLightProperty;
                }
            }
        }
        else if (pointLight.Type == PointLight.LightType.Volume)
        {
            if (pointLight.Quality == Quality.Vertex)
            {
                var index = volumeLightsVertex.IndexOf(pointLight);
                var validIndex = index >= 0;
                if (updateTransforms && validIndex)
                {
                    var pointLightPosition = new Vector4(pointLight.transform.position.x, pointLight.transform.position.y, pointLight.transform.position.z, 0);
                    volumeLightsVertexPositions[index] = pointLightPosition;
                }
                if (updateProperties && validIndex)
                {
                    var pointLightColor = new Vector4(pointLight.Color.r, pointLight.Color.g, pointLight.Color.b, pointLight.Intesity);
                    var pointLightProperty = new Vector4(pointLight.Falloff, pointLight.Range, 0f, 0f);
                    volumeLightsVertexColors[index] = pointLightColor;
                    volumeLightsVertexProperties[index] = pointLightProperty;
                }
            }
            else
            {
                var index = volumeLightsPixel.IndexOf(pointLight);
                var validIndex = index >= 0;
                if (updateTransforms && validIndex)
                {
                    var pointLightPosition = new Vector4(pointLight.transform.position.x, pointLight.transform.position.y, pointLight.transform.position.z, 0);
                    volumeLightsPixelPositions[index] = pointLightPosition;
                }
                if (updateProperties && validIndex)
                {
                    var pointLightColor = new Vector4(pointLight.Color.r, pointLight.Color.g, pointLight.Color.b, pointLight.Intesity);
                    var pointLightProperty = new Vector4(pointLight.Falloff, pointLight.Range, 0f, 0f);
                    volumeLightsPixelColors[index] = pointLightColor;
                    volumeLightsPixelProperties[index] = pointLightProperty;
                }
            }
        }
        else if (pointLight.Type == PointLight.LightType.Spot)
        {
            // Spot lights have no Quality split, so a single list covers them.
            var spotLightIndex = spotLights.IndexOf(pointLight);
            var validIndex = spotLightIndex >= 0;
            if (updateTransforms && validIndex)
            {
                var pointLightPosition = new Vector4(pointLight.transform.position.x, pointLight.transform.position.y, pointLight.transform.position.z, 0);
                spotLightsPositions[spotLightIndex] = pointLightPosition;

                // The spot normal is recomputed with each transform update and is sent with the
                // transform group.
                Vector3 localPosition = pointLight.transform.TransformPoint(pointLight.transform.localPosition);
                Vector3 localForeward = pointLight.transform.TransformPoint(pointLight.transform.localPosition + Vector3.back);
                var spotLightNormal = Vector3.Normalize((localPosition - localForeward));
                spotLightsNormals[spotLightIndex] = spotLightNormal;
            }
            if (updateProperties && validIndex)
            {
                var spotLightColor = new Vector4(pointLight.Color.r, pointLight.Color.g, pointLight.Color.b, pointLight.Intesity);

                spotLightsColors[spotLightIndex] = spotLightColor;
                spotLightsProperties[spotLightIndex] = new Vector4(pointLight.Angle, pointLight.Softness, pointLight.Falloff, pointLight.Range);
            }
        }
        else if (pointLight.Type == PointLight.LightType.Projector)
        {
            // Projector transform updates write position, normal and tangent together, since the
            // shader reads them as one frame.
            var index = projectorLights.IndexOf(pointLight);
            var validIndex = index >= 0;
            if (updateTransforms && validIndex)
            {
                var pointLightPosition = new Vector4(pointLight.transform.position.x, pointLight.transform.position.y, pointLight.transform.position.z, 0);
                projectorLightsPositions[index] = pointLightPosition;

                Vector4 projectorLightNormal = new Vector4(1, 0, 0, 0);
                projectorLightNormal = pointLight.transform.TransformDirection(projectorLightNormal);

                Vector4 projectorLightTangent = new Vector4(0, 0, 1, 0);
                projectorLightTangent = pointLight.transform.TransformDirection(projectorLightTangent);

                projectorLightsPositions[index] = pointLightPosition;
                projectorLightsNormals[index] = projectorLightNormal;
                projectorLightsTangents[index] = projectorLightTangent;
            }
            if (updateProperties && validIndex)
            {
                var projectorLightColor = new Vector4(pointLight.Color.r, pointLight.Color.g, pointLight.Color.b, pointLight.Intesity);

                // Updating any projector's properties replaces the shared texture for all
                // projectors.
                Texture2D projectorLightTexture = pointLight.Texture;

                // This uses the spot-style layout (Angle, Softness, Falloff, Range), as UpdateLights
                // does for the same array.
                projectorLightsProperties[index] = new Vector4(pointLight.Angle, pointLight.Softness, pointLight.Falloff, pointLight.Range);
                projectorLightsColors[index] = projectorLightColor;
                projectorLightsTexture = projectorLightTexture;
            }

            
        }
        // Only the arrays of this light's category and of the chosen groups are re-uploaded;
        // lengths and the keyword are left as the last full update set them.
        UpdateSingleLightArrays(pointLight, updateTransforms, updateProperties);
    }

    /// <summary>
    /// Turning the keyword off lets shaders skip point lighting entirely without the arrays being
    /// cleared.
    /// </summary>
    private void DisablePointLights()
    {
        Shader.DisableKeyword("POINT_LIGHTS_ENABLED");
    }

    /// <summary>
    /// The light is removed from all six lists because its current Type or Quality may no longer
    /// match the list it was added to. Removing an absent light does nothing. Later lights in the
    /// same list move down one index, so their array slots are stale until UpdateLights runs, and
    /// registeredLights is not changed.
    /// </summary>
    public void RemoveLight(PointLight pointLight)
    {
        pointLightsVertex.Remove(pointLight);
        volumeLightsVertex.Remove(pointLight);
        pointLightsPixel.Remove(pointLight);
        spotLights.Remove(pointLight);
        volumeLightsPixel.Remove(pointLight);
        projectorLights.Remove(pointLight);
    }

    /// <summary>
    /// Unity calls OnValidate when the asset is loaded or edited in the inspector, so editor
    /// changes rebuild and upload every array.
    /// </summary>
    private void OnValidate()
    {
        UpdateLights();
    }

    /// <summary>
    /// Registration is kept apart from category membership: it only controls whether UpdateLights
    /// uploads or disables, while AddLight controls where the light's data goes.
    /// </summary>
    public void RegisterLight(PointLight pointLight) { registeredLights.AddIfNotContains(pointLight); }

    /// <summary>
    /// Unregistering leaves the light in its category list; it still takes a slot until RemoveLight
    /// is called.
    /// </summary>
    public void UnregisterLight(PointLight pointLight) { registeredLights.Remove(pointLight); }

    /// <summary>
    /// Picks exactly one list from Type and Quality, through AddIfNotContains. A Type that matches
    /// none of the four branches is added nowhere.
    /// </summary>
    public void AddLight(PointLight pointLight)
    {
        // Any Quality other than Vertex goes to the pixel list, both here and in
        // UpdateSingleLight.
        if (pointLight.Type == PointLight.LightType.PointLight)
        {
            if (pointLight.Quality == Quality.Vertex) { pointLightsVertex.AddIfNotContains(pointLight); } 
            else { pointLightsPixel.AddIfNotContains(pointLight); }
        }
        else if (pointLight.Type == PointLight.LightType.Volume)
        {
            if (pointLight.Quality == Quality.Vertex) { volumeLightsVertex.AddIfNotContains(pointLight); }
            else { volumeLightsPixel.AddIfNotContains(pointLight); }
        }
        else if (pointLight.Type == PointLight.LightType.Spot)
        {
            spotLights.AddIfNotContains(pointLight);
        }
        else if (pointLight.Type == PointLight.LightType.Projector)
        {
            projectorLights.AddIfNotContains(pointLight);
        }
    }

    /// <summary>
    /// Must be called after a light's Type or Quality changes, because UpdateSingleLight looks the
    /// light up only in the list matching its current values.
    /// </summary>
    public void UpdateLightType(PointLight pointLight)
    {
        // Removal has to come first, since the old list cannot be worked out from the light's
        // already-changed Type and Quality.
        RemoveLight(pointLight);
        AddLight(pointLight);
        // Removing and re-adding shifts list indices, so every slot is rewritten and every length
        // re-uploaded.
        UpdateLights();
    }

    /// <summary>
    /// Zeroes every data array and empties the six category lists; registeredLights and the
    /// projector texture are left as they are, and nothing is uploaded to the shaders.
    /// </summary>
    private void ClearLights()
    {
        Array.Clear(pointLightsVertexPositions, 0, pointLightsVertexPositions.Length);
        Array.Clear(pointLightsVertexColors, 0, pointLightsVertexColors.Length);
        Array.Clear(pointLightsVertexProperties, 0, pointLightsVertexProperties.Length);

        Array.Clear(volumeLightsVertexPositions, 0, volumeLightsVertexPositions.Length);
        Array.Clear(volumeLightsVertexColors, 0, volumeLightsVertexColors.Length);
        Array.Clear(volumeLightsVertexProperties, 0, volumeLightsVertexProperties.Length);

        Array.Clear(pointLightsPixelPositions, 0, pointLightsPixelPositions.Length);
        Array.Clear(pointLightsPixelColors, 0, pointLightsPixelColors.Length);
        Array.Clear(pointLightsPixelProperties, 0, pointLightsPixelProperties.Length);

        Array.Clear(spotLightsPositions, 0, spotLightsPositions.Length);
        Array.Clear(spotLightsColors, 0, spotLightsColors.Length);
        Array.Clear(spotLightsNormals, 0, spotLightsNormals.Length);
        Array.Clear(spotLightsProperties, 0, spotLightsProperties.Length);

        Array.Clear(volumeLightsPixelPositions, 0, volumeLightsPixelPositions.Length);
        Array.Clear(volumeLightsPixelColors, 0, volumeLightsPixelColors.Length);
        Array.Clear(volumeLightsPixelProperties, 0, volumeLightsPixelProperties.Length);

        Array.Clear(projectorLightsPositions, 0, projectorLightsPositions.Length);
        Array.Clear(projectorLightsNormals, 0, projectorLightsNormals.Length);
        Array.Clear(projectorLightsTangents, 0, projectorLightsTangents.Length);
        Array.Clear(projectorLightsProperties, 0, projectorLightsProperties.Length);
        Array.Clear(projectorLightsColors, 0, projectorLightsColors.Length);


        // The lists are emptied after the arrays so no slot stays tied to a light that is no
        // longer listed.
        pointLightsVertex.Clear();
        volumeLightsVertex.Clear();
        pointLightsPixel.Clear();
        volumeLightsPixel.Clear();
        spotLights.Clear();
        projectorLights.Clear();
    }

    /// <summary>
    /// Uploads each category's count and arrays, then the projector texture, then enables the
    /// keyword. Whole arrays are sent each time, including slots past the count.
    /// </summary>
    private void UpdateShaderArrays()
    {
        // Counts go up as floats, so the shader has to convert them before using them as loop
        // bounds.
        Shader.SetGlobalFloat(PointLightsVertexLengthHash, pointLightsVertex.Count);
        Shader.SetGlobalVectorArray(PointLightsVertexPositionsHash, pointLightsVertexPositions);
        Shader.SetGlobalVectorArray(PointLightsVertexColorsHash, pointLightsVertexColors);
        Shader.SetGlobalVectorArray(PointLightsVertexPropertiesHash, pointLightsVertexProperties);

        Shader.SetGlobalFloat(VolumeLightsVertexLengthHash, volumeLightsVertex.Count);
        Shader.SetGlobalVectorArray(VolumeLightsVertexPositionsHash, volumeLightsVertexPositions);
        Shader.SetGlobalVectorArray(VolumeLightsVertexColorsHash, volumeLightsVertexColors);
        Shader.SetGlobalVectorArray(VolumeLightsVertexPropertiesHash, volumeLightsVertexProperties);

        Shader.SetGlobalFloat(PointLightsPixelLengthHash, pointLightsPixel.Count);
        Shader.SetGlobalVectorArray(PointLightsPixelPositionsHash, pointLightsPixelPositions);
        Shader.SetGlobalVectorArray(PointLightsPixelColorsHash, pointLightsPixelColors);
        Shader.SetGlobalVectorArray(PointLightsPixelPropertiesHash, pointLightsPixelProperties);

        Shader.SetGlobalFloat(VolumeLightsPixelLengthHash, volumeLightsPixel.Count);
        Shader.SetGlobalVectorArray(VolumeLightsPixelPositionsHash, volumeLightsPixelPositions);
        Shader.SetGlobalVectorArray(VolumeLightsPixelColorsHash, volumeLightsPixelColors);
        Shader.SetGlobalVectorArray(VolumeLightsPixelPropertiesHash, volumeLightsPixelProperties);

        Shader.SetGlobalFloat(SpotLightsLengthHash, spotLights.Count);
        Shader.SetGlobalVectorArray(SpotLightsPositionsHash, spotLightsPositions);
        Shader.SetGlobalVectorArray(SpotLightsColorsHash, spotLightsColors);
        Shader.SetGlobalVectorArray(SpotLightsNormalsHash, spotLightsNormals);
        Shader.SetGlobalVectorArray(SpotLightsPropertiesHash, spotLightsProperties);

        Shader.SetGlobalFloat(ProjectorLightsLengthHash, projectorLights.Count);
        Shader.SetGlobalVectorArray(ProjectorLightsPositionsHash, projectorLightsPositions);
        Shader.SetGlobalVectorArray(ProjectorLightsNormalsHash, projectorLightsNormals);
        Shader.SetGlobalVectorArray(ProjectorLightsTangentsHash, projectorLightsTangents);
        Shader.SetGlobalVectorArray(ProjectorLightsPropertiesHash, projectorLightsProperties);
        Shader.SetGlobalVectorArray(ProjectorLightsColorsHash, projectorLightsColors);
        // If no projector has been processed, the field holds whatever was set last, or nothing at
        // all.
        Shader.SetGlobalTexture(ProjectorLightsTextureHash, projectorLightsTexture);

        // The keyword is enabled last, after all data for this frame is in place.
        Shader.EnableKeyword("POINT_LIGHTS_ENABLED");
    }

    /// <summary>
    /// Mirrors the branching of UpdateSingleLight and re-uploads whole arrays, not single slots,
    /// for just the groups that were rewritten.
    /// </summary>
    private void UpdateSingleLightArrays(PointLight pointLight, bool updateTransforms, bool updateProperties)
    {
        if (pointLight.Type == PointLight.LightType.PointLight) //Point light
        {
            if (pointLight.Quality == Quality.Vertex)
            {
                // Transform updates send only positions for point and volume lights; colors and
                // properties are re-sent only when properties changed.
                if (updateTransforms) { Shader.SetGlobalVectorArray(PointLightsVertexPositionsHash, pointLightsVertexPositions); }
                if (updateProperties)
                {
                    Shader.SetGlobalVectorArray(PointLightsVertexColorsHash, pointLightsVertexColors);
                    Shader.SetGlobalVectorArray(PointLightsVertexPropertiesHash, pointLightsVertexProperties);
                }

            }
            else //Pixel
            {
                if (updateTransforms) { Shader.SetGlobalVectorArray(PointLightsPixelPositionsHash, pointLightsPixelPositions); }
                if (updateProperties)
                {
                    Shader.SetGlobalVectorArray(PointLightsPixelColorsHash, pointLightsPixelColors);
                    Shader.SetGlobalVectorArray(PointLightsPixelPropertiesHash, pointLightsPixelProperties);
                }
            }
        }
        else if (pointLight.Type == PointLight.LightType.Volume)
        {
            if (pointLight.Quality == Quality.Vertex)
            {
                if (updateTransforms) { Shader.SetGlobalVectorArray(VolumeLightsVertexPositionsHash, volumeLightsVertexPositions); }
                if (updateProperties)
                {
                    Shader.SetGlobalVectorArray(VolumeLightsVertexColorsHash, volumeLightsVertexColors);
                    Shader.SetGlobalVectorArray(VolumeLightsVertexPropertiesHash, volumeLightsVertexProperties);
                }
            }
            else
            {
                if (updateTransforms) { Shader.SetGlobalVectorArray(VolumeLightsPixelPositionsHash, volumeLightsPixelPositions); }
                if (updateProperties)
                {
                    Shader.SetGlobalVectorArray(VolumeLightsPixelColorsHash, volumeLightsPixelColors);
                    Shader.SetGlobalVectorArray(VolumeLightsPixelPropertiesHash, volumeLightsPixelProperties);
                }
            }
        }
        else if (pointLight.Type == PointLight.LightType.Spot)
        {
            // Spot normals go with positions because both depend on the transform.
            if (updateTransforms)
            {
                Shader.SetGlobalVectorArray(SpotLightsPositionsHash, spotLightsPositions);
                Shader.SetGlobalVectorArray(SpotLightsNormalsHash, spotLightsNormals);
            }
            if (updateProperties)
            {
                Shader.SetGlobalVectorArray(SpotLightsColorsHash, spotLightsColors);
                Shader.SetGlobalVectorArray(SpotLightsPropertiesHash, spotLightsProperties);
            }
        }
        else if (pointLight.Type == PointLight.LightType.Projector)
        {
            // Projector transform uploads include normals and tangents; the texture is not
            // re-uploaded here, so a texture change reaches shaders only through the full update.
            if (updateTransforms)
            {
                Shader.SetGlobalVectorArray(ProjectorLightsPositionsHash, projectorLightsPositions);
                Shader.SetGlobalVectorArray(ProjectorLightsNormalsHash, projectorLightsNormals);
                Shader.SetGlobalVectorArray(ProjectorLightsTangentsHash, projectorLightsTangents);
            }
            if (updateProperties)
            {
                Shader.SetGlobalVectorArray(ProjectorLightsColorsHash, projectorLightsColors);
                Shader.SetGlobalVectorArray(ProjectorLightsPropertiesHash, projectorLightsProperties);
            }
        }
    }
}
