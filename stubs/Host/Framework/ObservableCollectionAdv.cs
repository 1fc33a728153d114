// Stand-in for the host client's JALLATIX.CU.Common library: an observable collection with bulk and ordered inserts.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using JALLATIX.EIVS.CoreService.Utils;

namespace JALLATIX.CU.Common.ViewModel
{
    public class ObservableCollectionAdv<T> : ObservableCollection<T>
    {
        public ObservableCollectionAdv()
        {
            Synchronize();
        }

        public ObservableCollectionAdv(IEnumerable<T> items) : base(items)
        {
            Synchronize();
        }

        // The view models change bound collections on worker threads: while a WPF application runs, its views
        // take such changes (the registration is queued on the UI thread, before any later binding).
        private void Synchronize()
        {
            if (WpfHost.IsRunning())
            {
                EnableSynchronization();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnableSynchronization()
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                System.Windows.Data.BindingOperations.EnableCollectionSynchronization(this, new object())));
        }

        // notify: one Add event per item; otherwise the items are added quietly and one Reset follows.
        public void AddRange(IEnumerable<T> items, bool notify = true)
        {
            if (notify)
            {
                foreach (T item in items.ToList())
                {
                    Add(item);
                }
                return;
            }
            foreach (T item in items.ToList())
            {
                Items.Add(item);
            }
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void RemoveList(IEnumerable<T> items)
        {
            foreach (T item in items.ToList())
            {
                Remove(item);
            }
        }

        public void AddRangeByOrder(IEnumerable<T> items, Func<T, T, int> comparer)
        {
            foreach (T item in items.ToList())
            {
                InsertByOrder(comparer, item, false);
            }
        }

        // Inserts before the first item that sorts after it; clone: the position is searched on a copy of the list.
        public void InsertByOrder(Func<T, T, int> comparer, T item, bool clone)
        {
            IList<T> list = clone ? this.ToList() : (IList<T>)this;
            int index = 0;
            while (index < list.Count && comparer(list[index], item) <= 0)
            {
                index++;
            }
            Insert(index, item);
        }
    }
}
