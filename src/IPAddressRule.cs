/*
 * Binding validation rule that accepts text parsing to an integer from 0 to 255, one IPv4 octet,
 * and otherwise returns one of two fixed messages.
 */
using System;
using System.Windows;
using System.Windows.Controls;
namespace PTX_control
{
    class IPAddressRule : ValidationRule
    {
        private string ERROR002 = "Accept numeric input only.";
        private string ERROR003 = "The value is out of the range.(0 to 255)";
        public override ValidationResult Validate(Object value, System.Globalization.CultureInfo cultureInfo)
        {
            int num=0;
            // A null or non-string value becomes null through the as-cast, and TryParse rejects
            // it, so it gets the numeric-input error.
            if (!int.TryParse(value as string, out num))
            { return new ValidationResult(false, ERROR002); }
            else
            { if (num < 0 || num > 255) { return new ValidationResult(false, ERROR003); } }

            return new ValidationResult(true,null);
        }
    }
}
