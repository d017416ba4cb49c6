/*
 * Empty serializable subclass of ValidateInputNest1 that inherits all of its serialized fields
 * unchanged.
 */
using System;
using UnityEngine;

namespace NaughtyAttributes.Test
{
	[Serializable]
	public class ValidateInputInheritedNest : ValidateInputNest1
	{
		
	}
}
