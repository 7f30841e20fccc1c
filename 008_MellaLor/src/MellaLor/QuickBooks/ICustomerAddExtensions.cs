using System;
using QBFC13Lib;
using MellaLor.QuickBooks.Exceptions;

namespace MellaLor.QuickBooks
{
    public static class ICustomerAddExtensions
    {
        #region Methods
        /// <summary>
        /// provides safe method to set a value for an IQBStringType field. As we encounter these field exceptions, just add them to the .Set method.
        /// </summary>
        /// <param name="custField">IQBStringType field. If null, nothing is set. Any exception while setting is rethrown as MaxLengthExceeded</param>
        /// <param name="field">field description or name</param>
        /// <param name="value">value to set</param>
        public static void SafeSetValue( this IQBStringType custField, string field, string value )
        {
            // A null field is skipped silently, so callers can pass optional request fields
            // without checking them first.
            if ( null == custField )
                return;
            try
            {
                // Every failure from SetValue is reported as MaxLengthExceeded, whatever its real
                // cause, with the field name added to the message.
                custField.SetValue( value );
            }
            catch ( Exception ae )
            {
                throw new MaxLengthExceeded( ae.Message + ": " + field );
            }
        }
        #endregion
    }
}
