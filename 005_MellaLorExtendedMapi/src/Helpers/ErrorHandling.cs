/*
 * Defines the provider's own HRESULT codes, raises them as COM exceptions, and turns a code back
 * into a localized message for the user. Each code is mapped to a resource string when the static
 * map is built, so the resource strings must be loadable by then. The map's keys are the unsigned
 * code values widened to long, and callers have to match that form when they look up a message.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MellaLor.ExtendedMapi.Helpers
{
    public static class ErrorHandling
    {
        /// <summary>
        /// Built with a collection initializer, so a code added twice would throw ArgumentException
        /// while the type initializes. A failing resource lookup would surface as a
        /// TypeInitializationException.
        /// </summary>
        private static readonly Dictionary<long, String> ErrorCodeMap = new Dictionary<long, String>
        { 
            { (long) Errors.DeadlineCalcSave,     ProductConnection._resourceStrings.GetResourceByKey("DAV.Calendar.Error.FCDeadlineModify") },
            { (long) Errors.DeadlineCalcDelete,   ProductConnection._resourceStrings.GetResourceByKey("DAV.Calendar.Error.FCDeadlineDelete") },
            { (long) Errors.CreateFCNotAllowed,   ProductConnection._resourceStrings.GetResourceByKey("DAV.Calendar.Error.CreateNotAllowed") },
            { (long) Errors.ReAddFCNotAllowed,    ProductConnection._resourceStrings.GetResourceByKey("DAV.Calendar.Error.ReAddNotAllowed") },
            { (long) Errors.CreateFCNoSubject,    ProductConnection._resourceStrings.GetResourceByKey("DAV.Calendar.Error.NoSubject") },
            { (long) Errors.FCAttachmentNotAllowed, ProductConnection._resourceStrings.GetResourceByKey("DAV.Calendar.Error.InvalidAttachment") },
            { (long) Errors.NullFolder,           ProductConnection._resourceStrings.GetResourceByKey("DAV.Calendar.Error.NullFolderObject") },
            { (long) Errors.NullProperties,       ProductConnection._resourceStrings.GetResourceByKey("DAV.Calendar.Error.NullPropertiesObject") },
            { (long) Errors.DisconnectedCreate,   ProductConnection._resourceStrings.GetResourceByKey("DAV.Calendar.Error.OfflineCreate") },  
            { (long) Errors.DisconnectedUpdate,   ProductConnection._resourceStrings.GetResourceByKey("DAV.Calendar.Error.OfflineModify") },
            { (long) Errors.DisconnectedDelete,   ProductConnection._resourceStrings.GetResourceByKey("DAV.Calendar.Error.OfflineDelete") },
            { (long) Errors.GeneralCreateError,   ProductConnection._resourceStrings.GetResourceByKey("DAV.Calendar.Error.GeneralCreate") },
            { (long) Errors.DownloadAttachment,   ProductConnection._resourceStrings.GetResourceByKey("DAV.Calendar.Error.DownloadAttachment") },
            { (long) Errors.Forbidden,            ProductConnection._resourceStrings.GetResourceByKey("DAV.Calendar.Error.PermissionCreate") },
            { (long) Errors.ForbiddenUpdate,      ProductConnection._resourceStrings.GetResourceByKey("DAV.Calendar.Error.PermissionModify") },
            { (long) Errors.ForbiddenDelete,      ProductConnection._resourceStrings.GetResourceByKey("DAV.Calendar.Error.PermissionDelete") },
            { (long) Errors.TaskEventSave,        ProductConnection._resourceStrings.GetResourceByKey("DAV.Calendar.Error.TaskEventSave") },
            { (long) Errors.TaskEventDelete,      ProductConnection._resourceStrings.GetResourceByKey("DAV.Calendar.Error.TaskEventDelete") }
        };

        /// <summary>
        /// The uint base type lets values with the high bit set be written without casts. A member
        /// needs an entry in ErrorCodeMap to get a message.
        /// </summary>
        public enum Errors : uint
        {
            DeadlineCalcSave      = 0x80040E01,
            DeadlineCalcDelete    = 0x80040E02,
            CreateFCNotAllowed    = 0x80040E03,
            ReAddFCNotAllowed     = 0x80040E04,
            CreateFCNoSubject     = 0x80040E05,
            FCAttachmentNotAllowed = 0x80040E06,
            NullFolder            = 0x80040E07,
            NullProperties        = 0x80040E08,
            DisconnectedCreate    = 0x80040E09,
            DisconnectedUpdate    = 0x80040E10,
            DisconnectedDelete    = 0x80040E11,
            GeneralCreateError    = 0x80040E12,
            DownloadAttachment    = 0x80040E13,
            Forbidden             = 0x80040E14,
            ForbiddenUpdate       = 0x80040E15,
            ForbiddenDelete       = 0x80040E16,
            TaskEventSave         = 0x80040E17,
            TaskEventDelete       = 0x80040E18
        }

        /// <summary>
        /// In the default unchecked context the cast makes the value negative, so 0x80040E01
        /// becomes ErrorCode -2147217919. The exception message is empty, and callers look up the
        /// text with GetErrorMessage.
        /// </summary>
        public static void ThrowComException(Errors error)
        {
            throw new COMException("", (int)error);
        }

        /// <summary>
        /// Keys are non-negative longs, so a negative ErrorCode must pass through uint first. For
        /// example, (long)(uint)-2147217919 is 2147749377, which matches DeadlineCalcSave, while
        /// the plain negative value finds nothing.
        /// </summary>
        public static string GetErrorMessage(long code)
        {
            ErrorCodeMap.TryGetValue(code, out String message);
            // An unknown code leaves message null, and it returns an empty string just as an empty
            // resource does. The resource text marks line breaks with the two characters backslash
            // and n, which are turned into real newlines here.
            return string.IsNullOrEmpty(message) ? "" : message.Replace( @"\n", "\n");
        }
    }
}
