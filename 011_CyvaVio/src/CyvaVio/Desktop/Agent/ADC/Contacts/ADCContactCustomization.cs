/*
 * Fetches contact customization settings with an HTTP GET and turns the XML reply into a
 * ContactsCustomizationResponse, delivered through a Deferred. The static factory creates the
 * Deferred, builds a processor around it and starts the call. It then returns the Deferred, which
 * ProcessContactCustomization settles once it is handed the response. A failure to start the call,
 * an unsuccessful status and unparseable XML each end in an errback. Only a 200 reply whose XML
 * parses ends in a callback.
 */
using MellaLor.JabberAgentService.ADC;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Contacts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace CyvaVio.Desktop.Agent.ADC.Contacts
{
    /// <summary>
    /// Encapsulates the logic required to process get and set requests for ADC Contacts Customization
    /// </summary>
    public class ADCContactCustomization
    {
        /// <summary>
        /// Fetches the contacts customization info from ADC and deserializes it
        /// </summary>
        /// <param name="destinationHttpPath"></param>
        /// <param name="callFactory"></param>
        /// <returns></returns>
        public static Deferred<ContactsCustomizationResponse> ADCContactCustomizationDeferred(
            string destinationHttpPath,
            ADCProductConnection.WebServiceCallFactory callFactory)
        {
            var deferred = new Deferred<ContactsCustomizationResponse>();
            // The processor keeps the Deferred so that the response handler can settle the same
            // object the caller receives.
            var processor = new ADCContactCustomization(destinationHttpPath, callFactory, deferred);
            processor.StartGettingContactCustomization();

            return deferred;
        }

        public string DestinationHttpPath { get; private set; }
        private ADCProductConnection.WebServiceCallFactory _callFactory { get; set; }
        public Deferred<ContactsCustomizationResponse> Deferred { get; private set; }

        public ADCContactCustomization(string destinationHttpPath,
            ADCProductConnection.WebServiceCallFactory callFactory,
            Deferred<ContactsCustomizationResponse> deferred)
        {
            this.DestinationHttpPath = destinationHttpPath;
            this._callFactory = callFactory;
            this.Deferred = deferred;
        }

        /// <summary>
        /// Create the Get Call to the ADC server
        /// </summary>
        public void StartGettingContactCustomization()
        {
            try
            {
                var headers = new Dictionary<String, String>();
                // A new call object is taken from the factory for each request. The request is
                // sent with an empty header set.
                var call = _callFactory.Invoke();
                call.Method = "GET";
                call.Url = this.DestinationHttpPath;
                call.Headers = headers;
                // ProcessContactCustomization is passed as the response handler, so every outcome
                // of the request reaches the Deferred through it.
                call.Send(ProcessContactCustomization);
            }
            catch (Exception ex)
            {
                // Exceptions thrown while building or sending the call are wrapped, together with
                // the URL, in a DeferredExecutionException rather than rethrown.
                string failMessage = string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCContactCustomization.StartGettingContactCustomization.Exception"), DestinationHttpPath);
                var error = new DeferredError<ContactsCustomizationResponse>(new DeferredExecutionException(failMessage, ex));
                this.Deferred.DoErrbacks(error);
            }
        }

        /// <summary>
        /// Settles the Deferred exactly once per response. A status of OK leads to parsing; any
        /// other status leads to an error.
        /// </summary>
        public void ProcessContactCustomization(WebServiceCallResponse response)
        {
            if (response.StatusCode == HttpStatusCode.OK)
            {
                try
                {
                    var responseObject = CreateContactsCustomizationResponse(response);

                    var results = new DeferredResult<ContactsCustomizationResponse>(responseObject);
                    this.Deferred.DoCallbacks(results);
                }
                catch (Exception ex)
                {
                    //Error with the XML
                    Exception exception = new Exception(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCContactCustomization.ProcessContactCustomization.ExceptionXMLTransform"), ex);
                    Agent.Logger.Error(exception.Message, exception);
                    this.Deferred.DoErrbacks(exception);
                }
            }
            else
            { // This means that there is an error with the download that we need to properly handle.
                string returnException;
                // A connectivity failure and a plain HTTP error use different translated messages,
                // and both messages include the status code.
                if (response.ConnectivityFailure != ConnectivityFailure.None)
                {
                    returnException = string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCContactCustomization.ProcessContactCustomization.ExceptionConnectivity"), response.StatusCode);
                }
                else
                {
                    returnException = string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCContactCustomization.ProcessContactCustomization.ExceptionGeneral"), response.StatusCode);
                }
                // The response is attached to the exception so that errback handlers can inspect
                // it.
                WebServiceCallException exception = new WebServiceCallException(returnException, response);
                Agent.Logger.Error(exception.Message, exception);
                this.Deferred.DoErrbacks(exception);
            }
        }

        private ContactsCustomizationResponse CreateContactsCustomizationResponse(WebServiceCallResponse response)
        {
            // A 200 response with no body is turned into an exception here, and the catch in
            // ProcessContactCustomization reports it.
            if (!response.HasBody)
            {
                throw new Exception("No Body on contacts customization response");
            }

            return TransformXmlToContactsCustomizationResponse(response.GetResponseBodyString());
        }

        /// <summary>
        /// Transforms from Xml to ContactsCustomizationResponse
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static ContactsCustomizationResponse TransformXmlToContactsCustomizationResponse(string xml)
        {
            var response = new ContactsCustomizationResponse();
            var doc = XDocument.Parse(xml);

            var per_con = doc.Root;

            // CUSTOM FIELDS BEGIN
            var customFields = per_con.Element("customFields");
            if (customFields != null)
            {
                // Each custom field needs fieldName, displayName, fieldType, required, isActive
                // and discriminators child elements. Element returns null when one is missing, so
                // reading its Value throws.
                foreach (var element in customFields.Elements())
                {
                    var fieldName = element.Element("fieldName").Value.Trim();
                    var displayName = element.Element("displayName").Value.Trim();
                    var fieldType = element.Element("fieldType").Value.Trim();
                    // Convert.ToBoolean accepts "true" or "false" in any case, and any other text
                    // throws a FormatException.
                    var required = Convert.ToBoolean(element.Element("required").Value.Trim());
                    var isActive = Convert.ToBoolean(element.Element("isActive").Value.Trim());

                    // Descendants collects nested elements at every depth. For example, listValues
                    // containing value A and value B gives ["A", "B"]. A field with no listValues
                    // element gets an empty list.
                    var customField = new ContactsCustomizationResponse.CustomField
                    {
                        FieldName = fieldName,
                        DisplayName = displayName,
                        FieldType = fieldType,
                        Required = required,
                        IsActive = isActive,
                        ListValues = (from c in element.Elements("listValues").Descendants()
                                      select c.Value.Trim()).ToList(),
                        Discriminators = (from c in element.Element("discriminators").Descendants()
                                          select c.Value.Trim()).ToList()
                    };

                    response.CustomFields.Add(customField);
                }
            }
            // CUSTOM FIELDS END

            var personContactRoles = per_con.Element("personContactRoles");
            // Only direct child elements are read as roles, each trimmed. An empty section is
            // treated the same as an absent one.
            if (personContactRoles != null && personContactRoles.HasElements)
            {
                response.PersonContactRoles = (from c in personContactRoles.Elements()
                                               select c.Value.Trim()).ToList();
            }

            var businessContactRoles = per_con.Element("businessContactRoles");
            if (businessContactRoles != null && businessContactRoles.HasElements)
            {
                response.BusinessContactRoles = (from c in businessContactRoles.Elements()
                                                 select c.Value.Trim()).ToList();
            }

            var fieldOptions = per_con.Element("fieldOptions");
            if (fieldOptions != null && fieldOptions.HasElements)
            {
                foreach (var element in fieldOptions.Elements())
                {
                    var name = element.Element("name").Value.Trim();
                    // Boolean.Parse requires "true" or "false", and surrounding whitespace has
                    // already been trimmed away.
                    var displayed = Boolean.Parse(element.Element("displayed").Value.Trim());
                    response.FieldOptions.Add(new ContactsCustomizationResponse.Field { Displayed = displayed, Name = name });
                }
            }

            return response;
        }
    }
}
