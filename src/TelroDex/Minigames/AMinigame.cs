/*
 * Base classes for minigames. Each enabled minigame adds itself to Registry<AMinigame> and is
 * removed again when disabled, and StartMinigame is an empty virtual hook. The persistent-data
 * variant adds an Id set in the inspector, plus abstract byte-array Serialize and Deserialize.
 */
using ZALVETIA.Essentials;
using UnityEngine;

namespace TelroDex.Minigames
{
    public abstract class AMinigame : InitializationBehaviour
    {
        #region INIT
        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            Registry<AMinigame>.AddDistinct(this);
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();
            Registry<AMinigame>.Remove(this);
        }
        #endregion

        #region BEHAVIOUR
        public virtual void StartMinigame() { }
        #endregion
    }

    public abstract class AMinigame_PersistentData : AMinigame, IMinigame_PersistentData
    {
        [SerializeField]
        string persistentDataId;
        public string Id => persistentDataId;

        public abstract void Deserialize(byte[] data);

        public abstract byte[] Serialize();
    }
}
