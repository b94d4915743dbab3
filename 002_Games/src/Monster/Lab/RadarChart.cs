using UnityEngine;
using UnityEngine.UI;

namespace Monster.Lab
{
    /// <summary>
    /// The lab's play-style chart: a filled polygon with one corner per entry of Volumes, each at
    /// that share (0 to 1) of the chart's radius, the first at the top and the rest clockwise.
    /// SetAllDirty after changing Volumes redraws it.
    /// </summary>
    public class RadarChart : MaskableGraphic
    {
        public float[] Volumes = new float[5];

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect rect = this.rectTransform.rect;
            float radius = Mathf.Min(rect.width, rect.height) / 2f;
            vh.AddVert(rect.center, this.color, Vector2.zero);
            for (int i = 0; i < this.Volumes.Length; ++i)
            {
                float angle = Mathf.PI / 2f - 2f * Mathf.PI * i / this.Volumes.Length;
                vh.AddVert(rect.center + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * radius * this.Volumes[i], this.color, Vector2.zero);
                vh.AddTriangle(0, i + 1, (i + 1) % this.Volumes.Length + 1);
            }
        }
    }
}
