/*
 * Event data for repository changes; it carries the affected item and rejects a null one.
 */
using System;

namespace BraleLin.Models
{
    internal class RepositoryChangedEventArgs<T> : EventArgs
    {
        public RepositoryChangedEventArgs(T data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            Data = data;
        }

        public T Data { get; private set; }
    }
}
