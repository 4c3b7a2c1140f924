/*
 * Keeps an observable collection subscribed to the PropertyChanged event of each item it holds,
 * and re-raises each such event as ItemPropertyChanged with the changed item as sender. Every path
 * that adds an item (the constructors, AddRange, Add, Insert and replacement) subscribes through
 * AddWrap. Every path that removes an item unsubscribes through RemoveWrap before the base list
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Talritix.Common.Basic
{
   public class SafeObservableCollection<T> : ObservableCollection<T>, IDisposable where T : INotifyPropertyChanged
   {  public SafeObservableCollection() { }
      public SafeObservableCollection(IEnumerable<T>   items) { AddRange(items); }
      public SafeObservableCollection(List<T>          items) { AddRange(items); }

      public event PropertyChangedEventHandler ItemPropertyChanged;

      /// <summary>
      /// Created on the first add and reused for every += and -=, so unsubscribing removes the same
      /// delegate that was added.
      /// </summary>
      private PropertyChangedEventHandler _handler;

      /// <summary>
      /// Unsubscribes all items, then clears the inner list directly. This bypasses ClearItems and
      /// raises no CollectionChanged event.
      /// </summary>
      public void Dispose()
      {  foreach (var item in Items) RemoveWrap(item, "Dispose");
         Items.Clear();
      }

      public void AddRange(IEnumerable<T> items)
      {  foreach (var item in items) Add(item);
      }

      protected override void ClearItems()
      {  foreach (T item in Items) RemoveWrap(item, nameof(ClearItems));
         base.ClearItems();
      }

      protected override void InsertItem(int index, T item)
      {  base.InsertItem(index, AddWrap(item, nameof(InsertItem)));
      }

      protected override void RemoveItem(int index)
      {  RemoveWrap(Items[index], nameof(RemoveItem));
         base.RemoveItem(index);
      }

      protected override void SetItem(int index, T item)
      {  RemoveWrap(Items[index], nameof(SetItem));
         base.SetItem(index, AddWrap(item, nameof(SetItem)));
      }

      private T AddWrap(T item, string caller)
      {  if (_handler == null) _handler = TrapItem_PropertyChanged;
         item.PropertyChanged += _handler;
         return item;
      }

      private T RemoveWrap(T item, string caller)
      {  item.PropertyChanged -= _handler;
         return item;
      }

      void TrapItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {  ItemPropertyChanged?.Invoke(sender, e);
      }
   }
}
