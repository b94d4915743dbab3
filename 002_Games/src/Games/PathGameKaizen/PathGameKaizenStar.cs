/*
 * Shows whether a star is shown by choosing a sprite: index 0 when shown, index 1 when hidden.
 * starSprites therefore needs at least two entries.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Games.PathGameKaizen
{
  public class PathGameKaizenStar : MonoBehaviour
  {
    [SerializeField]
    private int starNumber;
    [SerializeField]
    Sprite[] starSprites;

    bool isShown;

    public void InitializeStar(bool isShown)
    {
      Image image = GetComponent<Image>();
      if (!isShown)
      {
        image.sprite = starSprites[1];
        this.isShown = false;
      }
      else
      {
        image.sprite = starSprites[0];
        this.isShown = true;
      }
    }
    public int GetStarNumber()
    {
      return starNumber;
    }
  }
}
