/*
 * Common contract for a disposable item wrapper that reads, adds, removes and lists named user
 * properties. ReSetCustomProperties takes a whole set of names as a string array.
 */
using MellaLor.Outlook2007.BusinessLogic.Enumerations;
using System;
using System.Collections.Generic;

namespace MellaLor.Outlook2007.BusinessLogic.Interfaces
{
    public interface IBaseItem : IDisposable
    {
        string GetAnyUserProperty(string name);

        void RemoveUserProperty(string name);

        void ReSetCustomProperties(string[] sProperties);

        void AddUserProperty(object propertyValue, UserPropertyType propertyType, string propertyName);

        List<string> GetCustomProperties();
    }
}
