/*
 * Carries a Unity KeyCode through a usable event; the key cannot change after construction.
 */
using UnityEngine;

namespace alsanex.ralleria.utilities.input
{
    public class UIKeyEventArgs : UsableEventArgs
    {
        public readonly KeyCode Key;

        public UIKeyEventArgs(KeyCode aKey)
        {
            Key = aKey;
        }
    }
}
