/*
 * An observable collection that also reports a change when any item's own property changes. Its
 * CollectionChanged handler subscribes to PropertyChanged on each added item and unsubscribes from
 * each removed one. An item's property change is raised again as a Replace of that item with
 * itself at its index, so bound views refresh that entry.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace RG.ControlIO.CommonClasses
{
    public sealed class ItemChangeObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        public ItemChangeObservableCollection()
        {
            this.CollectionChanged += ItemChangeObservableCollection_CollectionChanged;
        }


        private void ItemChangeObservableCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)            
                foreach (INotifyPropertyChanged item in e.NewItems)
                {
                    item.PropertyChanged += this.ItemPropertyChanged;
                }
            if (e.OldItems != null)
                foreach (INotifyPropertyChanged item in e.OldItems)
                {
                    item.PropertyChanged -= this.ItemPropertyChanged;
                }

        }

        /// <summary>
        /// Clear raises Reset with no old items, so the cleared items are unhooked here first.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (INotifyPropertyChanged item in this)
            {
                item.PropertyChanged -= this.ItemPropertyChanged;
            }
            base.ClearItems();
        }

        private void ItemPropertyChanged (object sender, PropertyChangedEventArgs e)
        {
            // IndexOf returns the first position. An item stored twice is reported only at its
            // first index, once for each of its subscriptions.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, sender, sender, this.IndexOf((T)sender)));
        }
    }
}
