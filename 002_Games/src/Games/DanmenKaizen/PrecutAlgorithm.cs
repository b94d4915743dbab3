/*
 * Six precut methods, Automatic first, then shape-based and polygon variants.
 */
namespace Games.DanmenKaizen
{
	public enum PrecutAlgorithm
	{
		Automatic, Sphere, HalfCircle, PolygonConvexHull,
		PolygonNearestNeighbor, PolygonConvexHullType2
	}
}
