/*
 * Usable event arguments for a touch: an integer type, a position and an optional delta, all fixed
 * at construction.
 */
using UnityEngine;

namespace alsanex.ralleria.utilities.input
{
    public class UITouchEventArgs : UsableEventArgs
    {
        public UITouchEventArgs(int aType, Vector2 aPosition, Vector2? aDelta = null)
        {
            Type = aType;
            Position = aPosition;
            // Without a delta, Delta keeps the default Vector2.zero, so listeners cannot tell an
            // omitted delta from a zero one.
            if (aDelta.HasValue)
            {
                Delta = aDelta.Value;
            }
        }

        public int Type
        {
            get;
            private set;
        }

        public Vector2 Position
        {
            get;
            private set;
        }

        public Vector2 Delta
        {
            get;
            private set;
        }
    }
}
