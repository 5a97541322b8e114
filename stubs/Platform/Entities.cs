// Stand-in for the host platform's entity assembly, which can't be had here.
// It holds only the entity types and members that PriraVikPointBankService uses.
using System;
using System.Collections.ObjectModel;
using Maritz.MMS.Entities.Billing;
using Maritz.MMS.Entities.Core;
using Maritz.MMS.Entities.Participant;

namespace Maritz.MMS.Entities.Core
{
    public class ServiceStatus
    {
        public long StatusCode { get; set; }
        public string StatusMessage { get; set; }
        public string DisplayMessage { get; set; }
        public Collection<string> DetailedMessage { get; set; }
    }
}

namespace Maritz.MMS.Entities.Performance
{
    using Maritz.MMS.Entities.Performance.Interfaces;

    public enum Mode { Start, Complete, Error }

    public enum Severity { Low, High }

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

namespace Maritz.MMS.Entities.Performance.Interfaces
{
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

namespace Maritz.MMS.Entities.Billing
{
    public class BillableComponent
    {
        public string componentName { get; set; }
        public string componentType { get; set; }
        public string componentValue { get; set; }
        public string componentValueType { get; set; }
    }
}

namespace Maritz.MMS.Entities.Participant
{
    public class ContactName
    {
        public string firstName { get; set; }
        public string lastName { get; set; }
    }

    public class Address
    {
        public string addressLine1 { get; set; }
        public string addressLine2 { get; set; }
        public string addressLine3 { get; set; }
        public string city { get; set; }
        public string stateProvince { get; set; }
        public string postalCode { get; set; }
        public string countryCode { get; set; }
    }

    public class ContactNumber
    {
        public string phoneNumber { get; set; }
    }

    public class ParticipantDemographics
    {
        public ContactName contactName { get; set; }
        public string emailAddress { get; set; }
        public Collection<Address> addresses { get; set; }
        public Collection<ContactNumber> contactNumbers { get; set; }
    }

    public class IndividualInformation
    {
        public ParticipantDemographics contactInformation { get; set; }
    }
}

namespace Maritz.MMS.Entities.PointsBank
{
    public class AccountParm
    {
        public string parmGroupName { get; set; }
        public string parmName { get; set; }
        public string parmValue { get; set; }
    }

    public class ParticipantIdentity
    {
        public string accountIdentifier { get; set; }
        public Collection<AccountParm> accountParms { get; set; }
    }

    public class ParticipantPointBalance
    {
        public ParticipantPointBalance()
        {
            pointBalance = "0";
        }

        public string pointBalance { get; set; }
    }

    public class ParticipantConfigurations
    {
    }

    public class Participant
    {
        public ParticipantIdentity participantIdentity { get; set; }
        public ParticipantPointBalance pointBalance { get; set; }
        public ParticipantConfigurations participantConfigurations { get; set; }
        public IndividualInformation contactInformation { get; set; }
    }

    public class TransactionInformation
    {
        public string transactionReferenceCode { get; set; }
    }

    public class CatalogInformation
    {
        public string catalogItemNumber { get; set; }
        public string catalogItemDescription { get; set; }
    }

    public class ItemInformation
    {
        public string quantity { get; set; }
    }

    public class PricingInformation
    {
        public Collection<BillableComponent> billableComponents { get; set; }
    }

    public class Item
    {
        public CatalogInformation catalogInformation { get; set; }
        public ItemInformation itemInformation { get; set; }
        public PricingInformation pricingInformation { get; set; }
        public ParticipantDemographics shipToInformation { get; set; }
    }

    public class OrderInformation
    {
        public string currentOrderId { get; set; }
    }

    public class RedemptionInformation
    {
        public decimal? pointAmount { get; set; }
    }

    public class RedemptionDetails
    {
        public OrderInformation orderInformation { get; set; }
        public RedemptionInformation redemptionInformation { get; set; }
        public Collection<Item> items { get; set; }
    }

    public class RedeemPointsSearchOptions
    {
        public ParticipantIdentity participantIdentity { get; set; }
        public RedemptionDetails redemptionDetails { get; set; }
    }

    public class CancelInformation
    {
        public string originalTransactionReferenceCode { get; set; }
    }

    public class CancelDetails
    {
        public CancelInformation cancelInformation { get; set; }
    }

    public class CancelPointsSearchOptions
    {
        public ParticipantIdentity participantIdentity { get; set; }
        public CancelDetails cancelDetails { get; set; }
    }

    public class ReturnInformation
    {
        public string originalTransactionReferenceCode { get; set; }
    }

    public class ReturnDetails
    {
        public ReturnInformation returnInformation { get; set; }
    }

    public class ReturnPointsSearchOptions
    {
        public ParticipantIdentity participantIdentity { get; set; }
        public ReturnDetails returnDetails { get; set; }
    }

    /// <summary>
    /// Every search result starts with an empty status.
    /// </summary>
    public abstract class SearchResult
    {
        protected SearchResult()
        {
            status = new ServiceStatus();
        }

        public ServiceStatus status { get; set; }
    }

    public class AccountInfoSearchResult : SearchResult
    {
        public Participant participant { get; set; }
    }

    public class PointBalanceSearchResult : SearchResult
    {
        public Participant participant { get; set; }
    }

    public class DemographicsSearchResult : SearchResult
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
    }

    // Named only by the unimplemented interface methods.
    public class IssuePointsSearchResult { }
    public class IssuePointsSearchOptions { }
    public class ReversePointsSearchResult { }
    public class ReversePointsSearchOptions { }
    public class TransactionSearchResult { }
    public class TransactionSearchOptions { }
    public class TransactionExtendedSearchResult { }
    public class TransactionExtendedSearchOptions { }
    public class HoldPointsSearchResult { }
    public class HoldPointsSearchOptions { }
    public class ServiceStausSearchResult { }
    public class ServiceStatusCheckSearchOptions { }
    public class AccountBalancesSearchResult { }
    public class AccountBalancesByDescriptionSearchResult { }
    public class AccountBalancesByDescriptionSearchOptions { }
}
