/*
 * Combines a HashSet, which decides membership and rejects duplicates, with a List that records
 * the order items came in, so items can be indexed, enumerated and popped in that order. Add,
 * Insert, Remove, RemoveAt, Clear and TryPopLast change the list only when the set accepted or
 * held the item. The lastStoredItem field holds the most recently added or inserted item and is
 * reset to default when that item leaves. Add, Remove, Clear, Count and GetEnumerator hide the
 * HashSet members rather than override them, so calls through a HashSet<TItem> reference reach
 * only the set and do not touch the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO.Compression;
using System.Windows.Documents;
using System.Windows.Controls;

namespace ObbeZa
{
    internal class PseudoOrderedHashSet<TItem> : HashSet<TItem>, IList<TItem>
    {
        private readonly List<TItem> orderedBackupStore;
        private TItem lastStoredItem;
        /// <summary>
        /// Setting a slot swaps the old item for the new one in the set and writes the new one into
        /// the same list position, so the order is kept.
        /// </summary>
        public TItem this[int index]
        {
            get
            {
                return this.orderedBackupStore[index];
            }
            set
            {
                base.Remove(this.orderedBackupStore[index]);
                base.Add(value);
                this.orderedBackupStore[index] = value;
            }
        }

        public PseudoOrderedHashSet() : base()
        {
            this.orderedBackupStore = new List<TItem>();
        }

        public PseudoOrderedHashSet(IEqualityComparer<TItem> comparer) : base(comparer)
        {
            this.orderedBackupStore = new List<TItem>();
        }

        /// <summary>
        /// Distinct with the set's own comparer keeps the first occurrence of each item in input
        /// order, so the input [b, a, b] gives the list [b, a].
        /// </summary>
        public PseudoOrderedHashSet(IEnumerable<TItem> collection) : base(collection)
        {
            this.orderedBackupStore = new List<TItem>(collection.Distinct(this.Comparer));
        }

        public PseudoOrderedHashSet(IEnumerable<TItem> collection, IEqualityComparer<TItem> comparer) : base(
            collection, comparer)
        {
            this.orderedBackupStore = new List<TItem>(collection.Distinct(this.Comparer));
        }

        /// <summary>
        /// The list starts empty here and is filled in OnDeserialization once the base set has been
        /// restored.
        /// </summary>
        protected PseudoOrderedHashSet(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : 
            base(info, context)
        {
            this.orderedBackupStore = new List<TItem>();
        }

        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);
            // The cast makes foreach use the set's enumerator instead of the hiding GetEnumerator,
            // which would read the still-empty list; the rebuilt order is therefore the set's
            // enumeration order.
            foreach (TItem item in (HashSet<TItem>)this)
            {
                this.orderedBackupStore.Add(item);
            }
        }

        public new bool Add(TItem item)
        {
            if (base.Add(item))
            {
                this.orderedBackupStore.Add(item);
                lastStoredItem = item;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Routes ICollection&lt;TItem&gt;.Add to the hiding Add so that both stores are updated;
        /// the bool result is discarded.
        /// </summary>
        void ICollection<TItem>.Add(TItem item)
        {
            this.Add(item);
        }

        public new void Clear()
        {
            base.Clear();
            this.orderedBackupStore.Clear();
            lastStoredItem = default;
        }

        /// <summary>
        /// An index equal to Count appends. An item that the set already holds is ignored without
        /// an exception, and the list is unchanged.
        /// </summary>
        public void Insert(int index, TItem item)
        {
            if (index < 0 || index > this.orderedBackupStore.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            var itemAdded = base.Add(item);
            if (itemAdded)
            {
                if (index == this.orderedBackupStore.Count)
                {
                    this.orderedBackupStore.Add(item);
                }
                else
                {
                    this.orderedBackupStore.Insert(index, item);
                }
                lastStoredItem = item;
            }
        }

        public new bool Remove(TItem item)
        {
            var itemRemoved = base.Remove(item);
            if (itemRemoved)
            {
                // Using this syntax (i.e. not overridden 'RemoveAt') because it cannot reliably be determined
                // what the expected index of the to-be-removed item is.
                // Without explicitly specifying an index we have to assume the item passed is in the list.
                this.orderedBackupStore.RemoveAll(x => this.Comparer.Equals(x, item));
                // The field is cleared, not moved back to an earlier item.
                if (item.Equals(lastStoredItem))
                {
                    lastStoredItem = default;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes from the set first, and shortens the list only if the set actually held the
        /// item.
        /// </summary>
        public void RemoveAt(int index)
        {
            if (index < 0 || index >= this.orderedBackupStore.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            var itemToBeRemoved = this.orderedBackupStore[index];
            var anyItemWasRemoved = base.Remove(itemToBeRemoved);
            if (anyItemWasRemoved)
            {
                this.orderedBackupStore.RemoveAt(index);
                if (itemToBeRemoved.Equals(lastStoredItem))
                {
                    lastStoredItem = default;
                }
            }
        }

        /// <summary>
        /// Pops the last item in list order, which after an Insert can differ from lastStoredItem;
        /// that field is cleared only when it equals the popped item.
        /// </summary>
        public bool TryPopLast(out TItem item)
        {
            item = default;
            if (this.orderedBackupStore.Any())
            {
                item = this.orderedBackupStore.Last();
                this.orderedBackupStore.RemoveAt(this.orderedBackupStore.Count - 1);
                var anyItemWasRemoved = base.Remove(item);
                if (this.Comparer.Equals(item, lastStoredItem))
                {
                    lastStoredItem = default;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true whenever the collection is non-empty, even after lastStoredItem was reset;
        /// after Add a, Add b and Remove b, the result is true with item set to default.
        /// </summary>
        public bool TryPeekLastStored(out TItem item)
        {
            item = lastStoredItem;
            return this.Count > 0;
        }

        /// <summary>
        /// Counted from the list, which also drives the indexer and enumeration.
        /// </summary>
        public new int Count
        {
            get { return this.orderedBackupStore.Count; }
        }

        public new IEnumerator<TItem> GetEnumerator()
        {
            return this.orderedBackupStore.GetEnumerator();
        }

        /// <summary>
        /// Returns a new List, so changes to it do not affect this collection.
        /// </summary>
        public IList<TItem> ToList()
        {
            return this.orderedBackupStore.ToList();
        }

        /// <summary>
        /// Uses the list's default equality, not the comparer given to the set.
        /// </summary>
        public int IndexOf(TItem item)
        {
            return ((IList<TItem>)this.orderedBackupStore).IndexOf(item);
        }
    }
}
