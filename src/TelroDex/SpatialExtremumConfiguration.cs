/*
 * Holds one brick type's extremum requirement per axis, with a minimum count and an exclusivity
 * flag, as read-only serialized settings.
 */
using System;
using System.Linq.Expressions;
using ZALVETIA.GameCollections;
using UnityEngine;
using UnityEngine.Events;

namespace TelroDex
{
	public class SpatialExtremumConfiguration : ZALVETIA.Essentials.InitializationBehaviour
	{
		/// <summary>
		/// All three axes start as DontCare, so an axis constrains nothing until it is set in the
		/// inspector.
		/// </summary>
		[SerializeField] private SpatialExtremum x = SpatialExtremum.DontCare, y = SpatialExtremum.DontCare, z = SpatialExtremum.DontCare;
		[SerializeField] private Brick_Base checkedBrick = null;
		[SerializeField] [Tooltip("At least as many bricks of the given type must fulfill the extremum condition.")] private int count = 1;
		[SerializeField] [Tooltip("If true, if there is a brick not claimed by any of the configurations and it has this extremum this check will fail.")] private bool isExclusive = false;

		public int Count => count;
		public bool IsExclusive => isExclusive;
		public Brick_Base CheckedBrick => checkedBrick;

		public SpatialExtremum this[int axis]
		{
			get
			{
				SpatialExtremum result;
				// Axis 0, 1 and 2 select x, y and z; any other value, such as 3 or -1, throws
				// ArgumentException.
				switch (axis)
				{
					case 0: result = x; break;
					case 1: result = y; break;
					case 2: result = z; break;
					default: throw new System.ArgumentException();
				}
				return result;
			}
		}
	}
}
