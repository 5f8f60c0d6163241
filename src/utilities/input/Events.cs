/*
 * Event argument types that carry the data of a one-point gesture (finger or mouse) or a two-point
 * gesture such as a pinch or rotation to listeners. Only the constructors set the properties, so
 * an instance cannot change once raised, and any property a constructor leaves out keeps its
 * default value.
 */
using UnityEngine;

namespace alsanex.ralleria.utilities.input {
    /// <summary>
    /// Each constructor fills a different subset of properties; for example, the swipe constructor
    /// leaves Delta, Time, StartPosition and Count at zero.
    /// </summary>
    public class MonoTouchEventArgs : UsableEventArgs {
        public MonoTouchEventArgs( int aId, Vector2 aPosition, Vector2? aDelta = null, int? aCount = null, Vector2? aStartPosition = null ) {
            Id = aId;
            Position = aPosition;
            if ( aDelta != null ) Delta = aDelta.Value;
            if ( aCount != null ) Count = aCount.Value;
            if ( aStartPosition != null ) StartPosition = aStartPosition.Value;
        }

        public MonoTouchEventArgs( int aId, Vector2 aPosition, float aTime ) {
            Time = aTime;
            Position = aPosition;
            Id = aId;
        }

        public MonoTouchEventArgs( int aId, Vector2 aPosition, FingerGestures.SwipeDirection aDirection, float aSpeed ) {
            Id = aId;
            Position = aPosition;
            Direction = aDirection;
            Speed = aSpeed;
        }

        public int Id { get; private set; }
        public Vector2 Position { get; private set; }
        public Vector2 StartPosition { get; private set; }

        public FingerGestures.SwipeDirection Direction { get; private set; }

        public Vector2 Delta { get; private set; }
        public float Time { get; private set; }
        public float Speed { get; private set; }

        public int Count { get; private set; }
    }

    public class MultiTouchEventArgs : UsableEventArgs {
        /// <summary>
        /// Chains to the three-argument constructor with a Delta of 0, which the begin and end
        /// events use because they carry no change.
        /// </summary>
        public MultiTouchEventArgs( Vector2 aPosition1, Vector2 aPosition2 ) : this( aPosition1, aPosition2, 0 ) {
        }

        public MultiTouchEventArgs( Vector2 aPosition1, Vector2 aPosition2, float aDelta ) {
            Position1 = aPosition1;
            Position2 = aPosition2;
            Delta = aDelta;
        }

        public Vector2 Position1 { get; private set; }
        public Vector2 Position2 { get; private set; }

        public float Delta { get; private set; }
    }
}
