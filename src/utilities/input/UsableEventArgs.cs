/*
 * Event arguments a listener can mark as used; Used starts false and, once Use is called, never
 * goes back.
 */
using System;

namespace alsanex.ralleria.utilities.input
{
    public class UsableEventArgs : EventArgs
    {
        public UsableEventArgs()
        {
            Used = false;
        }

        public bool Used
        {
            get;
            private set;
        }

        public void Use()
        {
            Used = true;
        }
    }
}
