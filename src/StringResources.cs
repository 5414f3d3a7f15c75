/*
 * Reads localized strings by key from the application's WPF resources, with one static property
 * per message.
 */
using System;
using System.Windows;

namespace BraleLin
{
    class StringResources
    {
        internal static String ToolTip_Invalid_NumberFormat
        {
            get
            {
                // FindResource searches Application.Current's resource dictionaries on each read
                // and throws ResourceNotFoundException if the key is missing; the cast throws if
                // the resource isn't a string.
                return (String)Application.Current.FindResource( "ToolTip_Invalid_NumberFormat");
            }
        }

        internal static String ToolTip_OutOfRange_Number
        {
            get
            {
                return (String)Application.Current.FindResource("ToolTip_OutOfRange_Number");
            }
        }

        /// <summary>
        /// The remaining properties follow the same pattern: the property name is the resource key,
        /// so renaming one requires renaming the matching key in the resource dictionary.
        /// </summary>
        internal static string Error_NoRegistration
        {
            get
            {
                return (string)Application.Current.FindResource("Error_NoRegistration");
            }
        }

        internal static string Error_NoGPI
        {
            get
            {
                return (string)Application.Current.FindResource("Error_NoGPI");
            }
        }

        internal static string Error_NoBoard
        {
            get
            {
                return (string)Application.Current.FindResource("Error_NoBoard");
            }
        }

        internal static string Error_NoTitleTarget
        {
            get
            {
                return (string)Application.Current.FindResource("Error_NoTitleTarget");
            }
        }

        internal static string Error_NoTitleTargetMgr
        {
            get
            {
                return (string)Application.Current.FindResource("Error_NoTitleTargetMgr");
            }
        }

        internal static string Error_NoTitleTargetName
        {
            get
            {
                return (string)Application.Current.FindResource("Error_NoTitleTargetName");
            }
        }

    }
}
