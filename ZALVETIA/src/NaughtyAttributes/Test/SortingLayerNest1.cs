/*
 * Nested class offering sorting-layer pickers for both an integer layer field and a string
 * layer-name field.
 */
using System;
using UnityEngine;

namespace NaughtyAttributes.Test
{
	[Serializable]
	public class SortingLayerNest1
	{
		[SortingLayer]
		public int layerNumber1;
		[SortingLayer]
		public string layerName1;

        public SortingLayerNest2 nest2;
	}
}
