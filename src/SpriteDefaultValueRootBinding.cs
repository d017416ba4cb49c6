/*
 * A default-value root binding specialised for Sprite, with no added behaviour.
 */
using ZALVETIA.Essentials;
using UnityEngine;

public class SpriteDefaultValueRootBinding : DefaultValueRootBinding<Sprite>
{
}
