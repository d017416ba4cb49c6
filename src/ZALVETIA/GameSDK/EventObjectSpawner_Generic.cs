/*
 * Turns scene events into spawned objects. Each event ID is looked up in the serialized mapping
 * list, and the mapped prefab is instantiated active under the given parent and then moved to the
 * event's world position.
 */
using ZALVETIA.Essentials;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZALVETIA.GameSDK
{
    public class EventObjectSpawner_Generic : SceneEventListener_Base
    {
        [SerializeField]
        private List<SpawnObjectMapping> spawnConfig = new List<SpawnObjectMapping>();

        [Serializable]
        public class SpawnObjectMapping
        {
            [SerializeField]
            private string eventID;
            [SerializeField]
            private GameObject _prefab;

            public string EventID { get { return eventID; } }
            public GameObject Prefab { get { return _prefab; } }
        }

        protected override void HandleEvent( string eventId, Vector3 position_WS, Transform parent = null )
        {
            // Blank or whitespace IDs never match a mapping.
            if( string.IsNullOrWhiteSpace( eventId ) )
                return;

            // First match wins, so a duplicated ID uses only its earliest entry.
            SpawnObjectMapping spawnObjectMapping = spawnConfig.FirstOrDefault( x => x.EventID == eventId );

            if( spawnObjectMapping == null || spawnObjectMapping.Prefab == null )
                return;

            using( Initializer.Lock() )
            {
                GameObject temp = GameObjectHelper.Instantiate( spawnObjectMapping.Prefab, parent, null, null, null, null, ActivationType.Active );
                // Set after instantiation as a world-space position, so the parent's transform
                // does not offset it.
                temp.transform.position = position_WS;
            }
        }
    }
}
