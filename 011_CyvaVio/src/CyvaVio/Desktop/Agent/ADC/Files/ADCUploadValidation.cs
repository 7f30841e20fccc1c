using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using MellaLor.JabberAgentService.ADC;
using static MellaLor.JabberAgentService.ADC.ADCProductConnection;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Files;

namespace CyvaVio.Desktop.Agent.ADC.Files
{
	/// <summary>
	/// Handles File Validation Request For ADC
	/// </summary>
	public class ADCUploadValidation
	{
		/// <summary>
		/// Starts the validation.
		/// </summary>
		/// <param name="filenameUri">The filename URI.</param>
		/// <param name="fileSource">The file source.</param>
		/// <param name="filesize">The filesize.</param>
		/// <param name="fileAction">The file action.</param>
		/// <param name="callFactory">The call factory.</param>
		/// <param name="duplicateOption">The duplicate option.</param>
		/// <param name="keepAnnotations">The keep annotations.</param>
		/// <param name="sourceUrl">The source URL.</param>
		/// <returns></returns>
		public static Deferred<bool> StartValidation(string filenameUri, string fileSource, long filesize, FileAction fileAction, DuplicacteFileOption duplicateOption, KeepAnnotationsType keepAnnotations, WebServiceCallFactory callFactory, string sourceUrl = "")
		{
			// The deferred is created before the request starts so a synchronous failure below can
			// still be reported through it; callers always get a deferred back, never an
			// exception.
			Deferred<bool> deferred = new Deferred<bool>();
			var requester = new ADCUploadValidation(filenameUri, fileSource, filesize, fileAction, callFactory, duplicateOption, keepAnnotations, deferred, sourceUrl);

				try
				{
					requester.StartValidateFileUpload();
				}
				catch (Exception ex)
				{
					// Exceptions thrown while building or sending the request are turned into an
					// errback rather than propagating to the caller.
					var error = new DeferredError<bool>(ex);
					deferred.DoErrbacks(error);
				}
			return deferred;
		}

		/// <summary>
		/// Gets the deferred.
		/// </summary>
		/// <value>The deferred.</value>
		public Deferred<bool> Deferred { get; private set; }

		/// <summary>
		/// Gets or sets the duplicate action.
		/// </summary>
		/// <value>The duplicate action.</value>
		[DefaultValue(DuplicacteFileOption.Fail)]
		public DuplicacteFileOption DuplicateAction { get; set; }

		private readonly string _filenameUri;
		private readonly string _fileSourceUri;
		private readonly long _filesize;
		private readonly FileAction _fileAction;
		private readonly WebServiceCallFactory _callFactory;
		private readonly KeepAnnotationsType _keepSharedAnnotations;
		/// <summary>
		/// Initializes a new instance of the <see cref="ADCUploadValidation" /> class.
		/// </summary>
		/// <param name="filenameUri">The filename URI.</param>
		/// <param name="sourcePath">The source path.</param>
		/// <param name="filesize">The filesize.</param>
		/// <param name="fileAction">The file action.</param>
		/// <param name="callFactory">The call factory.</param>
		/// <param name="duplicateOption">The duplicate option.</param>
		/// <param name="keepAnnotations">The keep annotations.</param>
		/// <param name="deferred">The deferred.</param>
		/// <param name="sourceUrl">The source URL.</param>
		public ADCUploadValidation(string filenameUri, string sourcePath, long filesize, FileAction fileAction, WebServiceCallFactory callFactory, DuplicacteFileOption duplicateOption, KeepAnnotationsType keepAnnotations, Deferred<bool> deferred, string sourceUrl = "")
		{
			_filenameUri = filenameUri;
			_filesize = filesize;
			_fileAction = fileAction;
			_callFactory = callFactory;
			DuplicateAction = duplicateOption;
			_keepSharedAnnotations = keepAnnotations;
			// For CopyFromUrl the source header carries the URL; every other action uses the local
			// source path.
			_fileSourceUri = _fileAction != FileAction.CopyFromUrl ? sourcePath : sourceUrl;
			Deferred = deferred;
		}


		private void StartValidateFileUpload()
		{

			/*The validation request is a PUT Request to the target value.
				In the case of uploading an attachment, you would want to do this so we can save the attachment in documents AKA clientfiles.

				We are also sending a X-File-Size Header with the size, in bytes. This is to make sure Author has enough space to process the file when sending it to document management systems. 

				If we need to send annotations (from Contracts for example) we send a X-KeepSharedAnnos header with a T/F value.

				Headers like these: 
				X-File-Size: xxxxxx (this is in bytes of course) 
				X-KeepSharedAnnos T (true) 
				X-SourceHeader: /cabinet/contract/folder/(3:0008):DocTest.docx
			 */

		    var headers = new Dictionary<string,string>();
			// Invariant culture keeps the byte count free of locale group separators, so 1048576
			// is always sent as "1048576".
			headers.Add("X-File-Size", _filesize.ToString(System.Globalization.CultureInfo.InvariantCulture));
		    //Overwrite F when overwrite action is none or askwhencallisiclosed. Else true.
			headers.Add("Overwrite", (DuplicateAction == DuplicacteFileOption.Overwrite) || (DuplicateAction == DuplicacteFileOption.OverwriteAndOpen) ? "T" : "F");

			// A plain upload has no server-side source, so the source and annotation headers are
			// only sent for copy or move style actions.
			if (_fileAction != FileAction.Upload)
			{
				headers.Add("X-SourceHeader", _fileSourceUri);

				// With KeepAnnotationsType.None the annotation header is left out entirely rather
				// than sent as "F".
				if (_keepSharedAnnotations != KeepAnnotationsType.None)
				{
					headers.Add("X-KeepSharedAnnos", _keepSharedAnnotations == KeepAnnotationsType.KeepAnnotation ? "T" : "F");
				}
			}

			var request = _callFactory.Invoke();
			request.Method = "PUT";
			request.ContentType = "application/octet-stream";

		    request.Url = _filenameUri;
			request.Headers = headers;
			// The validation PUT carries no body; the size travels only in the X-File-Size header.
			request.ContentLength = 0;

			request.Send(response => ProcessValidationResponse(response));
		}

		public void ProcessValidationResponse(WebServiceCallResponse response)
		{
			// A connectivity failure is reported before the status code is read, since no usable
			// status exists in that case.
			if (response.ConnectivityFailure != ConnectivityFailure.None)
			{
				Deferred.DoErrbacks(new DeferredError<bool>(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCUploadValidation.ProcessValidationResponse.Exception"), response)));
				return;
			}

			var statusCode = response.StatusCode;
		    // Only 202 Accepted counts as passing validation; any other status, including 200, is
		    // mapped to a validation failure.
		    if (statusCode == System.Net.HttpStatusCode.Accepted)
			{
				Deferred.DoCallbacks(new DeferredResult<bool>(true));
				return;
			}

			// The numeric status is translated into a file-level failure so callers can inspect
			// the reason through DeferredValidationException.Failure.
			var failure = FileValidationFailure.GetValidationFailure((int)statusCode, FileValidationFailure.ItemType.File);

			Deferred.DoErrbacks(new DeferredError<bool>(new DeferredValidationException(failure, new WebServiceCallException(failure.Message, response))));
		}
	}

	/// <summary>
	/// DeferredValidationException
	/// </summary>
	public class DeferredValidationException : DeferredExecutionException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DeferredValidationException" /> class.
		/// </summary>
		/// <param name="failure">The failure.</param>
		/// <param name="ex">The ex.</param>
		public DeferredValidationException(FileValidationFailure failure, Exception ex = null)
			: base(failure.Message, ex)
		{
			// Failure is kept alongside the message so handlers can react to the specific
			// validation reason, not just text.
			Failure = failure;
		}

		/// <summary>
		/// Gets or sets the failure.
		/// </summary>
		/// <value>The failure.</value>
		public FileValidationFailure Failure { get; set; }
	}
}
