/*
 * Lays out a grid of blockunit prefabs under this object, one per cell of the given array, and
 * gives each BlockUnit the panel type, the level and that cell's status. Subclasses set panelType
 * in their own Awake. Their selection and outline methods walk the statusArray and unitArray grids
 * built here.
 */
using System;
using UnityEngine;

namespace Games.BlockOverlap
{
	public class BlockOverlapPanel : MonoBehaviour
	{
		public string panelType;
		public int tateSize;
		public int yokoSize;
		public float xSide;
		public float ySide;
		public int[][] statusArray;
		public GameObject[][] unitArray;
		public int level;

		public BlockOverlapPanel()
		{
		}

		void Awake()
		{
			panelType = "Hint";
		}

		public void Set(int[][] array, int nowLevel)
		{
			// Size and Resolution
			level = nowLevel;
			tateSize = array.Length;
			yokoSize = array[0].Length;
			// This is the parent's y scale divided by its x scale, so the panel must already be
			// parented. The grid fills 0.9 along whichever axis is tighter. Example: a ratio of 1
			// with 2 rows and 4 columns gives 1/4 < 1/2, so xSide = ySide = 0.225.
			float activeUIResolution = (float)(transform.parent.transform.localScale.y / transform.parent.transform.localScale.x);
			if ((float)1 / yokoSize < (float)1 / tateSize * activeUIResolution) {
				xSide = (float)0.9 / yokoSize;
				ySide = xSide / activeUIResolution;
			} else {
				ySide = (float)0.9 / tateSize;
				xSide = ySide * activeUIResolution;
			}
			statusArray = new int[tateSize][];
			unitArray = new GameObject[tateSize][];
			// Unit
			for (int i = 0; i < tateSize; i++) {
				statusArray[i] = new int[yokoSize];
				unitArray[i] = new GameObject[yokoSize];
				for (int j = 0; j < yokoSize; j++) {
					// status
					statusArray[i][j] = array[i][j];
					// unit
                    GameObject tmpUnit = UnityEngine.Object.Instantiate(Resources.Load(Const.DirPath.GAMEASSETS_DIR_PATH + "BlockOverlap/Prefabs/blockunit") as GameObject, Vector3.zero, Quaternion.identity);
					tmpUnit.transform.SetParent(transform);
					tmpUnit.transform.name = "unit" + i + "_" + j;
					// Cells are centred on the panel with row 0 at the top, each offset half a
					// cell from the top-left corner.
					tmpUnit.transform.localPosition = new Vector2(-xSide * yokoSize / 2, ySide * tateSize / 2) + new Vector2(xSide * (j + 0.5f), -ySide * (i + 0.5f));
                    // BlockUnit is added after SetParent so that its Awake can find the controller
                    // among the unit's ancestors.
                    tmpUnit.AddComponent<BlockUnit>();
					tmpUnit.GetComponent<BlockUnit>().SetSide(xSide, ySide);
					unitArray[i][j] = tmpUnit;
					unitArray[i][j].GetComponent<BlockUnit>().SetStatus(panelType, level, statusArray[i][j]);
				}
			}
		}

	}
}
