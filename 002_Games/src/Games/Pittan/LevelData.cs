/*
 * Serializable value type holding one Pittan level's metadata and its line array, set field by
 * field in the constructor. Copies of the struct are independent, but they share the same line
 * array.
 */
using UnityEngine;

namespace Games.Pittan
{
[System.Serializable]
public struct LevelData
{
  public int sortingnum;
  public int id;
  public string name;
  public int level;
  public string subtitle;
  public bool is_hint;
  public bool is_touch_hint;
  public int preview_rotation;
  public bool is_preview_centered;
  public int[] line;

  public LevelData(int sortingnum,int id, string name,int level, string subtitle, bool is_hint, bool is_touch_hint,int preview_rotation, bool is_preview_centered, int[] line)
  {
    this.sortingnum = sortingnum;
    this.id = id;
    this.name = name;
    this.level = level;
    this.subtitle = subtitle;
    this.is_hint = is_hint;
    this.is_touch_hint = is_touch_hint;
    this.preview_rotation = preview_rotation;
    this.line = line;
    this.is_preview_centered = is_preview_centered;
  }
}
}
