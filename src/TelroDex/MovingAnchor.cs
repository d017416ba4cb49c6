/*
 * Once the construction spot and brick services resolve, stores the spot for other code to read
 * and logs an error if the brick is not an anchor.
 */
namespace TelroDex
{
	public class MovingAnchor : ZALVETIA.Essentials.InitializationBehaviour
	{
		public bool applyRotation;

		Brick brick;

		public ConstructionSpot ConstructionSpot { get; private set; }

		protected override System.Collections.IEnumerable AwakeEx()
		{
			yield return WaitAll(
				base.AwakeEx(),
				GetService(out ConstructionSpot constructionSpot),
				GetService(out brick));

			this.ConstructionSpot = constructionSpot;

			// This only logs; the component stays in place with a non-anchor brick.
			if (!brick.IsAnchor)
			{
				UnityEngine.Debug.LogError("Brick is not an anchor.", this);
			}
		}
	}
}
