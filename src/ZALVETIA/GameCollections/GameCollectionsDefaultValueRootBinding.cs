/*
 * DefaultValueRootBinding for a list of GameCollection assets, with no members of its own.
 */
using System.Collections.Generic;
using ZALVETIA.Essentials;

namespace ZALVETIA.GameCollections
{
	public class GameCollectionsDefaultValueRootBinding : DefaultValueRootBinding<List<GameCollection>>
	{
	}
}
