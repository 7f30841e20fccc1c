/*
 * Builds localized user-facing message strings: each member looks up a fixed key through
 * ResourceMessagesManager and, where the text has placeholders, fills them with string.Format.
 * SupportParagragh and ProductNames are built from PaProducts lists on first read and then cached
 * in static fields, so later changes to those lists are not picked up. CannotRetrieveProduct is a
 * fixed English string that does not come from the resources.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.Registry;

namespace MellaLor.Utilities.UI
{
	public class UserMessages
	{
		[ExcludeFromCodeCoverage]
		public static string FileDownloadError(string filename)
		{
			// The translated text is expected to hold a {0} placeholder for the file name; a
			// missing placeholder drops the name, while a higher index such as {1} makes
			// string.Format throw.
			return string.Format(ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.DownloadError"), filename);
		}
		
		[ExcludeFromCodeCoverage]
		public static string FileNotFoundError()
		{
			return ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.FileNotFoundError");
		}

		[ExcludeFromCodeCoverage]
		public static string GenericError()
		{
			return ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.RequestError");
		}

		[ExcludeFromCodeCoverage]
		public static string FileDownloadFileNotFound(string filename, string productName)
		{
			// Placeholders: {0} is the file name, {1} the product name.
			return string.Format(ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.RequestAndRemovalError"), filename, productName);
		}

		[ExcludeFromCodeCoverage]
		public static string FileUploadError()
		{
			return ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.UploadError");
		}

		[ExcludeFromCodeCoverage]
		public static string FileUploadFileNotFoundError(string filename)
		{
			return string.Format(ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.UnableToLocateFileError"), filename);
		}

		[ExcludeFromCodeCoverage]
		public static string InvalidFileSystemCharacters(char[] invalidChars)
		{
			// Control characters are dropped because they cannot be shown; example: '<', '>' and
			// '\0' produce "< >".
			var charsToDisplay = invalidChars.Where(c => !char.IsControl(c)).ToArray();
			return string.Format(ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.InvalidCharError"), string.Join(" ", charsToDisplay));
		}

		[ExcludeFromCodeCoverage]
		public static string ActionNotSupportedCaption()
		{
			return ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.ActionNotSupportedError");
		}

		[ExcludeFromCodeCoverage]
		public static string FeatureNotSupportedOrImplemented()
		{
			return ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.FeatureNotImplementedError");
		}

		[ExcludeFromCodeCoverage]
		public static string StubFileCorruptError()
		{
			return ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.StubFileError");
		}

		[ExcludeFromCodeCoverage]
		public static string FileInReadonlyFolder()
		{
			return ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.ReadOnlyError");
		}

		private static string _supportParagraph;
		[ExcludeFromCodeCoverage]
		public static string SupportParagragh
		{
			get
			{
				// Null means not yet built; an empty product list yields an empty string, which is
				// cached like any other result.
				if (_supportParagraph == null)
				{
					var builder = new StringBuilder();
					// Each line comes from the TechNumber template, with {0} the display name
					// minus a fixed prefix and {1} the support phone number; all known products
					// are listed, not only installed ones.
					PaProducts.GetProducts().Values.ToList().ForEach(product =>
					builder.AppendLine(string.Format(
						ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.TechNumber"),
						product.DisplayName.Replace("Minerex Calleria ", ""), product.SupportPhoneNumber))
					);
					_supportParagraph = builder.ToString();
				}
				return _supportParagraph;
			}
		}

		private static string _productNames;
		[ExcludeFromCodeCoverage]
		public static string ProductNames
		{
			get
			{
				if (_productNames == null)
				{
					var builder = new StringBuilder();
					PaProducts.GetInstalledProducts().Values.ToList().ForEach(product =>
						builder.Append(product.DisplayName.Replace("Minerex Calleria ", "") + ", ")
					);
					var p = builder.ToString();
					// Only installed products are listed. Names are joined with ", " and the
					// trailing separator is cut, so "A, B, " becomes "A, B"; with no installed
					// products the result is empty.
					_productNames = p.Length >= 2 ? p.Remove(p.Length - 2) : p;
				}
				return _productNames;
			}
		}

		[ExcludeFromCodeCoverage]
		public static string OutlookOutOfMemory(string productName)
		{
			// Returns the folder-cannot-be-added text, with {0} filled by the product name.
			return string.Format(ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.FolderCantBeAddedError"), productName);
		}
		
		[ExcludeFromCodeCoverage]
		public static string CalendarLockTokenError()
		{
			return ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.NoLockTokenError");
		}

		[ExcludeFromCodeCoverage]
		public static string CalendarUploadError()
		{
			return ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.CreateCalItemError");
		}

		[ExcludeFromCodeCoverage]
		public static string CalendarGetError()
		{
			return ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.GetCalItemsError");
		}

		[ExcludeFromCodeCoverage]
		public static string PermissionError(FileAction fileAction, bool isPlural)
		{
			// The unknown-action text is the default, kept for any FileAction other than Copy,
			// Move and Upload.
			var actionText = ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.PermissionsErrorPlaceholderActionUnknown");
			switch (fileAction)
			{
				case FileAction.Copy:
					actionText = ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.PermissionsErrorPlaceholderActionCopy");
					break;
				case FileAction.Move:
					actionText = ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.PermissionsErrorPlaceholderActionMove");
					break;
				case FileAction.Upload:
					actionText = ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.PermissionsErrorPlaceholderActionUpload");
					break;
			}

			var pluralityTranslationKey = isPlural
				? "DAV.Utilities.UserMessages.PermissionsErrorPlaceholderPluralityPhraseMultiple"
				: "DAV.Utilities.UserMessages.PermissionsErrorPlaceholderPluralityPhraseSingular";
			var pluralityValue = ResourceMessagesManager.Instance().GetResourceTranslation(pluralityTranslationKey);

			// The template receives the action text as {0}, the singular or plural phrase as {1}
			// and a line break as {2}, so the break falls wherever the template places {2}.
			return string.Format(ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.PermissionsError"), actionText, pluralityValue, System.Environment.NewLine);
		}

		[ExcludeFromCodeCoverage]
		public static string CannotCopyOrMoveFileToItselfError(bool isPlural)
		{
			// Only the key changes with plurality; this message takes no arguments.
			var locationTranslationKey = isPlural
				? "DAV.Utilities.UserMessages.SameLocationErrorMultiple"
				: "DAV.Utilities.UserMessages.SameLocationErrorSingle";

			return ResourceMessagesManager.Instance().GetResourceTranslation(locationTranslationKey);
		}

	    [ExcludeFromCodeCoverage]
        public static string LargeNumberWarning(string itemTypes, string productName)
        {
            // Placeholders: {0} is the item types text, {1} the product name.
            return string.Format(ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.LargeRequest"), itemTypes, productName);
        }

        [ExcludeFromCodeCoverage]
		public static string FileVersionError()
		{
			return ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.VersionConflictError");
		}

		[ExcludeFromCodeCoverage]
		public static string FileTypeCahngeNotAllowed()
		{
			return ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.ChangingFileTypesError");
		}

		[ExcludeFromCodeCoverage]
		public static string FailedValidation()
		{
			return ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.ValidationFailedError");
		}

		[ExcludeFromCodeCoverage]
		public static string CannotOpenBrowserPage
		{
			// These properties look the text up again on every read instead of caching it, unlike
			// SupportParagragh and ProductNames.
			get
			{
				return ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.OpeningBrowserPageError");
			}
		}

		[ExcludeFromCodeCoverage]
		public static string FileExistsInfoMessage
		{
			get
			{
				return ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.DuplicateFileError");
            }
		}

		[ExcludeFromCodeCoverage]
		public static string FolderCopyMoveNotAllowed
		{
			get
			{
				return ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.FolderCopyMoveNotAllowed");
			}
		}

		[ExcludeFromCodeCoverage]
		public static string FileAlreadyInQueue
		{
			get
			{
				return ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.UserMessages.FileAlreadyInQueue");
			}
		}

		[ExcludeFromCodeCoverage]
		public static string CannotRetrieveProduct
		{
			// Not translated: this returns the same fixed English text whatever the language.
			get { return "Could not retrieve Product."; }
		}
	}
}
