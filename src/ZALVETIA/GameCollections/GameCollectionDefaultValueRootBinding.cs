/*
 * DefaultValueRootBinding for a single GameCollection, adding no members of its own.
 */
using ZALVETIA.Essentials;

namespace ZALVETIA.GameCollections
{
	public class GameCollectionDefaultValueRootBinding : DefaultValueRootBinding<GameCollection>
	{
	}
}
