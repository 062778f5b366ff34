/*
 * Accepts "a.b.c.d" or "a.b.c.d:port" as a server address and rejects host names. Every failure
 * arrives as a FormatException or an OverflowException, and the catch turns it into an invalid
 * result carrying the message.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace S4Launcher.Validation
{
    internal class AddressValidation : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            try
            {
                if (value is string str)
                {
                    // IPv6 unsupported due to CLR limitation.
                    var parts = str.Split(':', 2);
                    // IPv4 address part.
                    var fragments = parts[0].Split('.');
                    if (fragments.Length != 4)
                    {
                        throw new FormatException("An invalid IP address was specified.");
                    }
                    for (var i = 0; i < 4; i++)
                    {
                        var octet = int.Parse(fragments[i]);
                        if (octet < 0 || octet > 255)
                        {
                            throw new FormatException("An invalid IP address was specified.");
                        }
                    }
                    // We also accept port.
                    if (parts.Length == 2)
                    {
                        var port = int.Parse(parts[1]);
                        if (port < 0 || port > 65535)
                        {
                            throw new FormatException("An invalid port was specified.");
                        }
                    }
                    return new ValidationResult(true, "");
                }
                else
                {
                    throw new FormatException("Internal error, address validation expected a string value, got " + value.GetType().Name);
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                return new ValidationResult(false, ex.Message);
            }
        }
    }
}
