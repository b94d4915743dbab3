/*
 * A serializable value type holding one NumberPittan level's settings; the constructor copies each
 * argument into the field of the same name. The array fields keep the references passed in, so the
 * struct and the caller share those arrays.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Games.NumberPittan
{
	/// <summary>
	/// The attribute lets Unity serialize the public fields.
	/// </summary>
	[System.Serializable]
	public struct LevelData	{
		public int sortingnum;
		public int id;
		public string name;
		public int level;
		public string subtitle;
		public bool is_hint;
		public bool is_touch_hint;
		public int panelnum;
		public int[] framescale;
		public int[] numpos;
		public int[] line;
		public int[] glowFrames;	//枠ミスした時に同時に点滅する枠
		public int[] panelNums;		//枠外した時に消えるフレーム番号→パネル取りに変更
		
		public LevelData(
			int sortingnum,
			int id,
			string name,
			int level,
			string subtitle,
			bool is_hint,
			bool is_touch_hint,
			int panelnum,
			int[] framescale,
			int[] numpos,
			int[] line,
			int[] glowFrames,
			int[] panelNums)
		{
			this.sortingnum 	= sortingnum;
			this.id 			= id;
			this.name 			= name;
			this.level 			= level;
			this.subtitle 		= subtitle;
			this.is_hint		= is_hint;
			this.is_touch_hint  = is_touch_hint;
			this.panelnum 		= panelnum;
			this.framescale 	= framescale;	//パネル枚数が4以下、4～8まで、8以上ならサイズ4倍
			this.numpos 		= numpos;
			this.line 			= line;
			this.glowFrames 	= glowFrames;
			this.panelNums 		= panelNums;
		}
	}
}
