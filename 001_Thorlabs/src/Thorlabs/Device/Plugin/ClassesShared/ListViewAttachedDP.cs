/*
 * Provides an attached Boolean property that keeps a ListView scrolled to its newest item. Setting
 * it true subscribes a handler to CollectionChanged on the list's source collection. After each
 * change, that handler makes the last item current and scrolls it into view. The static dictionary
 * keeps that handler per ListView, so setting the property false can unsubscribe the same delegate
 * and forget the view.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Thorlabs.Device.Plugin.ClassesShared
{
    public class ListViewAttachedDP
    {
        public static readonly DependencyProperty AlwaysScrollToEndProperty =
            DependencyProperty.RegisterAttached("AlwaysScrollToEnd", typeof(Boolean), typeof(ListViewAttachedDP),
            new PropertyMetadata(false, AlwaysScrollToEndChanged));

        // The handler subscribed for each ListView, so that turning the property off removes it.
        private static readonly Dictionary<ListView, NotifyCollectionChangedEventHandler> _handlers = new Dictionary<ListView, NotifyCollectionChangedEventHandler>();

        public static Boolean GetAlwaysScrollToEnd(DependencyObject obj)
        {
            return (Boolean)obj.GetValue(AlwaysScrollToEndProperty);
        }

        public static void SetAlwaysScrollToEnd(DependencyObject obj, Boolean value)
        {
            obj.SetValue(AlwaysScrollToEndProperty, value);
        }

        private static void AlwaysScrollToEndChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            var lv = sender as ListView;
            var listViewItems = lv.Items;
            // A fresh closure is built on every change of the property, but it is only used when
            // enabling. It reads the item count at event time, so with items at indexes 0 to 4 it
            // selects and scrolls to index 4. On an empty list it does nothing.
            var notifyCollectionChangedEventHandler = new NotifyCollectionChangedEventHandler((s1, e1) =>
            {
                if (lv.Items.Count > 0)
                {
                    var lastItem = lv.Items[lv.Items.Count - 1];
                    listViewItems.MoveCurrentTo(lastItem);
                    lv.ScrollIntoView(lastItem);
                }

            });

            if ((bool)e.NewValue)
            {
                _handlers[lv] = notifyCollectionChangedEventHandler;
                (listViewItems.SourceCollection as INotifyCollectionChanged).CollectionChanged += notifyCollectionChangedEventHandler;
            }
            else
            {
                (listViewItems.SourceCollection as INotifyCollectionChanged).CollectionChanged -= _handlers[lv];
                // Removing the entry drops the dictionary's reference to the ListView once
                // auto-scrolling is turned off.
                _handlers.Remove(lv);
            }
        }
    }
}
