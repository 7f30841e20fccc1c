using System;
using System.Collections.Generic;
using System.Linq;

using MellaLor.ExtendedMapi.Helpers;

namespace MellaLor.ExtendedMapi.Business
{
    /// <summary>
    /// Data persisted to the Attachment and Message Properties of CalendarEvents
    /// </summary>
    public class AttachmentMessage
    {
        /// <summary>
        /// Sets a value for whether or not this class was ever inserted into a message object
        /// </summary>
        public bool CreateOrUpdateAttachmentMessageWasCalled { get; set; }
        /// <summary>
        /// Attach Properties to set on attachment
        /// </summary>
        public List<Property> AttachProperties { get; set; }
        /// <summary>
        /// Message Properties to set on Message
        /// </summary>
        public List<Property> MessageProperties { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="attachProperties">Attach Properties to set on attachment</param>
        /// <param name="messageProperties">Message Properties to set on Message</param>
        public AttachmentMessage(List<Property> attachProperties, List<Property> messageProperties)
        {
            // Both lists are kept by reference, not copied; later changes through this object are
            // visible to the caller's lists and vice versa.
            this.AttachProperties = attachProperties;
            this.MessageProperties = messageProperties;

            // PR_OBJECT_TYPE is added as MAPI_MESSAGE only when the caller's list lacks it, so the
            // list passed in is mutated and an existing value is never overwritten.
            if (this.MessageProperties.SingleOrDefault(item => item.Identifier == PropertyIDs.PR_OBJECT_TYPE) == null)
            {
                this.MessageProperties.Add(new Property(PropertyIDs.PR_OBJECT_TYPE)
                    .Clone(MAPIObjectType.MAPI_MESSAGE));
            }
        }

        /// <summary>
        /// Sets the attachment number for the attachment message object
        /// </summary>
        /// <param name="value">Value of the attachment number</param>
        public void SetAttachmentNumber(uint value)
        {
            uint prop = PropertyIDs.PR_ATTACH_NUM;
            // SingleOrDefault throws if PR_ATTACH_NUM appears more than once, so the list must
            // hold at most one entry per identifier.
            var prAttachNum = this.AttachProperties.SingleOrDefault(item => item.Identifier == prop);
            // Adds the property the first time and updates it in place afterwards, so repeated
            // calls never create duplicates.
            if (prAttachNum == null)
            {
                this.AttachProperties.Add(new Property(prop).Clone(value));
            }
            else
            {
                prAttachNum.Value = value;
            }
        }

        /// <summary>
        /// Gets the attachment number of the attachment
        /// </summary>
        /// <returns>returns the attachment number, 0 if it is not set</returns>
        public uint GetAttachmentNumber()
        {
            var value = GetValueOrNull(this.AttachProperties, PropertyIDs.PR_ATTACH_NUM);
            // Convert.ToUInt32 turns a missing property (null) into 0, so 0 cannot be told apart
            // from an unset number.
            return Convert.ToUInt32(value);
        }

        /// <summary>
        /// Gets the body value of the Attachment Message
        /// </summary>
        /// <returns>returns the body value of the Attachment Message, could be null</returns>
        public string GetBody()
        {
            var value = this.GetValueOrNull(this.MessageProperties, PropertyIDs.PR_BODY_W);
            if (value == null) return null;
            return value.ToString();
        }


        /// <summary>
        /// Gets the NamedExceptionReplaceTime property of the attachment message
        /// </summary>
        /// <returns>The Date if it's non-null, or null if it's null</returns>
        public DateTime? GetNamedExceptionReplaceTime()
        {
            return GetUtcDateValue(this.MessageProperties, PropertyIDs.PR_NAMEDEXCEPTIONREPLACETIME);
        }

        /// <summary>
        /// Gets the ExceptionEndTime for this Attachment
        /// </summary>
        /// <returns>The date it's non-null, or null if it's null</returns>
        public DateTime? GetExceptionEndTime()
        {
            return GetUtcDateValue(this.AttachProperties, PropertyIDs.PR_EXCEPTIONENDTIME);
        }

        /// <summary>
        /// Gets the ExceptionStartTime for this Attachment
        /// </summary>
        /// <returns>The date it's non-null, or null if it's null</returns>
        public DateTime? GetExceptionStartTime()
        {
            return GetUtcDateValue(this.AttachProperties, PropertyIDs.PR_EXCEPTIONSTARTTIME);
        }

        /// <summary>
        /// Gets the AppointmentWholeEndDate for this Attachment
        /// </summary>
        /// <returns>The date if it's non-null, or null if it's null</returns>
        public DateTime? GetAppointmentEndWhole()
        {
            return GetUtcDateValue(this.MessageProperties, PropertyIDs.PR_APPTENDWHOLE);
        }

        /// <summary>
        /// Gets the AppointmentStartWhole for this Attachment
        /// </summary>
        /// <returns>The date if it's non-null, or null if it's null</returns>
        public DateTime? GetAppointmentStartWhole()
        {
            return GetUtcDateValue(this.MessageProperties, PropertyIDs.PR_APPTSTARTWHOLE);
        }

        /// <summary>
        /// Gets the LastModifiedTime value for this Atachment
        /// </summary>
        /// <returns>The date if it's non-null, or null if it's null</returns>
        public DateTime? GetLastModifiedTime()
        {
            return GetUtcDateValue(this.MessageProperties, PropertyIDs.PR_LAST_MODIFICATION_TIME);
        }

        /// <summary>
        /// Gets a UTC date (as a C#.NET datetime) from the FILETIME value in the list of properties given in props.
        /// </summary>
        /// <param name="props">List of properties</param>
        /// <param name="propertyId">ID of the property to Find</param>
        /// <returns>A C# DateTime object that represents the FILETIME value, null if the property is null</returns>
        private DateTime? GetUtcDateValue(List<Property> props, uint propertyId)
        {
            var value = this.GetValueOrNull(props, propertyId);
            if (value != null)
            {
                // The stored value is a FILETIME count of 100-nanosecond ticks since 1601 UTC; for
                // example 116444736000000000 becomes 1970-01-01 00:00 UTC. A value that is not an
                // integer string throws here.
                DateTime dateTime = DateTime.FromFileTimeUtc(Convert.ToInt64(value.ToString()));
                return dateTime;
            }

            return null;
        }
        
        /// <summary>
        /// Gets the bytes of the rtf body for the occurrence properties
        /// </summary>
        /// <returns>Byte array to persist in the message properties</returns>
        public byte[] GetRtfCompressed()
        {
            var rtfCompressedValue = this.GetValueOrNull(MessageProperties, PropertyIDs.PR_RTF_COMPRESSED);
            // Returns null when the property is absent; any other non-byte[] value makes the cast
            // throw.
            return (byte[])rtfCompressedValue;
        }

        /// <summary>
        /// Gets the message property with the given ID
        /// </summary>
        /// <param name="propId">ID of the property to Find</param>
        /// <returns>Returns the Property whose identifier equals propId, or null if there is none.</returns>
        public Property GetAttendeeProp(uint propId)
        {
            var prop = MessageProperties.SingleOrDefault(p => p.Identifier == propId);
            return prop;
        }

        /// <summary>
        /// Lookup a property value in a list of properties.
        /// </summary>
        /// <param name="props">List of properties</param>
        /// <param name="propertyId">ID of the property to Find.</param>
        /// <returns>null if the property was not Found, otherwise, the object returned is the .value of the property.</returns>
        public object GetValueOrNull(List<Property> props, uint propertyId)
        {
            // Like every lookup here, this throws if the identifier occurs more than once in the
            // list.
            var property = props.SingleOrDefault(item => item.Identifier == propertyId);
            return property == null ? null : property.Value;
        }
    }
}
