/*
 * Turns a tree item and a set of subscription keys from a WPF multi-binding into display text that
 * reads as subscribed when the item itself or one of its parents counts as subscribed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Collections.Generic;
using JALLATIX.EIVS.CoreService.Extensions;


namespace JALLATIX.CU.DeviceShare.Converter
{
    public class SubscribeStatusTextConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var treeItem = values[0] as Common.ViewModel.TreeItemBase;

            var subscribeSet = values[1] as HashSet<string>;
            // When the second binding value is missing or not a string set, the status shows as
            // empty text.
            if (subscribeSet == null)
            {
                return string.Empty;
            }

            if (ViewModel.DirSubscribeViewModel.IsSubscribed(treeItem, subscribeSet)
                || ViewModel.DirSubscribeViewModel.IsParentSubscribed(treeItem, subscribeSet))
            {
                // Either check passing is enough.
                return "Subscribed".FindResource();
            }
            else
            {
                return "NoSubscribe".FindResource();
            }
        }
		
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			// The converter only works one way, from values to text.
			throw new NotSupportedException();
		}
    }
}
