/*
 * An empty component with DefaultExecutionOrder int.MaxValue, which places it after every
 * component with a lower order value.
 */
using UnityEngine;
using ZALVETIA.Essentials;

[DefaultExecutionOrder(int.MaxValue)]
public class StaticVrView : MonoBehaviour
{

}
