/*
 * Converts a world position into coordinates centred on the canvas, going through the camera's
 * viewport point and the canvas size.
 */
using UnityEngine;

namespace Games.Pittan3D
{
    public static class CanvasExtensions
    {
        public static Vector2 WorldToCanvas(this Canvas canvas, Camera camera, Vector3 world_position)
        {
            Vector3 v         = camera.WorldToViewportPoint(world_position);
            RectTransform rt  = canvas.GetComponent<RectTransform>();
            // Viewport 0..1 maps to minus to plus half the size: on an 800-wide canvas, viewport x
            // 0.75 gives 600 - 400 = 200.
            return new Vector2(
                v.x * rt.sizeDelta.x - rt.sizeDelta.x * 0.5f,
                v.y * rt.sizeDelta.y - rt.sizeDelta.y * 0.5f
            );
        }
    }
}
