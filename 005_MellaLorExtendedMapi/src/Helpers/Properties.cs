/*
 * Models a property as a uint identifier whose low 16 bits give the property type, plus a boxed
 * value. ValueEquals uses that type to pick a conversion or array comparison. AddToPropertyArray
 * writes the identifier and value pair into a flat array (index × 2) or a row array (row × index ×
 * 2). Clone copies the identifier with a new value, and each subclass overrides it so the copy
 * keeps its runtime type and extra data. LargeDataProperty replaces its value with an error entry
 * only in the row-array form.
 */
using System;
using System.Linq;
using MellaLor.Utilities;

namespace MellaLor.ExtendedMapi.Helpers
{
    public class Property
    {
        internal Property(uint id)
        {
            Identifier = id;
            Value = null;
        }

        public uint Identifier { get; set; }
        public object Value { get; set; }

        /// <summary>
        /// Leaves this instance unchanged and returns a new one carrying the given value.
        /// </summary>
        public virtual Property Clone(object value)
        {
            return new Property(this.Identifier) { Value = value };
        }

        /// <summary>
        /// Column 0 gets the identifier and column 1 the value, so the array's second dimension
        /// must be at least 2.
        /// </summary>
        public virtual void AddToPropertyArray(object[,] a, int index)
        {
            a[index, 0] = Identifier;
            a[index, 1] = Value;
        }

        public virtual void AddToPropertyArray(object[,,] a, int row, int index)
        {
            a[row, index, 0] = Identifier;
            a[row, index, 1] = Value;
        }
        
        public bool ValueEquals(Property property)
        {
            // Identifiers must match first, so equal values under different tags are never equal.
            if (Identifier != property.Identifier)
            {
                return false;
            }

            // This also covers two null values, which return true before any conversion.
            if (ReferenceEquals(Value, property.Value))
            {
                return true;
            }

            uint type = GetPropertyType();

            try
            {
                if (type == PropertyIDs.PT_SHORT)
                {
                    return Convert.ToInt16(Value) == Convert.ToInt16(property.Value);
                }
                else if (type == PropertyIDs.PT_LONG || type == PropertyIDs.PT_ERROR)
                {
                    // Both sides pass through Int64 and are then truncated to uint, so signed and
                    // unsigned forms match. For example, -1 becomes 0xFFFFFFFF, and so does
                    // 4294967295u.
                    return unchecked((uint)Convert.ToInt64(Value)) == unchecked((uint)Convert.ToInt64(property.Value));
                }
                else if (type == PropertyIDs.PT_FLOAT || type == PropertyIDs.PT_DOUBLE || type == PropertyIDs.PT_APPTIME)
                {
                    return Convert.ToDouble(Value) == Convert.ToDouble(property.Value);
                }
                else if (type == PropertyIDs.PT_CURRENCY || type == PropertyIDs.PT_SYSTIME)
                {
                    return Convert.ToInt64(Value) == Convert.ToInt64(property.Value);
                }
                else if (type == PropertyIDs.PT_BOOLEAN)
                {
                    return Convert.ToBoolean(Value) == Convert.ToBoolean(property.Value);
                }
                else if (type == PropertyIDs.PT_STRING8 || type == PropertyIDs.PT_UNICODE || type == PropertyIDs.PT_CLSID)
                {
                    return Convert.ToString(Value) == Convert.ToString(property.Value);
                }
                else if (type == PropertyIDs.PT_BINARY || type == PropertyIDs.PT_MV_BINARY)
                {
                    return (this.Value as byte[]).SequenceEqual(property.Value as byte[]);
                }
                else if (type == PropertyIDs.PT_MV_SHORT)
                {
                    return (this.Value as short[]).SequenceEqual(property.Value as short[]);
                }
                else if (type == PropertyIDs.PT_MV_LONG || type == PropertyIDs.PT_MV_I8 || type == PropertyIDs.PT_MV_SYSTIME ||
                         type == PropertyIDs.PT_MV_CURRENCY)
                {
                    return (this.Value as long[]).SequenceEqual(property.Value as long[]);
                }
                else if (type == PropertyIDs.PT_MV_STRING8 || type == PropertyIDs.PT_MV_UNICODE || type == PropertyIDs.PT_MV_CLSID)
                {
                    return (this.Value as string[]).SequenceEqual(property.Value as string[]);
                }
                else if (type == PropertyIDs.PT_MV_R4)
                {
                    return (this.Value as float[]).SequenceEqual(property.Value as float[]);
                }
                else if (type == PropertyIDs.PT_MV_R8 || type == PropertyIDs.PT_MV_APPTIME)
                {
                    return (this.Value as double[]).SequenceEqual(property.Value as double[]);
                }
                else
                {
                    // A null Value reaching this line throws a NullReferenceException, which the
                    // catch also reports as false.
                    return Value.Equals(property.Value);
                }
            }
            catch (System.Exception e)
            {
                // Conversion failures are logged as warnings and never propagated, so callers see
                // only false.
                Context.Current.Logger.Warn(
                    string.Format("Unable to compare values '{0}' and '{1}' for property 0x{2:x8}.", Value, property.Value, Identifier), 
                    e);
                return false;
            }
        }
        
        /// <summary>
        /// Masks off the upper half of the identifier. For example, 0x12340003 gives type 0x0003.
        /// </summary>
        public UInt32 GetPropertyType()
        {
            return (Identifier & 0xFFFF);
        }
    }

    public class NamedProperty : Property
    {
        /// <summary>
        /// Guid.Parse throws a FormatException for malformed text, so construction fails before the
        /// name is stored.
        /// </summary>
        public NamedProperty(object name, String guid, uint id)
            : base(id)
        {
            PropertyName = name;
            Guid = System.Guid.Parse(guid);
        }

        public NamedProperty(object name, System.Guid guid, uint id)
             : base(id)
        {
            PropertyName = name;
            Guid = guid;
        }

        public object PropertyName { get; private set; }

        public System.Guid Guid { get; private set; }

        /// <summary>
        /// Keeps the name and GUID, so the clone stays a NamedProperty.
        /// </summary>
        public override Property Clone(object value)
        {
            return new NamedProperty(this.PropertyName, this.Guid, this.Identifier) { Value = value };
        }
    }

    public class LargeDataProperty : Property
    {
        internal LargeDataProperty(uint id)
            : base(id)
        { }
        
        public override void AddToPropertyArray(object[,,] a, int row, int index)
        {
            // Shifting right then left by 16 clears the type bits and keeps the upper half.
            // PT_ERROR is then added as the new type, so 0x12340102 becomes 0x12340000 + PT_ERROR.
            a[row, index, 0] = ((Identifier >> 16) << 16) + PropertyIDs.PT_ERROR;
            // The literal exceeds int range, so C# types it as uint. The real Value is never
            // written into the row array.
            a[row, index, 1] = 0x8007000E;
        }

        /// <summary>
        /// Unlike the row-array overload, this one writes the real identifier and value unchanged.
        /// </summary>
        public override void AddToPropertyArray(object[,] a, int index)
        {
            a[index, 0] = Identifier;
            a[index, 1] = Value;
        }

        public override Property Clone(object value)
        {
            return new LargeDataProperty(this.Identifier) { Value = value };
        }
    }
}
