// QuickBooks SDK (QBFC13) interface as the project embedded it (moved from 008_MellaLor/src/QBFC13Lib, the
// [TypeIdentifier] marks dropped: here it is the defining copy); implemented by the stand-in in ../.
namespace QBFC13Lib {
    using System.Runtime.InteropServices;
    
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("DF330107-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface IAccountListFilter : IQBBase {
        /// <summary>
        /// Every interface in this stub declares only a few of the members its QBFC13 SDK namesake
        /// has. Code that uses any other SDK member will not compile against these declarations.
        /// Where the DispIds skip values, the SDK interface has members at those ids that this stub
        /// leaves out.
        /// </summary>
        IENAccountTypeList AccountTypeList {
            [System.Runtime.InteropServices.DispId(9)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("DF330112-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface IAccountQuery : IQBBase {
        IORAccountListQuery ORAccountListQuery {
            [System.Runtime.InteropServices.DispId(5)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("DF330466-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface IAccountRet : IQBBase {
        IQBIDType ListID {
            [System.Runtime.InteropServices.DispId(4)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType FullName {
            [System.Runtime.InteropServices.DispId(9)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("DF331135-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface IAccountRetList : IQBBase {
        [System.Runtime.InteropServices.DispId(4)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        IAccountRet GetAt(int index);
        int Count {
            [System.Runtime.InteropServices.DispId(5)]
            get;
        }
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.GuidAttribute("DF330746-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface IAddress : IQBBase {
        IQBStringType Addr1 {
            [System.Runtime.InteropServices.DispId(4)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType Addr2 {
            [System.Runtime.InteropServices.DispId(5)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType Addr3 {
            [System.Runtime.InteropServices.DispId(6)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        /// <summary>
        /// DispIds 7 and 8 are skipped between Addr3 and City. The SDK's IAddress has Addr4 and
        /// Addr5 there, and this stub does not declare them, so those two address lines cannot be
        /// read or set through it.
        /// </summary>
        IQBStringType City {
            [System.Runtime.InteropServices.DispId(9)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType State {
            [System.Runtime.InteropServices.DispId(10)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType PostalCode {
            [System.Runtime.InteropServices.DispId(11)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType Country {
            [System.Runtime.InteropServices.DispId(12)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.GuidAttribute("DF330924-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface IAppliedToTxnAdd : IQBBase {
        IQBIDType TxnID {
            [System.Runtime.InteropServices.DispId(4)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBAmountType PaymentAmount {
            [System.Runtime.InteropServices.DispId(5)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        ISetCreditList SetCreditList {
            [System.Runtime.InteropServices.DispId(7)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }

    /// <remarks/>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("DF331084-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface IAppliedToTxnAddList : IQBBase {
        [System.Runtime.InteropServices.DispId(6)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        IAppliedToTxnAdd Append();
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("7DBDB675-A808-430B-9B42-3E6A3136C3BF")]
    public interface IAttributesRsSet {
        string MessageSetStatusCode {
            [System.Runtime.InteropServices.DispId(2)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
    }

    /// <remarks/>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.GuidAttribute("727A1BF8-1571-4D56-AA0C-CC42BCE87632")]
    public interface IBSTRList : IQBBase {
        [System.Runtime.InteropServices.DispId(4)]
        void Add([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string addValue);
        int Count {
            [System.Runtime.InteropServices.DispId(5)]
            get;
        }
        [System.Runtime.InteropServices.DispId(6)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
        string GetAt(int index);
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("DF330827-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface ICreditMemoAdd : IQBBase {
        IQBBaseRef CustomerRef {
            [System.Runtime.InteropServices.DispId(4)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBBaseRef ARAccountRef {
            [System.Runtime.InteropServices.DispId(6)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IORCreditMemoLineAddList ORCreditMemoLineAddList {
            [System.Runtime.InteropServices.DispId(30)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("DF330538-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface ICreditMemoLineAdd : IQBBase {
        IQBBaseRef ItemRef {
            [System.Runtime.InteropServices.DispId(4)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType Desc {
            [System.Runtime.InteropServices.DispId(5)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBAmountType Amount {
            [System.Runtime.InteropServices.DispId(10)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.GuidAttribute("DF330980-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface ICreditMemoRet : IQBBase {
        IQBIDType TxnID {
            [System.Runtime.InteropServices.DispId(4)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.GuidAttribute("DF330906-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface ICustomerAdd : IQBBase {
        IQBStringType Name {
            [System.Runtime.InteropServices.DispId(4)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBBaseRef ParentRef {
            [System.Runtime.InteropServices.DispId(7)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType CompanyName {
            [System.Runtime.InteropServices.DispId(8)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType Salutation {
            [System.Runtime.InteropServices.DispId(9)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType FirstName {
            [System.Runtime.InteropServices.DispId(10)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType MiddleName {
            [System.Runtime.InteropServices.DispId(11)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType LastName {
            [System.Runtime.InteropServices.DispId(12)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IAddress BillAddress {
            [System.Runtime.InteropServices.DispId(15)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType Phone {
            [System.Runtime.InteropServices.DispId(19)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType Email {
            [System.Runtime.InteropServices.DispId(24)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("DF330475-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface ICustomerMod : IQBBase {
        IQBIDType ListID {
            [System.Runtime.InteropServices.DispId(4)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType EditSequence {
            [System.Runtime.InteropServices.DispId(5)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType Name {
            [System.Runtime.InteropServices.DispId(6)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBBaseRef ParentRef {
            [System.Runtime.InteropServices.DispId(9)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType CompanyName {
            [System.Runtime.InteropServices.DispId(10)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType Salutation {
            [System.Runtime.InteropServices.DispId(11)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType FirstName {
            [System.Runtime.InteropServices.DispId(12)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType MiddleName {
            [System.Runtime.InteropServices.DispId(13)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType LastName {
            [System.Runtime.InteropServices.DispId(14)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IAddress BillAddress {
            [System.Runtime.InteropServices.DispId(17)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType Phone {
            [System.Runtime.InteropServices.DispId(21)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType Email {
            [System.Runtime.InteropServices.DispId(26)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.GuidAttribute("DF330121-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface ICustomerQuery : IQBBase {
        IORCustomerListQuery ORCustomerListQuery {
            [System.Runtime.InteropServices.DispId(7)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.GuidAttribute("DF330518-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface ICustomerRet : IQBBase {
        IQBIDType ListID {
            [System.Runtime.InteropServices.DispId(4)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType EditSequence {
            [System.Runtime.InteropServices.DispId(7)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType Name {
            [System.Runtime.InteropServices.DispId(8)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBBaseRef ParentRef {
            [System.Runtime.InteropServices.DispId(12)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType CompanyName {
            [System.Runtime.InteropServices.DispId(14)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType Salutation {
            [System.Runtime.InteropServices.DispId(15)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType FirstName {
            [System.Runtime.InteropServices.DispId(16)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType MiddleName {
            [System.Runtime.InteropServices.DispId(17)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType LastName {
            [System.Runtime.InteropServices.DispId(18)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType Suffix {
            [System.Runtime.InteropServices.DispId(19)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IAddress BillAddress {
            [System.Runtime.InteropServices.DispId(21)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType Phone {
            [System.Runtime.InteropServices.DispId(27)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType Email {
            [System.Runtime.InteropServices.DispId(32)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        /// <summary>
        /// The DispIds here jump from 32 to 51. Unlike the SDK's ICustomerRet, this stub declares
        /// none of the customer fields in between, such as the ship address, balances or terms.
        /// </summary>
        IQBENJobStatusType JobStatus {
            [System.Runtime.InteropServices.DispId(51)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.GuidAttribute("DF331049-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface ICustomerRetList : IQBBase {
        [System.Runtime.InteropServices.DispId(4)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        ICustomerRet GetAt(int index);
        int Count {
            [System.Runtime.InteropServices.DispId(5)]
            get;
        }
    }

    /// <remarks/>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("DF330110-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface IENAccountTypeList : IQBBase {
        [System.Runtime.InteropServices.DispId(4)]
        void Add(ENAccountType addValue);
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("DF330783-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface IHostRet : IQBBase {
        IQBStringType ProductName {
            [System.Runtime.InteropServices.DispId(4)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType MajorVersion {
            [System.Runtime.InteropServices.DispId(5)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        /// <summary>
        /// DispId 7 is skipped between MinorVersion and SupportedQBXMLVersionList. The SDK's
        /// IHostRet has Country at that slot, which this stub does not declare.
        /// </summary>
        IQBStringType MinorVersion {
            [System.Runtime.InteropServices.DispId(6)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IBSTRList SupportedQBXMLVersionList {
            [System.Runtime.InteropServices.DispId(8)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBBoolType IsAutomaticLogin {
            [System.Runtime.InteropServices.DispId(9)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.GuidAttribute("DF330726-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface IInvoiceAdd : IQBBase {
        IQBBaseRef CustomerRef {
            [System.Runtime.InteropServices.DispId(4)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBDateType TxnDate {
            [System.Runtime.InteropServices.DispId(8)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType RefNumber {
            [System.Runtime.InteropServices.DispId(9)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IORInvoiceLineAddList ORInvoiceLineAddList {
            [System.Runtime.InteropServices.DispId(33)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("DF330459-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface IInvoiceLineAdd : IQBBase {
        IQBBaseRef ItemRef {
            [System.Runtime.InteropServices.DispId(4)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBStringType Desc {
            [System.Runtime.InteropServices.DispId(5)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBAmountType Amount {
            [System.Runtime.InteropServices.DispId(10)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("DF330224-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface IInvoiceQuery : IQBBase {
        IORInvoiceQuery ORInvoiceQuery {
            [System.Runtime.InteropServices.DispId(7)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBBoolType IncludeLineItems {
            [System.Runtime.InteropServices.DispId(8)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBBoolType IncludeLinkedTxns {
            [System.Runtime.InteropServices.DispId(9)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("DF330888-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface IInvoiceRet : IQBBase {
        IQBIDType TxnID {
            [System.Runtime.InteropServices.DispId(4)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBBaseRef ARAccountRef {
            [System.Runtime.InteropServices.DispId(11)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBAmountType BalanceRemaining {
            [System.Runtime.InteropServices.DispId(33)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        /// <summary>
        /// Only four of the SDK invoice's return fields are declared here, so line items, dates and
        /// customer references on a returned invoice cannot be reached through this stub.
        /// </summary>
        ILinkedTxnList LinkedTxnList {
            [System.Runtime.InteropServices.DispId(48)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.GuidAttribute("DF331055-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface IInvoiceRetList : IQBBase {
        [System.Runtime.InteropServices.DispId(4)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        IInvoiceRet GetAt(int index);
        int Count {
            [System.Runtime.InteropServices.DispId(5)]
            get;
        }
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.GuidAttribute("DF330474-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface IItemServiceAdd : IQBBase {
        IQBStringType Name {
            [System.Runtime.InteropServices.DispId(4)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IORSalesPurchase ORSalesPurchase {
            [System.Runtime.InteropServices.DispId(12)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("DF330157-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface IItemServiceQuery : IQBBase {
        IORListQueryWithOwnerIDAndClass ORListQueryWithOwnerIDAndClass {
            [System.Runtime.InteropServices.DispId(7)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("DF330692-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface IItemServiceRet : IQBBase {
        IQBIDType ListID {
            [System.Runtime.InteropServices.DispId(4)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        /// <summary>
        /// FullName includes the parent path separated by colons; for a top-level item it equals
        /// the name.
        /// </summary>
        IQBStringType FullName {
            [System.Runtime.InteropServices.DispId(9)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("DF331033-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface IItemServiceRetList : IQBBase {
        [System.Runtime.InteropServices.DispId(4)]
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
        IItemServiceRet GetAt(int index);
        int Count {
            [System.Runtime.InteropServices.DispId(5)]
            get;
        }
    }
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("DF330637-953C-4813-BAEC-F65DDBBFEB5B")]
    public interface ILinkedTxn : IQBBase {
        IQBIDType TxnID {
            [System.Runtime.InteropServices.DispId(4)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
        IQBAmountType Amount {
            [System.Runtime.InteropServices.DispId(9)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
}
