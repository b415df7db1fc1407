namespace VALLALIO.UI.Elements {
    /// <summary>
    /// How a preview scene's camera projects; perspective is the zero value and the default.
    /// </summary>
    public enum CameraProjectionType {
        Perspective,
        Orthographic
    }
}
