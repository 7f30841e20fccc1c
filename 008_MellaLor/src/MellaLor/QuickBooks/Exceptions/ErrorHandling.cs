/*
 * Turns a failed QuickBooks response into a typed exception. The response's StatusCode is cast to
 * ErrorCodes and matched to an exception class, and any unmatched code falls back to QBException.
 * Every branch throws, so a call to GenerateError never returns normally.
 */
using QBFC13Lib;

namespace MellaLor.QuickBooks.Exceptions
{
    public static class ErrorHandling
    {
        public static void GenerateError( IResponse response )
        {
            switch ( (ErrorCodes) response.StatusCode )
            {
                case ErrorCodes.NameIsNotUnique:
                    {
                        throw new NameExistsException( response );
                    }
                case ErrorCodes.StringTooLong:
                    {
                        throw new MaxLengthExceeded( response );
                    }
                case ErrorCodes.InvalidObjectName:
                    {
                        throw new InvalidCharacter( response );
                    }
                case ErrorCodes.InvalidAddress:
                    {
                        throw new InvalidAddressException( response );
                    }
                // ObjectNotFound and ObjectCannotBeModified are built without the response, so
                // these two exceptions carry none of its status details.
                case ErrorCodes.ObjectNotFound:
                    {
                        throw new ObjectNotFound();
                    }
                case ErrorCodes.ObjectCannotBeModified:
                {
                    throw new ObjectCannotBeModified();
                }
                default:
                    {
                        throw new QBException( response );
                    }
            }
        }
    }
}
