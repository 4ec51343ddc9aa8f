// Stand-in for the host platform's entity types (Obvifen.MMS.Entities.*, ObvifenCX.MarsEntities.*):
// the options and results of the points bank operations, the participant, the status and the
// performance event. Only the members that the DALBEREX plug-in uses are here.
using System;
using System.Collections.ObjectModel;
using Obvifen.MMS.Entities.Billing;
using Obvifen.MMS.Entities.Core;
using Obvifen.MMS.Entities.Participant;

namespace Obvifen.MMS.Entities.Core
{
    public class ServiceStatus
    {
        public int StatusCode { get; set; }
        public string StatusMessage { get; set; }
        public string DisplayMessage { get; set; }
        public Collection<string> DetailedMessage { get; set; }
    }

    public class ApplicationData
    {
        public string ClientIdentifier { get; set; }
    }
}

namespace Obvifen.MMS.Entities.Performance
{
    using Obvifen.MMS.Entities.Performance.Interfaces;

    public enum Mode
    {
        Processing,
        Success,
        Failure
    }

    public class MMSEvent : IEvent
    {
        public MMSEvent ParentEvent { get; set; }
        public Guid EventID { get; set; }
        public Guid TransactionID { get; set; }
        public int ServiceID { get; set; }
        public string ClientName { get; set; }
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public Mode Mode { get; set; }
    }
}

namespace Obvifen.MMS.Entities.Performance.Interfaces
{
    using Obvifen.MMS.Entities.Performance;

    public interface IEvent
    {
        MMSEvent ParentEvent { get; set; }
        Guid EventID { get; set; }
        Guid TransactionID { get; set; }
        int ServiceID { get; set; }
        string ClientName { get; set; }
        DateTime StartDateTime { get; set; }
        DateTime EndDateTime { get; set; }
        Mode Mode { get; set; }
    }
}

namespace Obvifen.MMS.Entities.Participant
{
    public class ParticipantIdentity
    {
        public string accountIdentifier { get; set; }
        public Collection<AccountParm> accountParms { get; set; }
    }

    public class AccountParm
    {
        public string parmGroupName { get; set; }
        public string parmName { get; set; }
        public string parmValue { get; set; }
    }

    public class Participant
    {
        public ParticipantIdentity participantIdentity { get; set; }
        public ParticipantPointBalance pointBalance { get; set; }
        public ParticipantConfigurations participantConfigurations { get; set; }
        public IndividualInformation contactInformation { get; set; }
    }

    public class ParticipantPointBalance
    {
        public string pointBalance { get; set; }
    }

    public class ParticipantConfigurations
    {
    }

    public class IndividualInformation
    {
        public ParticipantDemographics contactInformation { get; set; }
    }

    public class ParticipantDemographics
    {
        public ContactName contactName { get; set; }
        public Collection<Address> addresses { get; set; }
        public Collection<ContactNumber> contactNumbers { get; set; }
        public string emailAddress { get; set; }
    }

    public class ContactName
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
    }

    public class Address
    {
        public string addressLine1 { get; set; }
        public string city { get; set; }
        public string stateProvince { get; set; }
        public string postalCode { get; set; }
        public string countryCode { get; set; }
    }

    public class ContactNumber
    {
        public string phoneNumber { get; set; }
    }
}

namespace Obvifen.MMS.Entities.Billing
{
    public class PricingInformation
    {
        public Collection<BillableComponent> billableComponents { get; set; }
    }

    public class BillableComponent
    {
        public string componentName { get; set; }
        public string componentValue { get; set; }
    }
}

namespace Obvifen.MMS.Entities.PointsBank
{
    using Participant = Obvifen.MMS.Entities.Participant.Participant;

    /// <summary>
    /// Every result starts with a status, which the plug-in fills in.
    /// </summary>
    public abstract class SearchResult
    {
        public ServiceStatus status { get; set; } = new ServiceStatus();
    }

    public class AccountInfoSearchResult : SearchResult
    {
        public Participant participant { get; set; }
    }

    public class DemographicsSearchResult : SearchResult
    {
        public Participant participant { get; set; }
    }

    public class PointBalanceSearchResult : SearchResult
    {
        public Participant participant { get; set; }
    }

    public class RedeemPointsSearchResult : SearchResult
    {
        public TransactionInformation transactionInformation { get; set; }
    }

    public class CancelPointsSearchResult : SearchResult
    {
        public TransactionInformation transactionInformation { get; set; }
    }

    public class ReturnPointsSearchResult : SearchResult
    {
        public TransactionInformation transactionInformation { get; set; }
    }

    public class IssuePointsSearchResult : SearchResult { }
    public class ReversePointsSearchResult : SearchResult { }
    public class TransactionSearchResult : SearchResult { }
    public class HoldPointsSearchResult : SearchResult { }
    public class ServiceStausSearchResult : SearchResult { }
    public class AccountBalancesSearchResult : SearchResult { }
    public class TransactionExtendedSearchResult : SearchResult { }
    public class AccountBalancesByDescriptionSearchResult : SearchResult { }

    public class IssuePointsSearchOptions { }
    public class ReversePointsSearchOptions { }
    public class TransactionSearchOptions { }
    public class HoldPointsSearchOptions { }
    public class ServiceStatusCheckSearchOptions { }
    public class TransactionExtendedSearchOptions { }
    public class AccountBalancesByDescriptionSearchOptions { }

    public class TransactionInformation
    {
        public string transactionReferenceCode { get; set; }
        public string providerTransactionId { get; set; }
    }

    public class OrderInformation
    {
        public string originalOrderId { get; set; }
        public string currentOrderId { get; set; }
    }

    public class RedeemPointsSearchOptions
    {
        public ParticipantIdentity participantIdentity { get; set; }
        public RedemptionDetails redemptionDetails { get; set; }
    }

    public class RedemptionDetails
    {
        public OrderInformation orderInformation { get; set; }
        public RedemptionInformation redemptionInformation { get; set; }
        public Collection<RedemptionItem> items { get; set; }
    }

    public class RedemptionInformation
    {
        public string invoiceId { get; set; }
        public decimal? pointAmount { get; set; }
        public Collection<AccountParm> redeemParms { get; set; }
    }

    public class RedemptionItem
    {
        public ItemInformation itemInformation { get; set; }
        public PricingInformation pricingInformation { get; set; }
        public CatalogInformation catalogInformation { get; set; }
    }

    public class ItemInformation
    {
        public string orderItemLineNumber { get; set; }
        public string quantity { get; set; }
    }

    public class CatalogInformation
    {
        public string catalogItemNumber { get; set; }
        public string catalogItemDescription { get; set; }
        public string sourceCode { get; set; }
    }

    public class CancelPointsSearchOptions
    {
        public ParticipantIdentity participantIdentity { get; set; }
        public CancelDetails cancelDetails { get; set; }
    }

    public class CancelDetails
    {
        public CancelInformation cancelInformation { get; set; }
        public OrderInformation cancelOrderInformation { get; set; }
    }

    public class CancelInformation
    {
        public string invoiceId { get; set; }
        public string originalTransactionReferenceCode { get; set; }
    }

    public class ReturnPointsSearchOptions
    {
        public ParticipantIdentity participantIdentity { get; set; }
        public ReturnDetails returnDetails { get; set; }
    }

    public class ReturnDetails
    {
        public ReturnInformation returnInformation { get; set; }
        public OrderInformation returnOrderInformation { get; set; }
    }

    public class ReturnInformation
    {
        public string invoiceId { get; set; }
        public string originalTransactionReferenceCode { get; set; }
    }
}

namespace ObvifenCX.MarsEntities.Response.PointsAndRewards
{
    /// <summary>
    /// Reference attached to a custom data entry of an order reply; the plug-in reads none of it.
    /// </summary>
    public class reference
    {
    }

    /// <summary>
    /// Posting key of a profile reply; the plug-in reads none of it.
    /// </summary>
    public class postingKeys
    {
    }
}
