/*
 * Component holding a Rewired player field and the serialized names of an up and a down traversal
 * action.
 */
using ZALVETIA.Essentials;
using Rewired;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace ZALVETIA.GameSDK.PlayerInput.Rewired
{
    public class RewiredListTraverser : InitializationBehaviour
    {
        Player player;
        [SerializeField]
        private string traverseAction_Up;
        [SerializeField]
        private string traverseAction_Down;
    }
}
