/*
 * Defines the order value and the three callbacks a consistent service hands to the stepper, plus
 * named order constants ranging from 1 to 1000.
 */
using System;

namespace ZALVETIA.GameSDK
{
    public enum IConsistentServiceOrder
    {
        PrePhysicsSolver           = 1,
        BridgePhysicsSolver        = 2,
        EntitySpawner              = 5,
        GlobalEntityInstantiatorDestroy = 999,
        PhysicsChecksum            = 1000,
    }

    public interface IConsistentService
    {
        int Order {
            get;
        }

        Action InitializeSimulation {
            get;
        }

        Action BeforePhysics2D {
            get;
        }

        Action UpdateConsistent {
            get;
        }
    }
}
