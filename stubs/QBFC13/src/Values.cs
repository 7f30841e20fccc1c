// Stand-in for the QuickBooks SDK (QBFC13), which can't be had: the value and list objects of requests
// and responses. A request field records whether it was set and its value; a text field refuses a value
// longer than the field's QuickBooks limit, as the SDK does, with a COMException that names the limit.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace QBFC13Lib
{
    internal abstract class Field
    {
        public bool IsSet { get; protected set; }
    }

    internal sealed class QBString : Field, IQBStringType
    {
        /// <summary>HRESULT the SDK raises for a value its field can't take.</summary>
        internal const int ValueTooLong = unchecked((int)0x80040400);

        private readonly int _maxLength;
        private string _value;

        public QBString(int maxLength = 0)
        {
            _maxLength = maxLength;
        }

        public static QBString Of(string value)
        {
            if (value == null) return null;
            var s = new QBString();
            s.SetValue(value);
            return s;
        }

        public void SetValue(string val)
        {
            if (val != null && _maxLength > 0 && val.Length > _maxLength)
            {
                throw new COMException(string.Format("The string is {0} characters long; the maximum length is {1}", val.Length, _maxLength), ValueTooLong);
            }
            _value = val ?? string.Empty;
            IsSet = true;
        }

        public string GetValue()
        {
            return _value;
        }
    }

    internal sealed class QBId : Field, IQBIDType, IQBGUIDType
    {
        private string _value;

        public static QBId Of(string value)
        {
            if (value == null) return null;
            var id = new QBId();
            id.SetValue(value);
            return id;
        }

        public void SetValue(string val)
        {
            _value = val ?? string.Empty;
            IsSet = true;
        }

        public string GetValue()
        {
            return _value;
        }
    }

    internal sealed class QBAmount : Field, IQBAmountType, IQBPriceType
    {
        private double _value;

        public static QBAmount Of(double value)
        {
            var a = new QBAmount();
            a.SetValue(value);
            return a;
        }

        public void SetValue(double val)
        {
            _value = Math.Round(val, 2);
            IsSet = true;
        }

        public double GetValue()
        {
            return _value;
        }
    }

    internal sealed class QBBool : Field, IQBBoolType
    {
        private bool _value;

        public static QBBool Of(bool value)
        {
            var b = new QBBool();
            b.SetValue(value);
            return b;
        }

        public void SetValue(bool val)
        {
            _value = val;
            IsSet = true;
        }

        public bool GetValue()
        {
            return _value;
        }
    }

    internal sealed class QBDate : Field, IQBDateType
    {
        public DateTime Value { get; private set; }

        public void SetValue(DateTime val)
        {
            Value = val.Date;
            IsSet = true;
        }
    }

    /// <summary>An enum-valued field of a request (match criterion, txn types, payment method type).</summary>
    internal sealed class QBEnum<T> : Field, IQBENMatchCriterionType, IQBENPaymentMethodTypeType, IQBENTxnDelTypeType, IQBENTxnVoidTypeType
        where T : struct
    {
        public T Value { get; private set; }

        private void Set(object val)
        {
            Value = (T)val;
            IsSet = true;
        }

        public void SetValue(ENMatchCriterion val) { Set(val); }
        public void SetValue(ENPaymentMethodType val) { Set(val); }
        public void SetValue(ENTxnDelType val) { Set(val); }
        public void SetValue(ENTxnVoidType val) { Set(val); }
    }

    internal sealed class QBAccountTypeField : Field, IQBENAccountTypeType
    {
        public ENAccountType Value { get; private set; }

        /// <summary>Takes the qbXML name ("AccountsReceivable", "Income", ...); another name is refused.</summary>
        public void SetAsString(string val)
        {
            ENAccountType type;
            if (val == null || !Enum.TryParse("at" + val, false, out type))
            {
                throw new COMException(string.Format("\"{0}\" is not a valid account type", val), QBString.ValueTooLong);
            }
            Value = type;
            IsSet = true;
        }
    }

    internal sealed class QBJobStatusField : IQBENJobStatusType
    {
        private readonly ENJobStatus _value;

        public QBJobStatusField(ENJobStatus value)
        {
            _value = value;
        }

        public ENJobStatus GetValue()
        {
            return _value;
        }
    }

    internal sealed class BSTRList : IBSTRList
    {
        private readonly List<string> _items = new List<string>();

        public static BSTRList Of(IEnumerable<string> values)
        {
            var list = new BSTRList();
            foreach (var v in values) list.Add(v);
            return list;
        }

        public IList<string> Items { get { return _items; } }

        public void Add(string addValue)
        {
            _items.Add(addValue ?? string.Empty);
        }

        public int Count { get { return _items.Count; } }

        public string GetAt(int index)
        {
            return _items[index];
        }
    }

    internal sealed class ENAccountTypeList : IENAccountTypeList
    {
        public readonly List<ENAccountType> Items = new List<ENAccountType>();

        public void Add(ENAccountType addValue)
        {
            Items.Add(addValue);
        }
    }

    /// <summary>A reference to a list element, by ListID or by full name.</summary>
    internal sealed class BaseRef : IQBBaseRef
    {
        private readonly QBId _listId;
        private readonly QBString _fullName;

        public BaseRef()
        {
            _listId = new QBId();
            _fullName = new QBString(209);
        }

        public BaseRef(string listId, string fullName)
        {
            _listId = QBId.Of(listId);
            _fullName = QBString.Of(fullName);
        }

        public IQBIDType ListID { get { return _listId; } }
        public IQBStringType FullName { get { return _fullName; } }

        public bool IsSet { get { return (_listId != null && _listId.IsSet) || (_fullName != null && _fullName.IsSet); } }
        public string ListIdValue { get { return _listId != null && _listId.IsSet ? _listId.GetValue() : null; } }
        public string FullNameValue { get { return _fullName != null && _fullName.IsSet ? _fullName.GetValue() : null; } }
    }

    internal sealed class Address : IAddress
    {
        private readonly QBString _addr1, _addr2, _addr3, _city, _state, _postalCode, _country;

        /// <summary>A request address, with QuickBooks' limits.</summary>
        public Address()
        {
            _addr1 = new QBString(41);
            _addr2 = new QBString(41);
            _addr3 = new QBString(41);
            _city = new QBString(31);
            _state = new QBString(21);
            _postalCode = new QBString(13);
            _country = new QBString(31);
        }

        /// <summary>A returned address: fields the company does not hold are null.</summary>
        public Address(string addr1, string addr2, string addr3, string city, string state, string postalCode, string country)
        {
            _addr1 = QBString.Of(addr1);
            _addr2 = QBString.Of(addr2);
            _addr3 = QBString.Of(addr3);
            _city = QBString.Of(city);
            _state = QBString.Of(state);
            _postalCode = QBString.Of(postalCode);
            _country = QBString.Of(country);
        }

        public IQBStringType Addr1 { get { return _addr1; } }
        public IQBStringType Addr2 { get { return _addr2; } }
        public IQBStringType Addr3 { get { return _addr3; } }
        public IQBStringType City { get { return _city; } }
        public IQBStringType State { get { return _state; } }
        public IQBStringType PostalCode { get { return _postalCode; } }
        public IQBStringType Country { get { return _country; } }
    }
}
