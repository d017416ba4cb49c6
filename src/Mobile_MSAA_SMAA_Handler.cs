/*
 * Declares an empty component deriving from InitializationBehaviour, adding no members.
 */
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class Mobile_MSAA_SMAA_Handler : InitializationBehaviour
{
   
}
