/*
 * Splits a mesh by a plane into two new objects. Cut sorts each triangle by the side its corners
 * fall on, hands the triangles that straddle the plane to CutTriangle, and closes each piece with
 * Cap. The static _new_vertices carries the crossing points from CutTriangle to Cap, so every
 * triangle must be cut before either piece is capped, and the next Cut clears them. Side gathers
 * one piece's vertices, normals, uvs and per-submesh index lists; GetSubmesh is a separate helper
 * that copies one submesh out as its own mesh.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Games.DanmenKaizen.BLINDED_AM_ME
{
    /// <summary>
    /// Cuts a mesh object in two along a plane (a point and its normal, in world space). Each piece is
    /// a new object beside the original, with the original's materials for its surface (submesh 0 on)
    /// and capMaterial for the cut face, its last submesh. _new_vertices holds the points of the last
    /// cut on the plane, in the mesh's local space.
    /// </summary>
    public static class MeshCut
    {
        public static List<Vector3> _new_vertices = new List<Vector3>();

        private class Side
        {
            public List<Vector3> vertices = new List<Vector3>();
            public List<Vector3> normals = new List<Vector3>();
            public List<Vector2> uvs = new List<Vector2>();
            public List<List<int>> submeshes = new List<List<int>>();

            public void Add(int submesh, Vector3[] v, Vector3[] n, Vector2[] uv)
            {
                for (int i = 0; i < 3; i++)
                {
                    submeshes[submesh].Add(vertices.Count);
                    vertices.Add(v[i]);
                    normals.Add(n[i]);
                    uvs.Add(uv[i]);
                }
            }
        }

        public static GameObject[] Cut(GameObject victim, Vector3 anchorPoint, Vector3 normalDirection, Material capMaterial)
        {
            // The plane is moved into the victim's local space so that raw vertices can be
            // compared directly; its normal is the reverse of normalDirection, so sides[0], the
            // plane's positive side, lies opposite normalDirection.
            var plane = new Plane(victim.transform.InverseTransformDirection(-normalDirection), victim.transform.InverseTransformPoint(anchorPoint));
            var mesh = victim.GetComponent<MeshFilter>().mesh;
            var vertices = mesh.vertices;
            // A mesh without normals or uvs gets zero arrays of the vertex count, so the
            // per-corner lookups below never run past the end.
            var normals = mesh.normals.Length == vertices.Length ? mesh.normals : new Vector3[vertices.Length];
            var uvs = mesh.uv.Length == vertices.Length ? mesh.uv : new Vector2[vertices.Length];
            var sides = new[] { new Side(), new Side() };
            foreach (var side in sides)
            {
                // One index list per original submesh plus one more, at index subMeshCount, for
                // the cap face.
                for (int s = 0; s <= mesh.subMeshCount; s++)
                {
                    side.submeshes.Add(new List<int>());
                }
            }
            _new_vertices.Clear();

            for (int s = 0; s < mesh.subMeshCount; s++)
            {
                var triangles = mesh.GetTriangles(s);
                for (int t = 0; t + 2 < triangles.Length; t += 3)
                {
                    var v = new Vector3[3];
                    var n = new Vector3[3];
                    var uv = new Vector2[3];
                    var left = new bool[3];
                    for (int i = 0; i < 3; i++)
                    {
                        v[i] = vertices[triangles[t + i]];
                        n[i] = normals[triangles[t + i]];
                        uv[i] = uvs[triangles[t + i]];
                        left[i] = plane.GetSide(v[i]);
                    }
                    // GetSide is true only for a positive distance, so a corner exactly on the
                    // plane counts with the negative side.
                    if (left[0] == left[1] && left[1] == left[2])
                    {
                        sides[left[0] ? 0 : 1].Add(s, v, n, uv);
                    }
                    else
                    {
                        CutTriangle(plane, sides, s, v, n, uv, left);
                    }
                }
            }

            var pieces = new GameObject[2];
            var materials = new List<Material>(victim.GetComponent<Renderer>().materials);
            materials.Add(capMaterial);
            for (int k = 0; k < 2; k++)
            {
                // Each cap faces away from its own piece: -plane.normal for sides[0], plane.normal
                // for sides[1].
                Cap(sides[k], k == 0 ? -plane.normal : plane.normal, mesh.subMeshCount);
                var piece = new GameObject(victim.name + (k == 0 ? " left side" : " right side"), typeof(MeshFilter), typeof(MeshRenderer));
                // Same parent and local transform as the victim, so the local-space vertices land
                // where the original was; the victim itself stays in place.
                piece.transform.SetParent(victim.transform.parent, false);
                piece.transform.localPosition = victim.transform.localPosition;
                piece.transform.localRotation = victim.transform.localRotation;
                piece.transform.localScale = victim.transform.localScale;
                var pieceMesh = new Mesh();
                pieceMesh.name = piece.name;
                // Side.Add gives every triangle three vertices of its own, so none are shared and
                // the vertex count is three times the triangle count.
                pieceMesh.vertices = sides[k].vertices.ToArray();
                pieceMesh.normals = sides[k].normals.ToArray();
                pieceMesh.uv = sides[k].uvs.ToArray();
                pieceMesh.subMeshCount = sides[k].submeshes.Count;
                for (int s = 0; s < sides[k].submeshes.Count; s++)
                {
                    pieceMesh.SetTriangles(sides[k].submeshes[s], s);
                }
                pieceMesh.RecalculateBounds();
                piece.GetComponent<MeshFilter>().mesh = pieceMesh;
                // Both pieces get the victim's materials followed by capMaterial, one per submesh,
                // subMeshCount + 1 in all.
                piece.GetComponent<MeshRenderer>().materials = materials.ToArray();
                pieces[k] = piece;
            }
            return pieces;
        }

        /// <summary>
        /// Splits a triangle that the plane crosses: the lone vertex keeps one triangle on its side,
        /// the other two a quad (two triangles), and both crossing points join _new_vertices.
        /// </summary>
        private static void CutTriangle(Plane plane, Side[] sides, int submesh, Vector3[] v, Vector3[] n, Vector2[] uv, bool[] left)
        {
            // The lone corner is the one whose side the other two share; left = {true, false,
            // false} gives lone 0, a 1, b 2. Taking a and b as the next corners round keeps (lone,
            // a, b) a rotation of the original order, so every new triangle keeps its winding.
            int lone = left[0] == left[1] ? 2 : (left[0] == left[2] ? 1 : 0);
            int a = (lone + 1) % 3, b = (lone + 2) % 3;
            float ta = Crossing(plane, v[lone], v[a]);
            float tb = Crossing(plane, v[lone], v[b]);
            var pa = Vector3.Lerp(v[lone], v[a], ta);
            var pb = Vector3.Lerp(v[lone], v[b], tb);
            var na = Vector3.Lerp(n[lone], n[a], ta);
            var nb = Vector3.Lerp(n[lone], n[b], tb);
            var uva = Vector2.Lerp(uv[lone], uv[a], ta);
            var uvb = Vector2.Lerp(uv[lone], uv[b], tb);
            _new_vertices.Add(pa);
            _new_vertices.Add(pb);

            var loneSide = sides[left[lone] ? 0 : 1];
            var otherSide = sides[left[lone] ? 1 : 0];
            loneSide.Add(submesh, new[] { v[lone], pa, pb }, new[] { n[lone], na, nb }, new[] { uv[lone], uva, uvb });
            // The far side gets the quad pa, a, b, pb, split along the diagonal from pa to b.
            otherSide.Add(submesh, new[] { pa, v[a], v[b] }, new[] { na, n[a], n[b] }, new[] { uva, uv[a], uv[b] });
            otherSide.Add(submesh, new[] { pa, v[b], pb }, new[] { na, n[b], nb }, new[] { uva, uv[b], uvb });
        }

        private static float Crossing(Plane plane, Vector3 from, Vector3 to)
        {
            float df = plane.GetDistanceToPoint(from), dt = plane.GetDistanceToPoint(to);
            // The fraction of the way from from to to where the signed distance reaches zero;
            // distances 2 and -1 give 2 / 3. The two corners lie on different sides, so df and dt
            // differ and the divisor is never zero.
            return df / (df - dt);
        }

        /// <summary>
        /// Closes a piece: a fan of triangles from the centre of the cut points, facing along normal,
        /// as the submesh after the original ones.
        /// </summary>
        private static void Cap(Side side, Vector3 normal, int submesh)
        {
            // Fewer than three cut points make no face, and the cap submesh stays empty.
            if (_new_vertices.Count < 3)
            {
                return;
            }
            var centre = Vector3.zero;
            foreach (var p in _new_vertices)
            {
                centre += p;
            }
            centre /= _new_vertices.Count;
            // axisX and axisY span the plane, so each point gets an angle about the mean of the
            // cut points.
            var axisX = (_new_vertices[0] - centre).normalized;
            var axisY = Vector3.Cross(normal, axisX);
            var ring = new List<Vector3>(_new_vertices);
            // Sorted by angle from -π to π; axisY flips with normal, so the order runs the other
            // way on the second piece and each fan winds to face its own normal.
            ring.Sort((p, q) => Angle(p - centre, axisX, axisY).CompareTo(Angle(q - centre, axisX, axisY)));
            for (int i = 0; i < ring.Count; i++)
            {
                // The modulo wraps the last point back to the first, closing the ring.
                var next = ring[(i + 1) % ring.Count];
                side.Add(submesh, new[] { centre, next, ring[i] }, new[] { normal, normal, normal }, new[] { Vector2.zero, Vector2.zero, Vector2.zero });
            }
        }

        private static float Angle(Vector3 d, Vector3 axisX, Vector3 axisY)
        {
            return Mathf.Atan2(Vector3.Dot(d, axisY), Vector3.Dot(d, axisX));
        }

        /// <summary>
        /// The triangles of one submesh as a mesh of their own (with their normals).
        /// </summary>
        public static Mesh GetSubmesh(this Mesh mesh, int index)
        {
            // Each index gets a vertex of its own, so index i points at vertex i; uvs are not
            // copied.
            var triangles = mesh.GetTriangles(index);
            var vertices = new Vector3[triangles.Length];
            var normals = new Vector3[triangles.Length];
            var newTriangles = new int[triangles.Length];
            for (int i = 0; i < triangles.Length; i++)
            {
                vertices[i] = mesh.vertices[triangles[i]];
                normals[i] = mesh.normals[triangles[i]];
                newTriangles[i] = i;
            }
            var submesh = new Mesh();
            submesh.vertices = vertices;
            submesh.normals = normals;
            submesh.triangles = newTriangles;
            return submesh;
        }
    }
}
