/*
 * Scatters random prefab copies inside a collider's bounding box, then saves or reapplies their
 * transforms through a ScriptableObject asset. Spawn clears the container and makes objectCount
 * attempts. Each attempt picks a random prefab, position and rotation, and is skipped if the
 * candidate's bounds would enclose an object already placed, so fewer than objectCount objects may
 * result. StoreObjectData overwrites the asset's list from the container's children, and
 * RestoreObjectData matches entries back to children by name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TordeRel.Tools
{
   [CreateAssetMenu(fileName = "SpawnObjectsData", menuName = "ScriptableObjects/SpawnObjectsData", order = 1)]
   public class SpawnObjectsData : ScriptableObject
   {
      public List<ObjectData> allObjects;

      [System.Serializable]
      public class ObjectData
      {
         public string objectName;
         public Vector3 objectPos;
         public Quaternion objectRot;
         /// <summary>
         /// Position and rotation are stored in world space, but scale is the local scale.
         /// </summary>
         public Vector3 objectScale;
      }
   }
   
   public class SpawnObjectsInsideCollider : MonoBehaviour
   {
      [SerializeField]
      private int objectCount = 100;

      [SerializeField]
      private SpawnObjectsData spawnObjectsData;

      [SerializeField]
      private List<GameObject> allPrefabsToSpawn;

      [SerializeField]
      private Transform container;

      private Collider coll;
      private List<GameObject> createdObjects;

      private void Awake()
      {
         coll = GetComponent<Collider>();
      }

      public void Spawn()
      {
         // The list is rebuilt on every run, so overlap checks only consider objects from this
         // run.
         createdObjects = new List<GameObject>();

         if (coll == null)
         {
            coll = GetComponent<Collider>();
         }

         // Clearing first
         for (int i = container.childCount - 1; i >= 0; i--)
         {
            DestroyImmediate(container.GetChild(i).gameObject);
         }

         for (int i = 0; i < objectCount; i++)
         {
            SpawnObject(i);
         }
      }

      public void StoreObjectData()
      {
         spawnObjectsData.allObjects = new List<SpawnObjectsData.ObjectData>();
         foreach (Transform child in container)
         {
            SpawnObjectsData.ObjectData objectData = new SpawnObjectsData.ObjectData();
            objectData.objectName = child.name;
            objectData.objectPos = child.position;
            objectData.objectRot = child.rotation;
            objectData.objectScale = child.localScale;
            spawnObjectsData.allObjects.Add(objectData);
         }
      }

      public void RestoreObjectData()
      {
         foreach (SpawnObjectsData.ObjectData ob in spawnObjectsData.allObjects)
         {
            foreach (Transform t in container)
            {
               // Every child with a matching name gets the entry. If the asset holds duplicate
               // names, the later entry wins.
               if (t.name == ob.objectName)
               {
                  t.position = ob.objectPos;
                  t.rotation = ob.objectRot;
                  t.localScale = ob.objectScale;
               }
            }
         }
      }

      private void SpawnObject(int counter)
      {
         // The point is drawn from the collider's axis-aligned world bounds, so with a non-box
         // collider it can land outside the collider's actual shape.
         Vector3 pos = new Vector3(Random.Range(coll.bounds.min.x, coll.bounds.max.x),
            Random.Range(coll.bounds.min.y, coll.bounds.max.y),
            Random.Range(coll.bounds.min.z, coll.bounds.max.z));

         Vector3 rot = new Vector3(Random.Range(0f, 30f), Random.Range(0f, 30f), Random.Range(0f, 30f));

         GameObject prefabToSpawn = allPrefabsToSpawn[Random.Range(0, allPrefabsToSpawn.Count)];
         // The prefab asset itself is moved to the candidate pose so its renderer bounds can be
         // tested. Afterwards it is reset to local zero and identity rotation.
         prefabToSpawn.transform.position = pos;
         prefabToSpawn.transform.rotation = Quaternion.Euler(rot);

         if (!IsInsideCreatedObjects(prefabToSpawn))
         {
            GameObject newObj = Instantiate(prefabToSpawn, pos, Quaternion.Euler(rot), container);
            // The suffix is the attempt index. Names stay unique, with gaps where attempts were
            // skipped, and RestoreObjectData matches on these names.
            newObj.name = newObj.name + "_" + counter.ToString();
            newObj.SetActive(true);
            createdObjects.Add(newObj);
         }

         prefabToSpawn.transform.localPosition = Vector3.zero;
         prefabToSpawn.transform.rotation = Quaternion.identity;
      }

      private bool IsInsideCreatedObjects(GameObject candidate)
      {
         // Both the candidate and each placed object need a MeshRenderer somewhere in their
         // children.
         Bounds prefabBounds = candidate.GetComponentInChildren<MeshRenderer>().bounds;

         foreach (GameObject createdObject in createdObjects)
         {
            Bounds otherObjBounds = createdObject.GetComponentInChildren<MeshRenderer>().bounds;
            
            // Only full enclosure of both corners rejects a candidate. Partially overlapping
            // bounds are still accepted.
            bool isInside = prefabBounds.Contains(otherObjBounds.min) && prefabBounds.Contains(otherObjBounds.max);
         
            if (isInside)
            {
               return true;
            }
         }

         return false;
      }
   }
}
