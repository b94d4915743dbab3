/*
 * Lets a UI raycast hit only where the Image's sprite has a pixel with alpha above zero. The touch
 * point is turned into rect coordinates measured from the bottom-left corner. Those coordinates
 * are mapped to a texel of the sprite's texture according to the Image type, and that texel's
 * alpha decides the hit.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(Image))]
public class RaycastMask : MonoBehaviour, ICanvasRaycastFilter
{
    private Image _image;
    private Sprite _sprite;

    private void Start()
    {
        _image = GetComponent<Image>();
    }

    public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
    {
        // Read on every check so that a sprite swapped at runtime is used.
        _sprite = _image.sprite;
        RectTransform _rect = this.transform as RectTransform;
        Vector2 localPositionFirst;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, sp, eventCamera, out localPositionFirst);
        // Shifts the origin from the pivot to the bottom-left corner: with pivot (0.5, 0.5) and a
        // 200 by 100 rect, local (-100, -50) becomes (0, 0).
        Vector2 localPosition = new Vector2(localPositionFirst.x + _rect.pivot.x * _rect.rect.width, localPositionFirst.y + _rect.pivot.y * _rect.rect.height);
        Rect spriteRect = _sprite.textureRect;
        Rect rect = _rect.rect;

        int touchedPositionX = 0;
        int touchedPositionY = 0;
        switch (_image.type)
        {
            case Image.Type.Sliced:
                // Border widths are in sprite pixels. Points inside a border map one to one, and
                // the middle band is stretched linearly. For example, with rect width 300, borders
                // of 10 and 10 and sprite width 100, local x 155 gives 10 + 145 / 280 * 80, about
                // 51.4, past spriteRect.x.
                Vector4 border = _sprite.border;
                if (localPosition.x < border.x)
                {
                    touchedPositionX = Mathf.FloorToInt(spriteRect.x + localPosition.x);
                }
                else if (localPosition.x > rect.width - border.z)
                {
                    touchedPositionX = Mathf.FloorToInt(spriteRect.x + spriteRect.width - (rect.width - localPosition.x));
                }
                else
                {
                    touchedPositionX = Mathf.FloorToInt(spriteRect.x + border.x + (localPosition.x - border.x) / (rect.width - border.x - border.z) * (spriteRect.width - border.x - border.z));
                }
                if (localPosition.y < border.y)
                {
                    touchedPositionY = Mathf.FloorToInt(spriteRect.y + localPosition.y);
                }
                else if (localPosition.y > rect.height - border.w)
                {
                    touchedPositionY = Mathf.FloorToInt(spriteRect.y + spriteRect.height - (rect.height - localPosition.y));
                }
                else
                {
                    touchedPositionY = Mathf.FloorToInt(spriteRect.y + border.y + (localPosition.y - border.y) / (rect.height - border.y - border.w) * (spriteRect.height - border.y - border.w));
                }
                break;
            case Image.Type.Simple:
            default:
                // Scales proportionally: with sprite x 64, sprite width 128, rect width 256 and
                // local x 128, the texel x is 128.
                touchedPositionX = Mathf.FloorToInt(spriteRect.x + spriteRect.width * localPosition.x / rect.width);
                touchedPositionY = Mathf.FloorToInt(spriteRect.y + spriteRect.height * localPosition.y / rect.height);
                break;
        }

        try
        {
            // GetPixel throws when the texture is not readable; the hit is then rejected and the
            // component removes itself.
            Color color = _sprite.texture.GetPixel(touchedPositionX, touchedPositionY);
            return color.a > 0;
        }
        catch (UnityException)
        {
            Debug.LogError("Mask texture not readable, set your sprite to Texture Type 'Advanced' and check 'Read/Write Enabled'");
            Destroy(this);
            return false;
        }
    }
}
