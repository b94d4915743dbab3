using UnityEngine;

namespace Games.DanmenKaizen
{
    /// <summary>
    /// The game's assets and layout values: the shapes to cut (by shape_type), the answer models (by
    /// answer_choices), the dot, outline and cut-guide prefabs, the cut-face material, and the scale
    /// and height of the round outlines.
    /// </summary>
    [CreateAssetMenu(fileName = "Parameters", menuName = "DanmenKaizen/Parameters")]
    public class DanmenParameters : ScriptableObject
    {
        public GameObject[] Prefabs3DObjects;
        public GameObject[] ModelAnswers;
        public GameObject PrefabDot;
        public LineRenderer PrefabLineRenderer;
        public GameObject PrefabCutGuide;
        public Material SlicedSurfaceMaterial;
        public Vector3 HalfCircleLineScale = Vector3.one;
        public Vector3 WholeCircleLineScale = Vector3.one;
        public float HalfCircleLifeYOffset;
        public float WholeCircleLineYOffset;
    }
}
