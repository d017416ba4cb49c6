/*
 * Lets a UI Image accept raycasts only where its sprite's pixel has nonzero alpha. Each query
 * converts the screen point to image-local coordinates measured from the rect's bottom-left and
 * maps them to a texel of the sprite's texture. For sliced images, the borders keep their texel
 * size. If the texture cannot be read, the query logs an error, removes this component and rejects
 * the hit.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TelroDex
{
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
			_sprite = _image.sprite;
			var localPositionFlipped = new Vector2();
			var rectTransform = (RectTransform)transform;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, sp, eventCamera, out localPositionFlipped);
			// Local points are relative to the pivot, and adding pivot times size moves the origin
			// to the bottom-left. For example, with pivot 0.5 on a 200-wide rect, -100 becomes 0.
			Vector2 localPosition = new Vector2(localPositionFlipped.x + rectTransform.pivot.x * rectTransform.rect.width, localPositionFlipped.y + rectTransform.pivot.y * rectTransform.rect.height);
			var spriteRect = _sprite.textureRect;
			var rect = rectTransform.rect;
			int x = 0;
			int y = 0;
			switch(_image.type)
			{
				default:
				{
					// Stretches the sprite over the whole rect. For example, x 50 on a 200-wide
					// rect with a 64-texel sprite starting at 0 gives texel 16.
					x = Mathf.FloorToInt(spriteRect.x + spriteRect.width * localPosition.x / rect.width);
					y = Mathf.FloorToInt(spriteRect.y + spriteRect.height * localPosition.y / rect.height);
					break;
				}

				case Image.Type.Sliced:
				{
					var border = _sprite.border;
					// Inside a border, the offset is used unscaled. Only the middle band is
					// stretched, by the sprite's middle width over the rect's middle width.
					if (localPosition.x < border.x)
					{
						x = Mathf.FloorToInt(spriteRect.x + localPosition.x);
					}
					else if (localPosition.x > rect.width - border.z)
					{
						x = Mathf.FloorToInt(spriteRect.x + spriteRect.width - (rect.width - localPosition.x));
					}
					else
					{
						x = Mathf.FloorToInt(spriteRect.x + border.x + (localPosition.x - border.x) / (rect.width - border.x - border.z) * (spriteRect.width - border.x - border.z));
					}

					if (localPosition.y < border.y)
					{
						y = Mathf.FloorToInt(spriteRect.y + localPosition.y);
					}
					else if (localPosition.y > rect.height - border.w)
					{
						y = Mathf.FloorToInt(spriteRect.y + spriteRect.height - (rect.height - localPosition.y));
					}
					else
					{
						y = Mathf.FloorToInt(spriteRect.y + border.y + (localPosition.y - border.y) / (rect.height - border.y - border.w) * (spriteRect.height - border.y - border.w));
					}

					break;
				}
			}

			try
			{
				return _sprite.texture.GetPixel(x, y).a > 0;
			}
			catch (UnityException e)
			{
				Debug.LogError("Mask texture not readable, set your sprite to Texture Type 'Advanced' and check 'Read/Write Enabled'\n" + e.Message);
				Destroy(this);
				return false;
			}
		}
	}
}
