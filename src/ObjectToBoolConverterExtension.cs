/*
 * Converts any binding value to a bool for one-way use: null and the empty string become false,
 * and everything else becomes true, including whitespace strings and zero. Converting back is
 * refused.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace BraleLin
{
    [ValueConversion(typeof(object), typeof(bool))]
    public class ObjectToBoolConverterExtension : MarkupExtension, IValueConverter
    {
        public ObjectToBoolConverterExtension()
        {
        }
        
        /// <summary>
        /// Returning itself lets XAML use the converter inline as a markup extension, without
        /// declaring it as a resource.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return false;
                
            String strValue = value as String;
            if (strValue != null && strValue.Length == 0)
                return false;

            return true;
        }

        public Object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
