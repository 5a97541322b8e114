/*
 * Declares the plain data shapes exchanged with a loyalty-points service: a token request and
 * response, order placement and status updates, point balances, a profile lookup by card number,
 * and an error body. Every class holds only auto-properties, with no constructors, attributes or
 * logic. A serializer that maps by name would therefore use each spelling exactly as written,
 * whether lower-case, upper-case or mixed. List properties start out null on a new instance, so
 * readers must allow for null as well as empty when a payload omits a list.
 */
using System.Collections.Generic;

namespace PriraVik
{
    #region REQUEST

    /// <summary>
    /// Token request fields named in the lower-case underscore form of OAuth-style form posts. The
    /// password stays as an ordinary string for the life of the object.
    /// </summary>
    public class CreateTokenRequest
    {
        public string grant_type { get; set; }
        public string response_type { get; set; }
        public string username { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// Order body combining the member reference, a vendor-side order id wrapped in
    /// JsonExternalData, the line items and a flat ship-to address.
    /// </summary>
    public class PlaceOrderRequest
    {
        public string ProfileId { get; set; }
        public string OrderStatus { get; set; }
        public jsonExternalDataPO JsonExternalData { get; set; }
        /// <summary>
        /// Starts null, so a caller must assign a list before adding lines.
        /// </summary>
        public List<requestOrderDetails> OrderDetails { get; set; }
        public string EmailAddress { get; set; }
        public string ShipToName { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string City { get; set; }
        public string CountryCode { get; set; }
        public string PostalCode { get; set; }
        public string StateCode { get; set; }
        public string PhoneNumber { get; set; }
    }

    /// <summary>
    /// One order line. Nothing here ties TotalPointsPaid to Quantity times PriceInPoints, so the
    /// caller must set it. For example, Quantity 2 at PriceInPoints 150 would need TotalPointsPaid
    /// 300.
    /// </summary>
    public class requestOrderDetails
    {
        public int Quantity { get; set; }
        public float PriceInPoints { get; set; }
        public float TotalPointsPaid { get; set; }
        public string RewardTitle { get; set; }
        public string RewardCode { get; set; }
        public string OrderDetailStatus { get; set; }
    }

    #endregion


    #region   RESPONSE
   
    /// <summary>
    /// The access and refresh tokens each appear in PascalCase and in lower-case underscore form.
    /// Nothing here decides which one a response fills, so code reading a token should check both.
    /// </summary>
    public class CreateTokenResponse
    {
        public string Username { get; set; }
        public string AccessToken { get; set; }
        public string access_token { get; set; }
        public string token_type { get; set; }
        public string RefreshToken { get; set; }
        public string refresh_token { get; set; }
        public string AccessTokenExpiration { get; set; }
        /// <summary>
        /// A float count of seconds, while the two Expiration properties hold their times as
        /// unparsed strings.
        /// </summary>
        public float expires_in { get; set; }
        public string RefreshTokenExpiration { get; set; }
        public bool Success { get; set; }
        public bool RequireSsl { get; set; }
        public bool IsPasswordExpired { get; set; }
        public string TenantId { get; set; }
        public string TenantName { get; set; }
    }

        /// <summary>
        /// Balance summary holding eight separate lists, one per combination of pending, pooling
        /// and scheduled-expiring. Any of the lists may be null when it is absent from a payload.
        /// </summary>
        public class GetPointBalanceResponse
    {
        public string ProfileId { get; set; }
        public bool CanRedeem { get; set; }
        public bool PendingPointsEnabled { get; set; }
        public string DefaultPointTypeId { get; set; }
        public List<pointsBalance> PointsBalance { get; set; }
        public List<pendingPointsBalance> PendingPointsBalance { get; set; }
        public List<poolingPointsBalance> PoolingPointsBalance { get; set; }
        public List<pendingPoolingPointsBalance> PendingPoolingPointsBalance { get; set; }
        public List<scheduledExpiringPointsBalance> ScheduledExpiringPointsBalance { get; set; }
        public List<pendingScheduledExpiringPointsBalance> PendingScheduledExpiringPointsBalance { get; set; }
        public List<scheduledExpiringPoolingPointsBalance> ScheduledExpiringPoolingPointsBalance { get; set; }
        public List<pendingScheduledExpiringPoolingPointsBalance> PendingScheduledExpiringPoolingPointsBalance { get; set; }
        public bool ProgramPointsExpireIndicator { get; set; }
    }

    /// <summary>
    /// PointAmount is decimal here but float in every other balance variant, so combining amounts
    /// across lists needs an explicit conversion.
    /// </summary>
    public class pointsBalance
    {
        public decimal PointAmount { get; set; }
        public string PointTypeShortDescription { get; set; }
        public string PointTypeId { get; set; }
        public string PointTypeCode { get; set; }
    }

    public class pendingPointsBalance
    {
        public float PointAmount { get; set; }
        public string PointTypeShortDescription { get; set; }
        public string PointTypeId { get; set; }
        public string PointTypeCode { get; set; }
    }

    public class poolingPointsBalance
    {
        public float PointAmount { get; set; }
        public string PointTypeShortDescription { get; set; }
        public string PointTypeId { get; set; }
        public string PointTypeCode { get; set; }
    }

    public class pendingPoolingPointsBalance
    {
        public float PointAmount { get; set; }
        public string PointTypeShortDescription { get; set; }
        public string PointTypeId { get; set; }
        public string PointTypeCode { get; set; }
    }

    /// <summary>
    /// The four scheduled-expiring variants carry no PointTypeCode, so match them to other balances
    /// by PointTypeId.
    /// </summary>
    public class scheduledExpiringPointsBalance
    {
        public float PointAmount { get; set; }
        public string PointTypeShortDescription { get; set; }
        public string PointTypeId { get; set; }
    
    }

    public class pendingScheduledExpiringPointsBalance
    {
        public float PointAmount { get; set; }
        public string PointTypeShortDescription { get; set; }
        public string PointTypeId { get; set; }
    }

    public class scheduledExpiringPoolingPointsBalance
    {
        public float PointAmount { get; set; }
        public string PointTypeShortDescription { get; set; }
        public string PointTypeId { get; set; }
    }

    public class pendingScheduledExpiringPoolingPointsBalance
    {
        public float PointAmount { get; set; }
        public string PointTypeShortDescription { get; set; }
        public string PointTypeId { get; set; }
    }



    /// <summary>
    /// Profile record found by card number. Every date in it, such as JoinDate, TierStartDate and
    /// ActivityDate, is kept as a raw string, so comparing or sorting dates needs parsing first.
    /// </summary>
    public class GetProfileByCardNumber
    {
        public string ProfileId { get; set; }
        public string FirstName { get; set; }
        public string SourceFirstName { get; set; }
        public string LastName { get; set; }
        public string SourceLastName { get; set; }
        public bool GlobalOptOut { get; set; }
        public string CompanyName { get; set; }
        public string Country { get; set; }
        /// <summary>
        /// Addresses, Emails, Phones and PostingKeys are all uninitialised and may be null.
        /// </summary>
        public List<addresses> Addresses { get; set; }
        public List<emails> Emails { get; set; }
        public List<phones> Phones { get; set; }
        public string ProgramCode { get; set; }
        public string SourceCode { get; set; }
        public string EnrollmentStatus { get; set; }
        public string JoinDate { get; set; }
        public string EnrollChannelCode { get; set; }
        public string TierCode { get; set; }
        public string TierName { get; set; }
        public string TierStartDate { get; set; }
        public string CardNumber { get; set; }
        public string Status { get; set; }
        public bool TermsConditionsAcceptedInd { get; set; }
        public string TermsConditionsAcceptedDate { get; set; }
        public string AccountSourceCode { get; set; }
        public string SourceAccountNumber { get; set; }
        public string BrandOrgCode { get; set; }
        public string OrigActivityDate { get; set; }
        public string ActivityDate { get; set; }
        public bool AutoRewardOptInInd { get; set; }
        public bool IsTestProfile { get; set; }
        public List<postingKeys> PostingKeys { get; set; }
        public string CreateUser { get; set; }
        public string CreateDate { get; set; }
        public string UpdateUser { get; set; }
        public string UpdateDate { get; set; }
        public jsonExternalDataGPBCN JsonExternalData { get; set; }
        /// <summary>
        /// A decimal amount, the same numeric type as pointsBalance.PointAmount.
        /// </summary>
        public decimal PointAmount { get; set; }
    }

    /// <summary>
    /// Each address pairs a current value with a Source counterpart, for example City with
    /// SourceCity, and both are kept side by side without being reconciled.
    /// </summary>
    public class addresses
    {
        public string ProfileId { get; set; }
        public string AddressId { get; set; }
        public string AddressLine1 { get; set; }
        public string SourceAddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string SourceAddressLine2 { get; set; }
        public string City { get; set; }
        public string SourceCity { get; set; }
        public string StateCode { get; set; }
        public string SourceStateCode { get; set; }
        public string CountryCode { get; set; }
        public string SourceCountryCode { get; set; }
        public string PostalCode { get; set; }
        public string SourcePostalCode { get; set; }
        public string ChannelCode { get; set; }
        public bool IsPreferred { get; set; }
        public string DeliveryStatus { get; set; }
        public string DeliveryStatusDescription { get; set; }
        public bool DoNotStandardize { get; set; }
        public string AccountSourceCode { get; set; }
        public string SourceAccountNumber { get; set; }
        public string BrandOrgCode { get; set; }
        public string ActivityDate { get; set; }
        public string Status { get; set; }
        public string CreateUser { get; set; }
        public string CreateDate { get; set; }
        public string UpdateUser { get; set; }
        public string UpdateDate { get; set; }
    }

    public class emails
    {
        public string EmailAddress { get; set; }
    }

    public class phones
    {
        public string PhoneNumber { get; set; }
    }

    /// <summary>
    /// Declares no properties, so an item carries no data and only the list's count is observable.
    /// </summary>
    public class postingKeys
    {
    }

    /// <summary>
    /// Extra profile fields whose upper-case property names are the keys they map to by name.
    /// </summary>
    public class jsonExternalDataGPBCN
    {
        public string SECONDARY_FIRST_NAME { get; set; }
        public string SECONDARY_LAST_NAME { get; set; }
        public string SECONDARY_EMAIL { get; set; }
        public string CATALOG_SEGMENT { get; set; }
    }

    /// <summary>
    /// Vendor order reference sent inside PlaceOrderRequest.JsonExternalData.
    /// </summary>
    public class jsonExternalDataPO
    {
        public string VendorOrderId { get; set; }
    }

    /// <summary>
    /// Per-line counterpart of jsonExternalDataPO, but requestOrderDetails has no property of this
    /// type.
    /// </summary>
    public class jsonExternalDataOD
    {
        public string VendorOrderDetailId { get; set; }
    }

    /// <summary>
    /// A generic name, description and value triple, all kept as strings.
    /// </summary>
    public class customData
    {
        public string CustomDataName { get; set; }
        public string CustomDataDescription { get; set; }
        public string CustomDataValue { get; set; }
    }

    /// <summary>
    /// Status change for an existing order, which is identified only by OrderId. OrderStatusDate is
    /// a string, so the caller supplies it already formatted.
    /// </summary>
    public class UpdateOrderRequest
    {
        public string OrderId { get; set; }
        public string OrderStatus { get; set; }
        public string OrderStatusDate { get; set; }
    }

    /// <summary>
    /// Its OrderId is the same field by which UpdateOrderRequest and UpdateOrderResponse identify
    /// an order.
    /// </summary>
    public class PlaceOrderResponse
    {
        public string OrderId { get; set; }
    }

    /// <summary>
    /// Returns ProfileId alongside the order fields, which UpdateOrderRequest does not send.
    /// </summary>
    public class UpdateOrderResponse
    {
        public string ProfileId { get; set; }
        public string OrderId { get; set; }
        public string OrderStatus { get; set; }
        public string OrderStatusDate { get; set; }
    }
    /// <summary>
    /// Error body with both code and message kept as strings, so callers compare ErrorCode as text.
    /// </summary>
    public class PriravikErrors
    {
        public string ErrorCode { get; set; } 
        public string Message { get; set; } 
    }

    #endregion
}
