/*
 * A brick-level debug component that finds the SimulatedBrick on its own GameObject during
 * initialization and can tally connections by world position.
 */
using System.Collections;
using System.Collections.Generic;
using ZALVETIA.Essentials;
using UnityEngine;

// ReSharper disable Unity.PreferAddressByIdToGraphicsParams

namespace ZALVETIA.MRBPhysics
{
    public class BrickConnectionDebug : InitializationBehaviour
    {
        public bool active = true;
        public Color textColor = Color.green;

        private TelroDex.SimulatedBrick brick;

        protected override IEnumerable AwakeEx()
        {
            yield return base.AwakeEx();

            // Resolved after the base initialization has been yielded.
            brick = GetComponent<TelroDex.SimulatedBrick>();
        }

        /// <summary>
        /// Adds each connection to a per-position count, keeping counts already in dict. For
        /// example, three connections where two share a WorldPosition give one key with 2 and one
        /// key with 1.
        /// </summary>
        private void SortConnections(List<BrickConnection> connections, Dictionary<Vector3, int> dict)
        {
            for (int i = 0; i < connections.Count; i++)
            {
                BrickConnection connection = connections[i];

                if (dict.ContainsKey(connection.WorldPosition))
                {
                    dict[connection.WorldPosition]++;
                }else
                {
                    dict.Add(connection.WorldPosition, 1);
                }
            }
        }
    }
}
