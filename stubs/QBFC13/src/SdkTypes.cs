// Stand-in for the QuickBooks SDK (QBFC13), which can't be had: the SDK types the project's code names
// that its embedded interface copies (src/Interfaces, from 008) don't declare - the base interfaces,
// the host query, the account add, the session manager's preference and GUID objects and the EN* enums.
// Only the members the code uses; plain managed interfaces (no COM), implemented by this stand-in.
namespace QBFC13Lib
{
    /// <summary>Base of every request, response and aggregate object.</summary>
    public interface IQBBase
    {
    }

    /// <summary>Base of the value objects (IQBStringType, IQBIDType, ...).</summary>
    public interface IBasicPropertyType
    {
    }

    /// <summary>Base of the enum-valued objects of the response (IResponseType).</summary>
    public interface IObjectType
    {
    }

    /// <summary>HostQueryRq: carries nothing; answered with an IHostRet.</summary>
    public interface IHostQuery : IQBBase
    {
    }

    public interface IAccountAdd : IQBBase
    {
        IQBStringType Name { get; }

        IQBENAccountTypeType AccountType { get; }
    }

    /// <summary>The session manager's QBAuthPreferences.</summary>
    public interface IAuthPreferences
    {
        void PutAuthFlags(int authFlags);

        void PutPersonalDataPref(ENPersonalDataPrefType pref);

        void PutUnattendedModePref(ENUnattendedModePrefType pref);
    }

    /// <summary>The session manager's ErrorRecoveryID.</summary>
    public interface IQBGUIDType : IBasicPropertyType
    {
        void SetValue(string val);

        string GetValue();
    }

    public enum ENAccountType
    {
        atAccountsPayable = 0,
        atAccountsReceivable = 1,
        atBank = 2,
        atCostOfGoodsSold = 3,
        atCreditCard = 4,
        atEquity = 5,
        atExpense = 6,
        atFixedAsset = 7,
        atIncome = 8,
        atLongTermLiability = 9,
        atNonPosting = 10,
        atOtherAsset = 11,
        atOtherCurrentAsset = 12,
        atOtherCurrentLiability = 13,
        atOtherExpense = 14,
        atOtherIncome = 15
    }

    public enum ENJobStatus
    {
        jsAwarded = 0,
        jsClosed = 1,
        jsInProgress = 2,
        jsNone = 3,
        jsNotAwarded = 4,
        jsPending = 5
    }

    public enum ENMatchCriterion
    {
        mcStartsWith = 0,
        mcContains = 1,
        mcEndsWith = 2
    }

    public enum ENPaymentMethodType
    {
        pmtAmericanExpress = 0,
        pmtCash = 1,
        pmtCheck = 2,
        pmtOtherCreditCard = 3
    }

    public enum ENTxnDelType
    {
        tdtCreditMemo = 0,
        tdtInvoice = 1,
        tdtReceivePayment = 2
    }

    public enum ENTxnVoidType
    {
        tvtCreditMemo = 0,
        tvtInvoice = 1
    }

    public enum ENResponseType
    {
        rtAccountAddRs = 0,
        rtAccountQueryRs = 1,
        rtCreditMemoAddRs = 2,
        rtCustomerAddRs = 3,
        rtCustomerModRs = 4,
        rtCustomerQueryRs = 5,
        rtHostQueryRs = 6,
        rtInvoiceAddRs = 7,
        rtInvoiceQueryRs = 8,
        rtItemServiceAddRs = 9,
        rtItemServiceQueryRs = 10,
        rtPaymentMethodAddRs = 11,
        rtPaymentMethodQueryRs = 12,
        rtReceivePaymentAddRs = 13,
        rtTxnDelRs = 14,
        rtTxnVoidRs = 15
    }

    public enum ENOpenMode
    {
        omDontCare = 0,
        omMultiUser = 1,
        omSingleUser = 2
    }

    public enum ENConnectionType
    {
        ctUnknown = 0,
        ctLocalQBD = 1,
        ctLocalQBDLaunchUI = 2
    }

    public enum ENReleaseLevel
    {
        rlPreAlpha = 0,
        rlAlpha = 1,
        rlBeta = 2,
        rlRelease = 3
    }

    public enum ENPersonalDataPrefType
    {
        pdptNotNeeded = 0,
        pdptOptional = 1,
        pdptRequired = 2
    }

    public enum ENUnattendedModePrefType
    {
        umptNotNeeded = 0,
        umptOptional = 1,
        umptRequired = 2
    }
}
