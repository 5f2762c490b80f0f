/*
 * WPF value converters for the unit test results view. Four of them take a group of assertions,
 * count how many report Pass, and turn that count into a symbol, a bool, a brush or the count
 * itself. Two turn a single bool into a brush or a symbol. Each class exposes a static instance
 * and a static one-argument Convert that forwards to the interface method, and none supports
 * ConvertBack.
 */
using RalveZo.RevitTestKit.Assertions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;

namespace RalveZo.RevitTestKit.ValueConverters
{
    [ValueConversion(typeof(IEnumerable<object>), typeof(string))]
    public class AssertionGroupToSymbolConverter : IValueConverter
    {
        /// <summary>
        /// Shared instance used by the static Convert helper, so code can convert without a XAML
        /// resource.
        /// </summary>
        public static AssertionGroupToSymbolConverter instance = new AssertionGroupToSymbolConverter();

        public static object Convert(object value)
        {
            return instance.Convert(value, typeof(bool), null, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// An empty group counts zero passes out of zero items, so it shows the check mark. A group
        /// of 3 with 2 passing shows the cross.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;
            // Count() walks the sequence again after the loop, so the comparison assumes both
            // passes see the same items.
            IEnumerable<object> assertions = (IEnumerable<object>)value;

            int trueC = 0;
            foreach (object item in assertions)
            {
                var assertion = item as IAssertion;
                if (assertion.Pass)
                {
                    trueC++;
                }
            }

            return trueC == assertions.Count() ? "✔️" : "❌";

        }

        /// <summary>
        /// Throws because these converters are one-way; a two-way binding that uses them fails when
        /// it writes back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(IEnumerable<object>), typeof(bool))]
    public class AssertionGroupToBoolPass : IValueConverter
    {
        public static AssertionGroupToBoolPass instance = new AssertionGroupToBoolPass();

        public static object Convert(object value)
        {
            return instance.Convert(value, typeof(bool), null, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns false when every assertion passes and true when at least one does not. An empty
        /// group gives false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;
            IEnumerable<object> assertions = (IEnumerable<object>)value;

            int trueC = 0;
            foreach (object item in assertions)
            {
                var assertion = item as IAssertion;
                if (assertion.Pass)
                {
                    trueC++;
                }
            }

            return trueC == assertions.Count() ? false : true;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(IEnumerable<object>), typeof(SolidColorBrush))]
    public class AssertionGroupToBrushConverter : IValueConverter
    {
        public static AssertionGroupToBrushConverter instance = new AssertionGroupToBrushConverter();

        public static object Convert(object value)
        {
            return instance.Convert(value, typeof(SolidColorBrush), null, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Builds a new brush on each call: green when all assertions pass, which includes an empty
        /// group, and red otherwise.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;
            IEnumerable<object> assertions = (IEnumerable<object>)value;

            int trueC = 0;
            foreach (object item in assertions)
            {
                var assertion = item as IAssertion;
                if (assertion.Pass)
                {
                    trueC++;
                }
            }

            SolidColorBrush brush = new SolidColorBrush(trueC == assertions.Count() ? Colors.Green : Colors.Red);

            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(IEnumerable<object>), typeof(int))]
    public class AssertionsToPassedCountConverter : IValueConverter
    {
        public static AssertionsToPassedCountConverter instance = new AssertionsToPassedCountConverter();

        public static object Convert(object value)
        {
            return instance.Convert(value, typeof(int), null, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns the number of passing entries, not the group size; 5 entries with 4 passing give
        /// 4.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;
            IEnumerable<object> assertions = (IEnumerable<object>)value;

            int trueC = 0;
            foreach(object item in assertions)
            {
                var assertion = item as IAssertion;
                if(assertion.Pass)
                {
                    trueC++;
                }
            }

            return trueC;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(bool), typeof(SolidColorBrush))]
    public class BoolToBrushConverter : IValueConverter
    {
        public static BoolToBrushConverter instance = new BoolToBrushConverter();

        public static object Convert(object value)
        {
            return instance.Convert(value, typeof(SolidColorBrush), null, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Null maps to the shared transparent brush rather than red, so an unset value shows no
        /// colour. Any non-null value must be a bool for the unboxing cast to succeed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return Brushes.Transparent;

            bool theValue = (bool)value;

            var brush = new SolidColorBrush(theValue ? Colors.Green : Colors.Red);


            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    [ValueConversion(typeof(bool), typeof(string))]
    public class BoolToSymbolConverter : IValueConverter
    {
        public static BoolToSymbolConverter instance = new BoolToSymbolConverter();

        public static object Convert(object value)
        {
            return instance.Convert(value, typeof(string), null, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Null gives an empty symbol.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return "";

            // True gives the check mark and false the cross, matching the group symbol converter.
            bool theValue = (bool)value;

            string theText = "";

            if(theValue == true)
            {
                theText = "✔️";
            }
            else
            {
                theText = "❌";
            }


            return theText;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
