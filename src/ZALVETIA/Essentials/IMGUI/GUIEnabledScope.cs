using System;
using UnityEngine;

namespace ZALVETIA.Essentials.IMGUI
{
    /// <summary>
    /// Sets GUI.enabled for the controls drawn inside a using block and restores the earlier value
    /// when disposed.
    /// </summary>
    public struct GUIEnabledScope : IDisposable
    {
        private readonly bool _wasEnabled;

        public GUIEnabledScope(bool enabled)
        {
            _wasEnabled = GUI.enabled;
            GUI.enabled = enabled;
        }

        public void Dispose()
        {
            GUI.enabled = _wasEnabled;
        }
    }
}
