/*
 * Converts a world position to a point on a canvas whose origin is its centre, by scaling the
 * camera's viewport coordinates by the canvas size; the clamped variant also keeps a rect fully
 * inside.
 */
using UnityEngine;

public class CanvasExt
{
    public static Vector2 WorldToCanvas(Vector3 target, Camera camera, RectTransform canvasRect)
    {
        var viewport = camera.WorldToViewportPoint(target);
        
        //Behind the camera
        if (viewport.z < 0)
        {
            // A point behind the camera gets a point a hundred canvas sizes toward the bottom
            // left, far outside any view.
            return new Vector2(-canvasRect.sizeDelta.x * 100, -canvasRect.sizeDelta.y * 100);
        }
        
        var height = canvasRect.sizeDelta.y;
        var width = canvasRect.sizeDelta.x;
        // Viewport 0 to 1 maps to minus to plus half size: width 1920 at x 0.75 gives 1440 - 960 =
        // 480.
        return new Vector2((viewport.x * width) - (width * 0.5f), (viewport.y * height) - (height * 0.5f));
    }

    public static Vector2 WorldToCanvasClamped(Vector3 target, Camera camera, RectTransform canvasRect, RectTransform rect)
    {
        var viewport = camera.WorldToViewportPoint(target);
        
        //Behind the camera
        if (viewport.z < 0)
        {
            return new Vector2(-canvasRect.sizeDelta.x * 100, -canvasRect.sizeDelta.y * 100);
        }
        
        var height = canvasRect.sizeDelta.y;
        var width = canvasRect.sizeDelta.x;

        var canvasPoint = new Vector2((viewport.x * width) - (width * 0.5f), (viewport.y * height) - (height * 0.5f));
        var rectHalfSize = rect.sizeDelta * 0.5f;

        // Half the rect's size is taken off each edge, so the whole rect stays on the canvas.
        canvasPoint.x = Mathf.Clamp(canvasPoint.x, -width * 0.5f + rectHalfSize.x, width * 0.5f - rectHalfSize.x);
        canvasPoint.y = Mathf.Clamp(canvasPoint.y, -height * 0.5f + rectHalfSize.y, height * 0.5f - rectHalfSize.y);
        
        return canvasPoint;
    }
}
