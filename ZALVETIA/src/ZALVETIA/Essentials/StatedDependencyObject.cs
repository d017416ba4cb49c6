using System;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;

namespace ZALVETIA.Essentials
{
#if UNITY_EDITOR
    [DebuggerStepThrough]
#endif
    public struct StatedDependencyObject
    {
        public bool active;
        public Action<IDependencyObject> dependency;
    }
}

namespace ZALVETIA.Essentials.Dependency
{
    public delegate void DependencyAction();
}
