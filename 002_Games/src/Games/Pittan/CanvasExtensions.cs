/*
 * Maps a world position through the camera's viewport to coordinates centered on the canvas.
 */
using UnityEngine;

namespace Games.Pittan
{
    public static class CanvasExtensions
    {
        public static Vector2 WorldToCanvas(Canvas canvas, Camera camera, Vector3 world_position)
        {
            Vector3 viewport_position = camera.WorldToViewportPoint(world_position);
            RectTransform canvas_rect = canvas.GetComponent<RectTransform>();

            // Scales viewport 0..1 by the canvas size and shifts by half: on a 1080-wide canvas, x
            // 0.5 gives 0 and x 1 gives 540.
            return new Vector2((viewport_position.x * canvas_rect.sizeDelta.x) - (canvas_rect.sizeDelta.x * 0.5f),
                               (viewport_position.y * canvas_rect.sizeDelta.y) - (canvas_rect.sizeDelta.y * 0.5f));
        }
    }
}
