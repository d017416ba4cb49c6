/*
 * A registry component that holds Transforms and adds no members.
 */
using ZALVETIA.Essentials;
using UnityEngine;
public class TransformRegistryComponent : RegistryComponent<Transform> {}
