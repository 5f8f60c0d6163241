/*
 * Dispatches an event to listeners in priority order and stops as soon as a listener marks the
 * arguments as used. Listeners live in a copy-on-write pair of lists. Invoke iterates
 * _InvocationList, and any Add or Remove made during a dispatch edits a copy in _MutableList,
 * which the next Invoke adopts. Add, Remove and Invoke lock on the instance, so other threads wait
 * for a running dispatch, while listeners on the same thread can still change the list
 * re-entrantly.
 */
using System;
using System.Collections.Generic;

namespace alsanex.ralleria.utilities.input
{
    public class OrderedEventHandler<TArgs> where TArgs : UsableEventArgs
    {
        /// <summary>
        /// _MutableList is null only while a dispatch runs with no pending edit; between dispatches
        /// it is the same list as _InvocationList unless a copy is waiting to be adopted.
        /// </summary>
        private List<InvocationListItem> _InvocationList;
        private List<InvocationListItem> _MutableList;
        private int _InvokeDepth;

        public OrderedEventHandler()
        {
            _MutableList = _InvocationList = new List<InvocationListItem>();
        }

        public void Add(Action<Object, TArgs> aListener)
        {
            lock (this)
            {
                if (_MutableList == null)
                {
                    _MutableList = new List<InvocationListItem>(_InvocationList);
                }
                // Goes before the listeners of its own priority, so the newest of them (the view
                // now on screen) is asked first.
                _MutableList.Insert(InvocationListItem.IndexFor(_MutableList, 0), new InvocationListItem(aListener));
            }
        }

        public void Add(Action<Object, TArgs> aListener, int aPriority)
        {
            lock (this)
            {
                if (_MutableList == null)
                {
                    _MutableList = new List<InvocationListItem>(_InvocationList);
                }
                // Example: with priorities 5, 0, 0, -3, adding priority 0 finds index 1 and lands
                // ahead of both existing 0s; priority -5 finds no slot and is appended.
                _MutableList.Insert(InvocationListItem.IndexFor(_MutableList, aPriority), new InvocationListItem(aListener, aPriority));
            }
        }

        public void Remove(Action<Object, TArgs> aListener)
        {
            lock (this)
            {
                if (_MutableList == null)
                {
                    _MutableList = new List<InvocationListItem>(_InvocationList);
                }
                // Delegate equality matches the same method on the same target; only the match
                // nearest the end of the list is removed, and an unknown listener is ignored.
                int theIndex = _MutableList.FindLastIndex(delegate(InvocationListItem theItem)
                {
                    return theItem.Listener == aListener;
                });
                if (theIndex > -1)
                {
                    _MutableList.RemoveAt(theIndex);
                }
            }
        }

        public void Invoke(Object aCaller, TArgs aArgs)
        {
            lock (this)
            {
                if (_MutableList != null)
                {
                    // Adopting the pending copy here makes edits done during an earlier dispatch
                    // take effect from this call on.
                    _InvocationList = _MutableList;
                    _MutableList = null;
                }
                List<InvocationListItem> theList = _InvocationList;
                _InvokeDepth++;
                try
                {
                    // The count is fixed at the start, and the loop ends once a listener calls
                    // Use, so lower-priority listeners never see a used event.
                    for (int i = 0, c = theList.Count; i < c && !aArgs.Used; i++)
                    {
                        theList[i].Listener(aCaller, aArgs);
                    }
                }
                finally
                {
                    _InvokeDepth--;
                    // Only the outermost dispatch restores sharing, and only when no edit made a
                    // copy; a pending copy stays for the next Invoke.
                    if (_MutableList == null && _InvokeDepth == 0)
                    {
                        _MutableList = _InvocationList;
                    }
                }
            }
        }

        /// <summary>
        /// Both operators change the handler in place and return it, so "handler += listener" keeps
        /// the same instance; a null handler throws.
        /// </summary>
        public static OrderedEventHandler<TArgs> operator +(OrderedEventHandler<TArgs> aHandler, Action<Object, TArgs> aListener)
        {
            aHandler.Add(aListener);
            return aHandler;
        }

        public static OrderedEventHandler<TArgs> operator -(OrderedEventHandler<TArgs> aHandler, Action<Object, TArgs> aListener)
        {
            aHandler.Remove(aListener);
            return aHandler;
        }

        private class InvocationListItem
        {
            public int Priority;
            public Action<Object, TArgs> Listener;

            public InvocationListItem(Action<Object, TArgs> aListener, int aPriority = 0)
            {
                Listener = aListener;
                Priority = aPriority;
            }

            /// <summary>
            /// Where a new listener of that priority goes: before the first with no higher
            /// priority. Priority 5 runs before 0, and 0 before -3.
            /// </summary>
            public static int IndexFor(List<InvocationListItem> aList, int aPriority)
            {
                int theIndex = aList.FindIndex(theItem => theItem.Priority <= aPriority);
                return theIndex < 0 ? aList.Count : theIndex;
            }
        }
    }
}
