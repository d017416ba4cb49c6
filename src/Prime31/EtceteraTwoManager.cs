/*
 * Declares an empty manager class that derives from AbstractManager and adds no members.
 */
using UnityEngine;
using Prime31;


namespace Prime31
{
	public class EtceteraTwoManager : AbstractManager
	{
		
	}
}
