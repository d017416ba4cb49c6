/*
 * Lets an interface-typed default value be assigned in Unity by serializing it as a
 * UnityEngine.Object reference and casting it to T after loading.
 */
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public class InterfaceDefaultValueRootBinding<T> : DefaultValueRootBinding<T>, ISerializationCallbackReceiver where T : class
    {
        [SerializeField]
        private Object @object;

        public void OnBeforeSerialize()
        {
            
        }

        public void OnAfterDeserialize()
        {
            // An object that does not implement T becomes null through the as cast.
            defaultValue = @object as T;
        }
    }
}
