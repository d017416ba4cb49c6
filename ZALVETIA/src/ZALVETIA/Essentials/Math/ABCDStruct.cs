/*
 * Internal value type holding four unsigned 32-bit integers named A through D.
 */
using System;

namespace ZALVETIA.Essentials.Math
{
    internal struct ABCDStruct
    {
        public uint A;
        public uint B;
        public uint C;
        public uint D;
    }
}
