/*
 * Runs the DALBEREX service inside the test process and lets tests call the points-bank plug-in
 * the way its host would. ServiceFixture starts a DALBEREXService loaded from members.json on the
 * port of the CreateTokenEndPoint setting. ServiceCollection makes xUnit create that fixture once
 * for all classes in the "DALBEREX service" collection. Host wraps each request in an
 * ImplementationDataObject and calls the plug-in through IPointsBankImpl. It also supplies
 * ready-made redeem and cancel requests for the member identifiers it declares.
 */
using System;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using DALBEREX;
using MarsFramework.Entities;
using MarsFramework.Interfaces;
using Obvifen.MMS.Entities.Billing;
using Obvifen.MMS.Entities.Core;
using Obvifen.MMS.Entities.Participant;
using Obvifen.MMS.Entities.Performance;
using Obvifen.MMS.Entities.PointsBank;
using PointsService;
using Xunit;

namespace DALBEREX.Tests
{
    /// <summary>
    /// The DALBEREX service stand-in, started in-process on the port that src/App.config names.
    /// Tests that change balances use members of their own and compare against the balance before.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        /// <summary>
        /// Replaced by each Start, so after a restart tests reach the new instance through this
        /// property.
        /// </summary>
        public DALBEREXService Service { get; private set; }

        public ServiceFixture()
        {
            Start();
        }

        public void Start()
        {
            Service = new DALBEREXService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "members.json"));
            // Only the port of the CreateTokenEndPoint URL is used, so the service listens on the
            // port that setting points to.
            Service.Start(new Uri(ConfigurationManager.AppSettings["CreateTokenEndPoint"]).Port);
        }

        public void Dispose()
        {
            // Stops whichever instance Start created last.
            Service.Stop();
        }
    }

    /// <summary>
    /// An empty class whose attribute and interface tell xUnit to share one ServiceFixture across
    /// the collection.
    /// </summary>
    [CollectionDefinition("DALBEREX service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }

    /// <summary>
    /// Calls the plug-in the way the host does: a new DALBEREXPointBankService reached through
    /// IPointsBankImpl with an ImplementationDataObject.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// Ann is used for reads, Dev for redeems that record orders, and Eve for cancels.
        /// </summary>
        public const string Ann = "700100001:2737af86-e1c6-47ac-9c73-4d510dc75fdf";
        public const string Dev = "700100004:0d7e3f2a-4b6c-4d8e-9fa0-1b2c3d4e5f60";
        public const string Eve = "700100005:1e8f4a3b-5c7d-4e9f-a0b1-2c3d4e5f6071";

        public static T Call<T>(Func<IPointsBankImpl, ImplementationDataObject, T> operation, object methodData, string client = "TRAVEL")
        {
            // A new plug-in is created for each call and disposed when the operation returns, so
            // nothing in the plug-in carries over from one call to the next.
            using (var bank = new DALBEREXPointBankService())
                return operation(bank, new ImplementationDataObject
                {
                    MethodData = methodData,
                    appData = new ApplicationData { ClientIdentifier = client },
                    iEvent = new MMSEvent { TransactionID = Guid.NewGuid(), ClientName = client }
                });
        }

        public static string Balance(string accountIdentifier, string client = "TRAVEL")
        {
            var result = Call((b, d) => b.PointBalance(d), new ParticipantIdentity { accountIdentifier = accountIdentifier }, client);
            // Returns null when the call failed and no participant came back.
            return result.participant?.pointBalance.pointBalance;
        }

        /// <summary>
        /// A redeem of one item: P_BASE 600, P_FEE 150 and X_TAX 40, quantity 2, source code QRT.
        /// </summary>
        public static RedeemPointsSearchOptions Redeem(string accountIdentifier)
        {
            // Original and current order ids are both ORD-1, so the order counts as unchanged and
            // is priced from its items; pointAmount 1500 equals 2 × (600 + 150).
            return new RedeemPointsSearchOptions
            {
                participantIdentity = new ParticipantIdentity { accountIdentifier = accountIdentifier },
                redemptionDetails = new RedemptionDetails
                {
                    orderInformation = new OrderInformation { originalOrderId = "ORD-1", currentOrderId = "ORD-1" },
                    redemptionInformation = new RedemptionInformation
                    {
                        invoiceId = "INV-1",
                        pointAmount = 1500,
                        redeemParms = new Collection<AccountParm> { new AccountParm { parmName = "trip_id", parmValue = "TRIP-42" } }
                    },
                    items = new Collection<RedemptionItem>
                    {
                        new RedemptionItem
                        {
                            // Quantity is a string here, and a value that is not an integer fails
                            // redeem validation.
                            itemInformation = new ItemInformation { orderItemLineNumber = "1", quantity = "2" },
                            pricingInformation = new PricingInformation
                            {
                                billableComponents = new Collection<BillableComponent>
                                {
                                    new BillableComponent { componentName = "P_BASE", componentValue = "600" },
                                    new BillableComponent { componentName = "P_FEE", componentValue = "150" },
                                    new BillableComponent { componentName = "X_TAX", componentValue = "40" }
                                }
                            },
                            catalogInformation = new CatalogInformation { catalogItemNumber = "QRT-300", catalogItemDescription = "Hotel night", sourceCode = "QRT" }
                        }
                    }
                }
            };
        }

        public static CancelPointsSearchOptions Cancel(string accountIdentifier, string orderId)
        {
            // The order to cancel is named by originalTransactionReferenceCode, the same value a
            // redeem returns as its transaction reference code.
            return new CancelPointsSearchOptions
            {
                participantIdentity = new ParticipantIdentity { accountIdentifier = accountIdentifier },
                cancelDetails = new CancelDetails
                {
                    cancelInformation = new CancelInformation { invoiceId = "INV-1", originalTransactionReferenceCode = orderId },
                    cancelOrderInformation = new OrderInformation { originalOrderId = "ORD-1", currentOrderId = "ORD-1" }
                }
            };
        }
    }
}
