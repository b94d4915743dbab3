/*
 * Merges several meshes into one preview object and provides a vertex-welding routine. Combine
 * bakes each source's world transform into the vertices, hides the sources, and puts the result on
 * a new child object with a copy of the preview material. AutoWeld merges vertices that lie close
 * together, using a grid of buckets. It then rewrites the triangles through an old-to-new index
 * map.
 */
using UnityEngine;

namespace Games.Pittan3D
{	
    public class Pittan3DTestMerge : MonoBehaviour
    {
        [SerializeField]
        private MeshFilter[] mfs;
        [SerializeField]
        private Material previewMaterial;
		[SerializeField]
		private float threshold = 0.5f;
		[SerializeField]
		private float bucketstep = 0.5f;

        public Mesh Combine() {
			GameObject gt = new GameObject("Test Mesh");
			MeshFilter mf = gt.AddComponent<MeshFilter>();
			MeshRenderer mr = gt.AddComponent<MeshRenderer>();
			int i = 0;
			CombineInstance[] combine = new CombineInstance[mfs.Length];
			while(i < mfs.Length)
			{
				combine[i].mesh = mfs[i].sharedMesh;
				// The vertices are baked into world space, which is why the result is placed at
				// the origin with no rotation afterwards.
				combine[i].transform = mfs[i].transform.localToWorldMatrix;
				mfs[i].gameObject.SetActive(false);
				i++;
			}
			mf.sharedMesh = new Mesh();
			mf.sharedMesh.CombineMeshes(combine);
			mf.sharedMesh.RecalculateNormals();
            mf.sharedMesh.RecalculateBounds();            
            // A new Material instance, so edits to it don't reach previewMaterial.
            mr.material = new Material(previewMaterial);
			gt.transform.SetParent(transform, true);
            gt.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
            return mf.sharedMesh;
		}
		/// <summary>
		/// Expects a mesh with at least one vertex and a positive bucketStep. Clear drops the other
		/// attributes such as UVs, leaving only positions, triangles and recalculated normals.
		/// </summary>
		public static void AutoWeld(Mesh mesh, float threshold, float bucketStep)
		{
			Vector3[] verts = mesh.vertices;
			Vector3[] newVerts = new Vector3[verts.Length];
			int[] map = new int[verts.Length];

			int newLength = 0;

			// Find AABB
			Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);

			for(int i = 0; i < verts.Length; i++)
			{
				//Set Min
				if(verts[i].x < min.x)
					min.x = verts[i].x;
				if(verts[i].y < min.y)
					min.y = verts[i].y;
				if(verts[i].z < min.z)
					min.z = verts[i].z;

				//Set Max
				if(verts[i].x > max.x)
					max.x = verts[i].x;
				if(verts[i].y > max.y)
					max.y = verts[i].y;
				if(verts[i].z > max.z)
					max.z = verts[i].z;
			}

			// The bucket count per axis covers the full extent. Example: an extent of 1.2 with
			// step 0.5 gives floor(2.4) + 1 = 3 buckets, and the max vertex lands in index 2.
			int xAxisCount = Mathf.FloorToInt((max.x - min.x) / bucketStep) + 1;
			int yAxisCount = Mathf.FloorToInt((max.y - min.y) / bucketStep) + 1;
			int zAxisCount = Mathf.FloorToInt((max.z - min.z) / bucketStep) + 1;

			var buckets = new System.Collections.Generic.List<int>[xAxisCount, yAxisCount, zAxisCount];

			for(int i = 0; i < verts.Length; i++)
			{				
				int xPos = Mathf.FloorToInt((verts[i].x - min.x) / bucketStep);
				int yPos = Mathf.FloorToInt((verts[i].y - min.y) / bucketStep);
				int zPos = Mathf.FloorToInt((verts[i].z - min.z) / bucketStep);

				if(buckets[xPos, yPos, zPos] == null)
					buckets[xPos, yPos, zPos] = new System.Collections.Generic.List<int>();

				bool welded = false;
				// A vertex is compared only with kept vertices in its own bucket, so close
				// vertices on either side of a bucket edge stay separate.
				for(int j = 0; j < buckets[xPos, yPos, zPos].Count; j++)
				{
					Vector3 to = newVerts[buckets[xPos, yPos, zPos][j]] - verts[i];
					// threshold is compared with the squared distance, so 0.5 welds points closer
					// than about 0.71.
					if(Vector3.SqrMagnitude(to) < threshold)
					{
						map[i] = buckets[xPos, yPos, zPos][j];
						welded = true;
						break;
					}
				}

				if(welded)
					continue;

				newVerts[newLength] = verts[i];
				buckets[xPos, yPos, zPos].Add(newLength);
				map[i] = newLength;
				newLength++;
			}

			int[] tris = mesh.triangles;
			int[] newTris = new int[tris.Length];

			for(int i = 0; i < tris.Length; i++)
				newTris[i] = map[tris[i]];

			Vector3[] finalVerts = new Vector3[newLength];
			for(int i = 0; i < newLength; i++)
				finalVerts[i] = newVerts[i];

			mesh.Clear();

			// Vertices are set before triangles, so every remapped index already fits the new,
			// shorter vertex array.
			mesh.vertices = finalVerts;
			mesh.triangles = newTris;
			mesh.RecalculateNormals();
		}
	}
}
