/*
 * Keeps registered manipulators in a static list and treats elements as locked whenever at least
 * one of them reports IsManipulating. The lock state is not stored: each query filters the list
 * again, so it always follows the manipulators' own flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.GameSDK
{
    public class ElementManipulationLock
    {
        private static List<IElementManipulator> manipulators = new List<IElementManipulator>();

        public static bool IsLocked => LockedBy.Count() > 0;

        public static IEnumerable<IElementManipulator> LockedBy
        {
            get
            {
                // Lazy query, evaluated again on each enumeration.
                return manipulators.Where( x => x.IsManipulating );
            }
        }

        public static void CancelAll()
        {
            foreach ( var manipulator in LockedBy )
            {
                manipulator.Cancel();
            }
        }

        public static bool IsLockedBy( Type manipulatorType )
        {
            // Matches the exact runtime type; a subclass of manipulatorType does not count.
            return LockedBy.Any( x => x.GetType() == manipulatorType );
        }

        public static bool IsLockedBy( IElementManipulator manipulator )
        {
            return LockedBy.Contains( manipulator );
        }

        public static void RegisterManipulator( IElementManipulator manipulator )
        {
            // A manipulator is registered at most once.
            if ( manipulators.Contains( manipulator ) )
                return;
            manipulators.Add( manipulator );
        }

        public static void UnRegisterManipulator( IElementManipulator manipulator )
        {
            manipulators.Remove( manipulator );
        }
    }
}
