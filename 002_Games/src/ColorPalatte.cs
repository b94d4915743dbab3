/*
 * Holds a fixed set of opaque named colors for the game's UI. Each Color32 byte value is converted
 * to a Unity Color when the field is assigned, and the fields are readonly, so they cannot be
 * replaced.
 */
using UnityEngine;

public class ColorPalatte {
	/// <summary>
	/// The implicit Color32-to-Color conversion divides each byte by 255. So 123 becomes about
	/// 0.482, and alpha 255 becomes 1, which is fully opaque.
	/// </summary>
	public static readonly Color LightBlue = new Color32(123, 154, 208, 255);
	public static readonly Color DarkBlue = new Color32(66, 139, 237, 255);
	public static readonly Color DarkRed = new Color32(255, 96, 96, 255);
	public static readonly Color LightRed = new Color32(247, 132, 132, 255);
	public static readonly Color LightGreen = new Color32(200, 214, 39, 255);
	public static readonly Color DarkGreen = new Color32(122, 206, 132, 255);
	public static readonly Color Turquoise = new Color32(121, 201, 209, 255);
	public static readonly Color Orange = new Color32(252, 168, 56, 255);
	public static readonly Color Pink = new Color32(235, 193, 227, 255);
	public static readonly Color Purple = new Color32(174, 141, 188, 255);
	public static readonly Color Yellow = new Color32(252, 217, 71, 255);
	public static readonly Color Brown = new Color32(192, 142, 71, 255);
	public static readonly Color HighScoreRed = new Color32(239, 114, 108, 255);
	public static readonly Color GameFontColor = new Color32(109, 95, 84, 255);
	public static readonly Color Ivory = new Color32(255, 255, 241, 255);
	public static readonly Color NormalViewYellow = new Color32 (250, 195, 83, 255);
}
