/*
 * Inspector fixture that previews a sprite at 64 by 64 and a prefab at 96 by 96 at each of three
 * levels: the component and two nested serializable classes.
 */
using System;
using UnityEngine;

namespace NaughtyAttributes.Test
{
	public class ShowAssetPreviewTest : MonoBehaviour
	{
		/// <summary>
		/// The arguments are the preview's width and height in pixels.
		/// </summary>
		[ShowAssetPreview(64, 64)]
		public Sprite sprite0;
		[ShowAssetPreview(96, 96)]
		public GameObject prefab0;

        public ShowAssetPreviewNest1 nest1;
    }

    [Serializable]
    public class ShowAssetPreviewNest1
    {
        [ShowAssetPreview(64, 64)]
        public Sprite sprite1;
        [ShowAssetPreview(96, 96)]
        public GameObject prefab1;

        public ShowAssetPreviewNest2 nest2;
    }

    [Serializable]
    public class ShowAssetPreviewNest2
    {
        [ShowAssetPreview(64, 64)]
        public Sprite sprite2;
        [ShowAssetPreview(96, 96)]
        public GameObject prefab2;
    }
}
