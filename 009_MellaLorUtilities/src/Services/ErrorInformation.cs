/*
 * Holds a service error code with an internal message and turns the code into user-facing text.
 * ExternalMessage looks up a resource string named after the enum member and falls back to
 * InternalMessage when that string is missing or empty. Each public constructor also logs a
 * warning, attaching a private exception type that carries the message and a stack trace without
 * being thrown.
 */
using System;
using System.Resources;

namespace MellaLor.Utilities.Services
{
	public class ErrorInformation
	{
		public enum ErrorTypes
		{
			// Generic
			Unknown = -1,
			InternalServerError = 7,
			ValidationError = 8,

			// Validation & Internal error
			FileTypeNotAllowed = 1,
			FileLengthZero = 2,
			FileTooLarge = 3,
			FileNameTooLong = 4,
			NoProvider = 5,
			OverridableConflict = 6,

			// Status
			Unauthorized = 401,
			Forbidden = 403,
			FileNotFoundError = 404,

			// Further failures reported by the agent
			Unexpected = 9,
			Unhandled = 10,
			Unspecified = 11,
			NotSet = 12,
			GeneralError = 13,
			GeneralServiceFault = 14,
			PAClientException = 15,
			ADCValidationFailed = 16,
			InvalidCredentialsError = 17,
			NoAuthentication = 18,
			ContactUploadForbidden = 19,
			ContactOverridableConflict = 20,
			ContactDuplicate = 21,
			ContactUploadFail = 22,
			FailureUpdatingTimersInDocumentManagementSystem = 23,

			// Other spellings used by callers
			UnExpected = Unexpected,
			General = GeneralError,
			InternalError = InternalServerError,
			INTERNAL_SERVER_ERROR = InternalServerError,
			NotAuthorized = Unauthorized,
			NotFound = FileNotFoundError,
			NoregistratedProviders = NoProvider
		}

		[NonSerialized]
		private static readonly ResourceManager ResourceManager = new ResourceManager("MellaLor.Utilities.Services.ServiceErrorMessages", System.Reflection.Assembly.GetExecutingAssembly());

		public ErrorTypes Code { get; set; }
		public string InternalMessage { get; set; }
		public string ExternalMessage
		{
			get
			{
				string message = ResourceManager.GetString(Code.ToString());
				if (!string.IsNullOrEmpty(message))
				{
					return message;
				}
				return InternalMessage;
			}
		}

		private ErrorInformation()
		{
			Code = ErrorTypes.Unknown;
		}

		public ErrorInformation(ErrorTypes code, string internalMessage = "")
		{
			Code = code;
			InternalMessage = internalMessage;
			Context.Current.Logger.Warn(string.Format("ErrorInformation code {0}", code), new ErrorInformationException(internalMessage));
		}

		public ErrorInformation(Exception exception)
		{
			string message = exception != null ? exception.Message : string.Empty;
			string stackTrace = exception != null ? exception.StackTrace : string.Empty;

			Code = ErrorTypes.InternalServerError;
			InternalMessage = message;
			// A null exception is accepted: message and stack trace become empty, and the empty
			// stack trace is later replaced by the stack at the moment the log reads it.
			Context.Current.Logger.Warn(message, new ErrorInformationException(message, stackTrace));
		}

		private class ErrorInformationException : Exception
		{
			private readonly string _message;
			private string _stackTrace;

			public ErrorInformationException(string message = null, string stackTrace = null)
			{
				_message = message;
				_stackTrace = stackTrace;
			}

			/// <summary>
			/// An exception that is never thrown has no stack trace of its own, so the current
			/// stack is captured on first read and kept; a failure there is logged and leaves an
			/// empty string.
			/// </summary>
			public override string StackTrace
			{
				get
				{
					try
					{
						if (string.IsNullOrEmpty(_stackTrace))
						{
							_stackTrace = Environment.StackTrace;	
						}
					}
					catch (Exception ex)
					{
						Context.Current.Logger.Error("ErrorInformation: Unable to retrieve StackTrace.", ex);
						_stackTrace = string.Empty;
					}
					return _stackTrace;
				}
			}

			public override string Message
			{
				get { return _message ?? string.Empty; }
			}
		}
	}

}
