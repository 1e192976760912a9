/*
 * Holds the added and removed item lists of a selection change, as given to the constructor.
 */
using System.Collections;

namespace ZWaveZniffer
{
    public class SelectionArgs
    {
        public IList AddedItems, RemovedItems;

        public SelectionArgs(IList addedItems, IList removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }
    }
}
