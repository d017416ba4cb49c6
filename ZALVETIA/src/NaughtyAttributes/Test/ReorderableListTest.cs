/*
 * Component whose six collection fields are all drawn as reorderable lists in the inspector:
 * arrays and lists of ints, vectors, structs, GameObjects, Transforms and MonoBehaviours.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NaughtyAttributes.Test
{
    public class ReorderableListTest : MonoBehaviour
    {
        [ReorderableList]
        public int[] intArray;
        [ReorderableList]
        public List<Vector3> vectorList;
        [ReorderableList]
        public List<SomeStruct> structList;
        [ReorderableList]
        public GameObject[] gameObjectsList;
        [ReorderableList]
        public List<Transform> transformsList;
        [ReorderableList]
        public List<MonoBehaviour> monoBehavioursList;
    }
}
