/*
 * Declares data-only types for a profile with its contact lists, point balances, point redemption
 * orders, order cancellation and error replies, with no behaviour of their own. GetProfileResponse
 * nests lists of addresses, emails and phones plus an external-data object, and
 * GetPointBalanceResponse holds eight lists whose element types all share the same four fields.
 * RedeemPointsRequest and CancelOrderRequest both carry a profileOrderCustomDataGroup of
 * name/value pairs. Every property is a public get/set auto-property with no initializer, so lists
 * and nested objects start as null, numbers at zero and flags at false until something sets them.
 */
using ObvifenCX.MarsEntities.Response.PointsAndRewards;
using System.Collections.Generic;

namespace DALBEREX
{
    /// <summary>
    /// Most name fields come in pairs, such as FirstName and SourceFirstName. Each half of a pair
    /// is an independent property, and nothing here keeps the two in step. Dates such as BirthDate,
    /// JoinDate and TierStartDate are plain strings, so no format is checked at this level and they
    /// must be parsed before they are compared or used in date arithmetic.
    /// </summary>
    public class GetProfileResponse
    {
        public string ProfileId { get; set; }
        public string ClientAccountId { get; set; }
        public string Prefix { get; set; }
        public string SourcePrefix { get; set; }
        public string FirstName { get; set; }
        public string SourceFirstName { get; set; }
        public string MiddleInit { get; set; }
        public string SourceMiddleInit { get; set; }
        public string LastName { get; set; }
        public string SourceLastName { get; set; }
        public string Suffix { get; set; }
        public string SourceSuffix { get; set; }
        /// <summary>
        /// GlobalOptOut is a bool while GlobalOptDate and GlobalOptSource are strings, and nothing
        /// ties them together, so a false flag can sit beside a filled-in date.
        /// </summary>
        public bool GlobalOptOut { get; set; }
        public string GlobalOptDate { get; set; }
        public string GlobalOptSource { get; set; }
        public string LanguageCode { get; set; }
        public string MaritalStatus { get; set; }
        public string Gender { get; set; }
        public string SourceGender { get; set; }
        public string BirthDate { get; set; }
        public string CompanyName { get; set; }
        public string Country { get; set; }
        public bool InLinkedPool { get; set; }
        public bool InBusinessLinkedPool { get; set; }
        /// <summary>
        /// Addresses, Emails and Phones have no initializer, so an unset list is null rather than
        /// empty, and looping over it without a null check throws.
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
        public string Username { get; set; }
        public string CardNumber { get; set; }
        public string Status { get; set; }
        public bool TermsConditionsAcceptedInd { get; set; }
        public string TermsConditionsAcceptedDate { get; set; }
        public string AccountSourceCode { get; set; }
        public string SourceAccountNumber { get; set; }
        public string BrandOrgCode { get; set; }
        public string ActivityDate { get; set; }
        /// <summary>
        /// The four file and record fields are long, so an unset value reads as 0, which looks the
        /// same as an explicit 0.
        /// </summary>
        public long CreateFileId { get; set; }
        public long CreateRecordNumber { get; set; }
        public long UpdateFileId { get; set; }
        public long UpdateRecordNumber { get; set; }
        public bool AutoRewardOptInInd { get; set; }
        public bool IsTestProfile { get; set; }
        public string GamerAlias { get; set; }
        public List<postingKeys> PostingKeys { get; set; }
        /// <summary>
        /// Typed as jsonExternalDataGetProfile, which is a separate class from the other
        /// jsonExternalData types below even where property names overlap.
        /// </summary>
        public jsonExternalDataGetProfile JsonExternalData { get; set; }
        /// <summary>
        /// PointAmount is a decimal held on the profile itself, apart from the balance lists in
        /// GetPointBalanceResponse, and nothing here keeps the two in agreement.
        /// </summary>
        public decimal PointAmount { get; set; }
    }
    /// <summary>
    /// Unlike emails and phones, each address carries its own ProfileId and create/update user and
    /// date fields.
    /// </summary>
    public class addresses
    {
        public string ProfileId { get; set; }
        public string AddressId { get; set; }
        public string AddressLine1 { get; set; }
        public string SourceAddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string SourceAddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string SourceAddressLine3 { get; set; }
        public string City { get; set; }
        public string SourceCity { get; set; }
        public string StateCode { get; set; }
        public string SourceStateCode { get; set; }
        public string CountryCode { get; set; }
        public string SourceCountryCode { get; set; }
        public string PostalCode { get; set; }
        public string SourcePostalCode { get; set; }
        public string ChannelCode { get; set; }
        public string LocationCode { get; set; }
        /// <summary>
        /// IsPreferred is set per address, and nothing here stops several entries in one list from
        /// being preferred, or none.
        /// </summary>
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
        public long CreateFileId { get; set; }
        public long CreateRecordNumber { get; set; }
        public long UpdateFileId { get; set; }
        public long UpdateRecordNumber { get; set; }
    }

    public class emails
    {
        public string EmailId { get; set; }
        public string EmailAddress { get; set; }
        public string SourceEmailAddress { get; set; }
        public string ChannelCode { get; set; }
        public string LocationCode { get; set; }
        public bool IsPreferred { get; set; }
        public string DeliveryStatus { get; set; }
        public string AccountSourceCode { get; set; }
        public string SourceAccountNumber { get; set; }
        public string BrandOrgCode { get; set; }
        public string ActivityDate { get; set; }
        public long CreateFileId { get; set; }
        public long CreateRecordNumber { get; set; }
        public long UpdateFileId { get; set; }
        public long UpdateRecordNumber { get; set; }
        public string Status { get; set; }
    }

    public class phones
    {
        public string PhoneId { get; set; }
        public string PhoneNumber { get; set; }
        public string SourcePhoneNumber { get; set; }
        public string PhoneCountryCode { get; set; }
        public bool AcceptsText { get; set; }
        /// <summary>
        /// Frequency is a long, while NeverBefore and NeverAfter are strings, so any range between
        /// them has to be parsed and checked by the caller.
        /// </summary>
        public long Frequency { get; set; }
        public string NeverBefore { get; set; }
        public string NeverAfter { get; set; }
        public string ChannelCode { get; set; }
        public string LocationCode { get; set; }
        public bool IsPreferred { get; set; }
        public string DeliveryStatus { get; set; }
        public string AccountSourceCode { get; set; }
        public string SourceAccountNumber { get; set; }
        public string BrandOrgCode { get; set; }
        public string ActivityDate { get; set; }
        public long CreateFileId { get; set; }
        public long CreateRecordNumber { get; set; }
        public long UpdateFileId { get; set; }
        public long UpdateRecordNumber { get; set; }
        public string Status { get; set; }
    }

    /// <summary>
    /// RedemptionsAllowedInd, IsUSResident, CurrentBalance and LoyaltyBalance are strings even
    /// though ElectronicDisclosure and IsPrimary are bools. Callers must parse those strings
    /// themselves, and an unset one is null, not false or zero.
    /// </summary>
    public class jsonExternalDataGetProfile
    {
        public string AccountNumber { get; set; }
        public string GroupCode { get; set; }
        public string CardType { get; set; }
        public string AccountStatus { get; set; }
        public string AccountStatusDesc { get; set; }
        public bool ElectronicDisclosure { get; set; }
        public bool IsPrimary { get; set; }
        public string IssuerName { get; set; }
        public string AnniversaryDate { get; set; }
        public string RelationshipStatus { get; set; }
        public string RedemptionsAllowedInd { get; set; }
        public string IsUSResident { get; set; }
        public string CurrentBalance { get; set; }
        public string LoyaltyBalance { get; set; }
        public string LinkRole { get; set; }
        public string ProgramType { get; set; }
        
    }

    /// <summary>
    /// The eight balance lists each use their own element type, although all eight types have the
    /// same four properties. Code written for one list type does not accept the others unless the
    /// entries are mapped across.
    /// </summary>
    public class GetPointBalanceResponse
    {
        public string ProfileId { get; set; }
        public bool CanRedeem { get; set; }
        public bool PendingPointsEnabled { get; set; }
        public string DefaultPointTypeId { get; set; }
        /// <summary>
        /// ScheduledExpirationDate is a string, separate from the per-entry amounts in
        /// ScheduledExpiringPointsBalance; nothing here relates the two.
        /// </summary>
        public string ScheduledExpirationDate { get; set; }
        public List<pointsBalance> PointsBalance { get; set; }
        public List<pendingPointsBalances> PendingPointsBalance { get; set; }
        public List<poolingPointsBalance> PoolingPointsBalance { get; set; }
        public List<pendingPoolingPointsBalance> PendingPoolingPointsBalance { get; set; }
        public List<scheduledExpiringPointsBalance> ScheduledExpiringPointsBalance { get; set; }
        public List<pendingScheduledExpiringPointsBalance> PendingScheduledExpiringPointsBalance { get; set; }
        public List<scheduledExpiringPoolingPointsBalance> ScheduledExpiringPoolingPointsBalance { get; set; }
        public List<pendingScheduledExpiringPoolingPointsBalance> PendingScheduledExpiringPoolingPointsBalance { get; set; }
        public bool ProgramPointsExpireIndicator { get; set; }
    }

    /// <summary>
    /// PointAmount is decimal, so fractional amounts add up exactly: entries of 10.5 and 2.25 sum
    /// to 12.75 with no binary rounding. PointTypeId and PointTypeCode are two independent strings.
    /// </summary>
    public class pointsBalance
    {
        public decimal PointAmount { get; set; }
        public string PointTypeShortDescription { get; set; }
        public string PointTypeId { get; set; }
        public string PointTypeCode { get; set; }
    }

    public class pendingPointsBalances
    {
        public decimal PointAmount { get; set; }
        public string PointTypeShortDescription { get; set; }
        public string PointTypeId { get; set; }
        public string PointTypeCode { get; set; }
    }

    public class poolingPointsBalance
    {
        public decimal PointAmount { get; set; }
        public string PointTypeShortDescription { get; set; }
        public string PointTypeId { get; set; }
        public string PointTypeCode { get; set; }
    }
    public class pendingPoolingPointsBalance
    {
        public decimal PointAmount { get; set; }
        public string PointTypeShortDescription { get; set; }
        public string PointTypeId { get; set; }
        public string PointTypeCode { get; set; }
    }
    public class scheduledExpiringPointsBalance
    {
        public decimal PointAmount { get; set; }
        public string PointTypeShortDescription { get; set; }
        public string PointTypeId { get; set; }
        public string PointTypeCode { get; set; }
    }
    public class pendingScheduledExpiringPointsBalance
    {
        public decimal PointAmount { get; set; }
        public string PointTypeShortDescription { get; set; }
        public string PointTypeId { get; set; }
        public string PointTypeCode { get; set; }
    }
    public class scheduledExpiringPoolingPointsBalance
    {
        public decimal PointAmount { get; set; }
        public string PointTypeShortDescription { get; set; }
        public string PointTypeId { get; set; }
        public string PointTypeCode { get; set; }
    }
    public class pendingScheduledExpiringPoolingPointsBalance
    {
        public decimal PointAmount { get; set; }
        public string PointTypeShortDescription { get; set; }
        public string PointTypeId { get; set; }
        public string PointTypeCode { get; set; }
    }

    /// <summary>
    /// The order's status, its line items, its custom name/value data and its external data travel
    /// together in one object. OrderDetails and the two nested objects are null unless set.
    /// </summary>
    public class RedeemPointsRequest
    {
        public string OrderStatus { get; set; }
        public List<orderDetailsRedeem> OrderDetails {get; set;}
        public profileOrderCustomDataGroup ProfileOrderCustomDataGroup { get; set; }
        public jsonExternalDataRedeemPoints JsonExternalData { get; set; }
    }

    public class orderDetailsRedeem
    {
        public string CategoryCode { get; set; }
        /// <summary>
        /// VariablePoint is an int, while ItemPoints in the nested external data is a string. The
        /// two are not linked, and an int holds at most 2,147,483,647.
        /// </summary>
        public int VariablePoint { get; set; }
        public jsonExternalDataOrderDetails JsonExternalData { get; set; }
    }
    public class jsonExternalDataOrderDetails
    {
        public string ItemNumber { get; set; }
        public string ItemDescription { get; set; }
        public string ItemPoints { get; set; }
        public string ItemStatus { get; set; }
        public string OrderLineNumber { get; set; }
        public string TravelBookingUrl { get; set; }
        /// <summary>
        /// ItemQuantity is the only int among these fields; the other item values, including
        /// ItemPoints, are strings.
        /// </summary>
        public int ItemQuantity { get; set; }
    }
    public class jsonExternalDataRedeemPoints
    {
        /// <summary>
        /// PointsCharged is a string, not a number, so any total has to be parsed before
        /// arithmetic.
        /// </summary>
        public string PointsCharged { get; set; }
        public string BookingChannel { get; set; }
    }

    /// <summary>
    /// The same jsonExternalDataOrderDetails type serves request line items and response order
    /// details, so changing that class changes both shapes.
    /// </summary>
    public class orderDetailsResponse
    {
        public string ProgramCode { get; set; }
        public string ProfileId { get; set; }
        public string OrderId { get; set; }
        public string OrderDetailId { get; set; }
        public string RewardId { get; set; }
        public bool CertificateInd { get; set; }
        public int Quantity { get; set; }
        /// <summary>
        /// PriceInPoints and TotalPointsPaid are long, wider than the int VariablePoint on the
        /// request side, and RetailValue is decimal.
        /// </summary>
        public long PriceInPoints { get; set; }
        public long TotalPointsPaid { get; set; }
        public string RewardTitle { get; set; }
        public string RewardDescription { get; set; }
        public string RewardFullImageName { get; set; }
        public string AccountSourceCode { get; set; }
        public string SourceAccountNumber { get; set; }
        public string BrandOrgCode { get; set; }
        public string ActivityDate { get; set; }
        public bool ShippingInfoRequired { get; set; }
        public string PointTypeShortDescription { get; set; }
        public string RewardCode { get; set; }
        public string RewardType { get; set; }
        public string OrderDetailStatus { get; set; }
        public string OrderDetailStatusDescription { get; set; }
        public string OrderDetailStatusDate { get; set; }
        public string CertificateStatus { get; set; }
        public decimal RetailValue { get; set; }
        public string PointTypeCode { get; set; }
        public string Status { get; set; }
        public string CreateUser { get; set; }
        public string CreateDate { get; set; }
        public string UpdateUser { get; set; }
        public string UpdateDate { get; set; }
        public jsonExternalDataOrderDetails JsonExternalData { set; get; }
    }

    /// <summary>
    /// Same layout as profileOrderCustomDataGroup, but its entries are customDataPOCDG, which add a
    /// description and a Reference.
    /// </summary>
    public class profileOrderCustomDataGroupResponse
    {
        public string EntityName { get; set; }
        public List<customDataPOCDG> CustomData { get; set; }
    }
    public class customDataPOCDG
    {
        public string CustomDataName { get; set; }
        public string CustomDataDescription { get; set; }
        public string CustomDataValue { get; set; }
        public reference Reference { get; set; }
    }

    /// <summary>
    /// Has the same two string properties as jsonExternalDataRedeemPoints but is a separate type,
    /// so values must be copied field by field between them.
    /// </summary>
    public class jsonExternalDataResponse
    {
        public string PointsCharged { get; set; }
        public string BookingChannel { get; set; }
    }

    /// <summary>
    /// Carries the same profileOrderCustomDataGroup type as RedeemPointsRequest, so custom data
    /// built for a redemption can be reused here.
    /// </summary>
    public class CancelOrderRequest
    {
        public string OrderId { get; set; }
        public string OrderStatus { get; set; }
        public profileOrderCustomDataGroup ProfileOrderCustomDataGroup { get; set; }
    }

    public class CancelOrderResponse
    {
        public string OrderId { get; set; }
    }

    /// <summary>
    /// Reply to the rewards order. OrderId is the id the service gave the new order.
    /// </summary>
    public class ProfileRewardsResponse
    {
        public string OrderId { get; set; }
    }

    /// <summary>
    /// Holds an EntityName plus a list of name/value pairs whose values are all strings. Duplicate
    /// names are not prevented, and CustomData is null unless set.
    /// </summary>
    public class profileOrderCustomDataGroup
    {
        public string EntityName { get; set; }
        public List<customData> CustomData { get; set; }
    }

    public class customData
    {
        public string CustomDataName { get; set; }
        public string CustomDataValue { get; set; }
    }
    /// <summary>
    /// ModelState is null unless set. Each ModelStateItem holds only a Message, so individual
    /// errors carry no code of their own apart from the outer ErrorCode.
    /// </summary>
    public class DALBEREXErrors
    {
        public string ErrorCode { get; set; }
        public string Message { get; set; }
        public List<ModelStateItem> ModelState { get; set; }
    }
    public class ModelStateItem
    {
        public string Message { get; set; }
    }
}
