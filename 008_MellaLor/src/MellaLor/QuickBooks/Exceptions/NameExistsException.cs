/*
 * Marks a QuickBooks response as a name conflict, handing the response unchanged to the base
 * exception.
 */
using log4net;
using Newtonsoft.Json;
using MellaLor.QuickBooks.Models;
using QBFC13Lib;
using System.Diagnostics.CodeAnalysis;

namespace MellaLor.QuickBooks.Exceptions
{
    [ExcludeFromCodeCoverage]
    public class NameExistsException : QBException
    {
        public NameExistsException(IResponse response)
            : base(response)
        {
            
        }
    }
}
