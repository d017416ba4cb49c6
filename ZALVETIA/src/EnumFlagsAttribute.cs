/*
 * Empty Unity property attribute that carries no data, usable as a field marker.
 */
using UnityEngine;


public class EnumFlagsAttribute : PropertyAttribute
{
    public EnumFlagsAttribute() { }
}
