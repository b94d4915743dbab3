/*
 * Converts a world point to canvas-local coordinates with the origin at the canvas center: the
 * camera's 0 to 1 viewport position is scaled by the canvas size and shifted by half of it.
 */
using UnityEngine;

namespace Games.SixSight
{
    public static class CanvasExtensions
    {
        /// <summary>
        /// World座標をCanvasのLocal座標に変換する
        /// </summary>
        public static Vector2 WorldToCanvas(Canvas canvas, Camera camera, Vector3 world_position)
        {
            var viewport_position = camera.WorldToViewportPoint(world_position);
            var canvas_rect = canvas.GetComponent<RectTransform>();

            // With a width of 800, viewport x 0.75 gives 600 − 400 = 200, and x 0.5 gives 0.
            return new Vector2((viewport_position.x * canvas_rect.sizeDelta.x) - (canvas_rect.sizeDelta.x * 0.5f),
                               (viewport_position.y * canvas_rect.sizeDelta.y) - (canvas_rect.sizeDelta.y * 0.5f));
        }
    }
}
