using QBFC13Lib;

namespace MellaLor.QuickBooks.Exceptions
{
    #region ObjectNotFound
    /// <summary>
    /// exception for when an object cannot be found
    /// </summary>
    public class ObjectNotFound : QBException
    {
        /// <summary>
        /// Unlike the other exceptions, this one carries no response, so the status message is not
        /// kept.
        /// </summary>
        public ObjectNotFound()
        {
        }
    }
    #endregion
    #region InvalidAddressException
    /// <summary>
    /// exception for all invalid address format issues
    /// </summary>
    public class InvalidAddressException : QBException
    {
        public InvalidAddressException( IResponse response )
            : base( response )
        {
        }
    }
    #endregion
    #region ObjectCannotBeModified
    /// <summary>
    /// exception for when an object cannot be modified
    /// </summary>
    public class ObjectCannotBeModified : QBException
    {
        /// <summary>
        /// Built without the response, like ObjectNotFound, so no status detail is kept.
        /// </summary>
        public ObjectCannotBeModified()
        {
        }
    }
    #endregion
}
