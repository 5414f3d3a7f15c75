using System.Globalization;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

namespace BraleLin
{
    //
    // Summary:
    //     BraleLin.IntegerValidationRule inherits the System.Windows.Controls.ValidationRule
    //     class. This class helps validate the data entered in numeric fields
    //     as it limits the input data to integers between the Min and Max properties
    public class IntegerValidationRule : ValidationRule
    {
        //
        // Summary:
        //     The minimum value witch can be entered is represented by the Min property.
        public int Min
        {
            get
            {
                return m_min;
            }
            set
            {
                m_min = value;
            }
        }

        //
        // Summary:
        //     The maximum value witch can be entered is represented by the Max property.
        public int Max
        {
            get
            {
                return m_max;
            }
            set
            {
                m_max = value;
            }
        }

        //
        // Summary:
        //     The Validate(value, cultureInfo) method call validates the data to determine
        //     whether the value is an integer not lesser than the Min property Value and not
        //     greater than the Max property Value.
        //
        // Returns:
        //     An invalid ValidationResult with a message if the input data do not pass the
        //     validation check. Else returns ValidationResult.ValidResult
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var result = 0;

            if (false == int.TryParse((string)value, out result))
            {
                return new ValidationResult(false, StringResources.ToolTip_Invalid_NumberFormat);
            }
            else if (result < m_min || result > m_max)
            {
                return new ValidationResult(false,
                    string.Format(StringResources.ToolTip_OutOfRange_Number, m_min, m_max));
            }
            return ValidationResult.ValidResult;
        }

        private int m_min;
        private int m_max = 2;
    }
}
