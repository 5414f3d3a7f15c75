/*
 * Keeps pending pause and stop requests in a linked list sorted by ascending frame, so the
 * earliest request is always first. Additions, removals and clears take a lock on the list.
 */
using System.Collections.Generic;

namespace BraleLin
{
    internal class TitlePluginRegionActionManager
    {
        LinkedList<TitlePluginRegionAction> _actions = new LinkedList<TitlePluginRegionAction>();
        /// <summary>
        /// Returns null when no action is pending.
        /// </summary>
        public TitlePluginRegionAction NextAction
        {
            get { return _actions.First?.Value; }
        }
        /// <summary>
        /// Appends the action when its frame is greater than the last one. Otherwise it goes before
        /// the first entry with an equal or greater frame, so a new action goes ahead of earlier
        /// ones with the same frame. For example, frames 5 and 10 plus a new 10 give 5, the new 10,
        /// then the old 10.
        /// </summary>
        public void AddAction(TitlePluginRegionAction action)
        {
            lock (_actions)
            {
                if (_actions.First == null)
                {
                    _actions.AddFirst(action);
                    return;
                }
                if (_actions.Last.Value.Frame < action.Frame)
                {
                    _actions.AddLast(action);
                    return;
                }

                LinkedListNode<TitlePluginRegionAction> node = _actions.First;
                while (node != null)
                {
                    if (node.Value.Frame >= action.Frame)
                    {
                        _actions.AddBefore(node, action);
                        return;
                    }
                    node = node.Next;
                }
            }
        }
        public void RemoveAction(TitlePluginRegionAction action)
        {
            lock (_actions)
            {
                _actions.Remove(action);
            }
        }
        /// <summary>
        /// Removes every action whose frame is below the given frame. The next node is read before
        /// removal because Remove detaches the current node.
        /// </summary>
        public void RemovePastActions(int frame)
        {
            lock (_actions)
            {
                LinkedListNode<TitlePluginRegionAction> node = _actions.First;
                while (node != null)
                {
                    LinkedListNode<TitlePluginRegionAction> next = node.Next;
                    if (node.Value.Frame < frame)
                    {
                        _actions.Remove(node);
                    }
                    node = next;
                }
            }
        }
        public void Clear()
        {
            lock (_actions)
            {
                _actions.Clear();
            }
        }
    }
}
