/*
 * Usable event arguments carrying a new size as a Vector2, set once in the constructor and
 * read-only afterwards.
 */
using UnityEngine;

namespace alsanex.ralleria.utilities.input
{
    public class UIResizeEventArgs : UsableEventArgs
    {
        public Vector2 NewSize
        {
            get;
            private set;
        }

        public UIResizeEventArgs(Vector2 aNewSize)
        {
            NewSize = aNewSize;
        }
    }
}
