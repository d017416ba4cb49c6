/*
 * Holds an inspector-editable list of test strings, each paired with the boolean result expected
 * for it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZALVETIA.Essentials.Examples
{
	public class StateVisiParserTester : MonoBehaviour
	{
		[System.Serializable]
		public class Expectation
		{
			public string testString;
			public bool expectation;
		}

		public List<Expectation> testStrings;
	}
}
