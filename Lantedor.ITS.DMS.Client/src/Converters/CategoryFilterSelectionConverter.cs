/*
 * Turns a category name and a list of category filter view models into a boolean for a
 * multi-binding. The result is true when no filter matches the category or the matching filter is
 * not active, and any failure leaves the target unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Lantedor.ITS.DMS.Client.ConfigPages.ViewModel;

namespace Lantedor.ITS.DMS.Client.Converters
{
    public class CategoryFilterSelectionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 2)
            {
                return Binding.DoNothing;
            }

            try
            {
                var categoryName = values[0].ToString();
                var categories = (List<CategoryFilterViewModel>)values[1];

                // Case is ignored by lowering both sides; with no match, ?.IsActive gives null,
                // which is not true, so an unknown category yields true.
                return categories.FirstOrDefault(f => f.Category.ToLowerInvariant().Equals(categoryName.ToLowerInvariant()))?.IsActive != true;
            }
            catch (Exception )
            {
                return Binding.DoNothing;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[0];
        }
    }
}
