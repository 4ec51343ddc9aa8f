/*
 * Checks the DALBEREX points-bank plug-in's rules through Host, which calls it the way the host
 * does, against the in-process service held by ServiceFixture. Input validation is checked on the
 * returned status messages. Redeem results are checked by reading the order the service recorded,
 * found by the transaction reference code the plug-in returns. Refusals from the service are
 * expected as status 400 with a "CODE|message" display text, and an unreachable service as status
 * 500. The test that stops the service restarts it in a finally block, so the rest of the shared
 * collection still has a running service.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Obvifen.MMS.Entities.Billing;
using Obvifen.MMS.Entities.Participant;
using Obvifen.MMS.Entities.PointsBank;
using Xunit;

namespace DALBEREX.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the operations rest on.
    /// </summary>
    [Collection("DALBEREX service")]
    public class RuleTests
    {
        /// <summary>
        /// Member identifiers used next to those on Host; Carla's balance is expected at 1200,
        /// below the 1500 points of the default Host.Redeem request, and the refusal test relies on
        /// that gap.
        /// </summary>
        const string Ben = "700100002:5b1e0c3d-8f2a-4c6e-9d7b-1a2b3c4d5e6f";
        const string Carla = "700100003:9c4d2e1f-3a5b-4c7d-8e9f-0a1b2c3d4e5f";

        /// <summary>
        /// One instance serves every class in the "DALBEREX service" collection, and xUnit runs the
        /// tests of one collection one at a time, so stopping the service in one test cannot race
        /// another.
        /// </summary>
        readonly ServiceFixture fixture;

        public RuleTests(ServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void Validation_names_the_missing_identifier()
        {
            var noAccount = Host.Call((b, d) => b.AccountInfo(d), new ParticipantIdentity { accountIdentifier = "" });
            var noClient = Host.Call((b, d) => b.AccountInfo(d), new ParticipantIdentity { accountIdentifier = Host.Ann }, "");

            Assert.Equal("Error", noAccount.status.StatusMessage);
            Assert.Equal(new[] { "RequiredFieldName accountIdentifier is missing" }, noAccount.status.DetailedMessage);
            // A failed validation leaves participant null, which Host.Balance turns into a null
            // balance.
            Assert.Null(noAccount.participant);
            Assert.Equal(new[] { "RequiredFieldName ClientIdentifier is missing" }, noClient.status.DetailedMessage);
        }

        [Fact]
        public void Redeem_validation_rejects_items_that_cannot_be_priced()
        {
            var noItems = Host.Redeem(Host.Dev);
            noItems.redemptionDetails.items.Clear();
            var fractionalQuantity = Host.Redeem(Host.Dev);
            // 1.5 is a number but not an integer, so the quantity check rejects it.
            fractionalQuantity.redemptionDetails.items[0].itemInformation.quantity = "1.5";
            var noPoints = Host.Redeem(Host.Dev);
            // With only X_TAX left, no component carries the P_ prefix, so nothing on the item can
            // be priced in points.
            noPoints.redemptionDetails.items[0].pricingInformation.billableComponents = new Collection<BillableComponent>
            {
                new BillableComponent { componentName = "X_TAX", componentValue = "40" }
            };

            Assert.Equal("There are no items in redemptionDetails", Host.Call((b, d) => b.RedeemPoints(d), noItems).status.DetailedMessage.Single());
            Assert.Equal("Item 1 has invalid integer value for quantity.", Host.Call((b, d) => b.RedeemPoints(d), fractionalQuantity).status.DetailedMessage.Single());
            Assert.Equal("There are no P_ components in PricingInformation", Host.Call((b, d) => b.RedeemPoints(d), noPoints).status.DetailedMessage.Single());
        }

        [Theory]
        [InlineData("QRT-12", "TRAVEL")]
        [InlineData("GC-25", "GIFT")]
        [InlineData("EC-25", "GIFT")]
        [InlineData("MDSE", "MERCH")]
        public void Redeem_order_sums_the_P_components_times_quantity_in_the_category_of_the_source_code(string sourceCode, string category)
        {
            var request = Host.Redeem(Host.Dev);
            var item = request.redemptionDetails.items[0];
            // Each source code is expected to map to the category given in the same InlineData
            // row.
            item.catalogInformation.sourceCode = sourceCode;
            // Worked example: P_BASE 60 and P_FEE 15 make the item 75 points, and X_TAX and the
            // non-numeric P_ODD are expected to add nothing. With the quantity of 2 from
            // Host.Redeem, the line comes to 150.
            item.pricingInformation.billableComponents[0].componentValue = "60";
            item.pricingInformation.billableComponents[1].componentValue = "15";
            item.pricingInformation.billableComponents.Add(new BillableComponent { componentName = "P_ODD", componentValue = "n/a" });

            // The transaction reference code doubles as the key of the recorded order in
            // Service.Orders.
            string orderId = Host.Call((b, d) => b.RedeemPoints(d), request).transactionInformation.transactionReferenceCode;

            var line = fixture.Service.Orders[orderId].OrderDetails.Single();
            Assert.Equal(category, line.CategoryCode);
            Assert.Equal(150, line.VariablePoint);
            Assert.Equal("75", line.JsonExternalData["ItemPoints"]);
            Assert.Equal(2, line.JsonExternalData["ItemQuantity"]);
            // TRIP-42 comes from the trip_id redeem parameter that Host.Redeem sets.
            Assert.Equal("TRIP-42", line.JsonExternalData["TravelBookingUrl"]);
        }

        [Fact]
        public void Redeem_of_a_changed_order_sends_one_line_of_the_configured_category_for_the_point_amount()
        {
            var request = Host.Redeem(Host.Dev);
            // A current order id that differs from the original ORD-1 marks the order as changed.
            // The item prices are then not used, and pointAmount 250 becomes the points of the
            // single line, with quantity 1.
            request.redemptionDetails.orderInformation.currentOrderId = "ORD-2";
            request.redemptionDetails.redemptionInformation.pointAmount = 250;

            string orderId = Host.Call((b, d) => b.RedeemPoints(d), request).transactionInformation.transactionReferenceCode;

            var line = fixture.Service.Orders[orderId].OrderDetails.Single();
            Assert.Equal("ADJUSTMENT", line.CategoryCode);
            Assert.Equal(250, line.VariablePoint);
            Assert.Equal(1, line.JsonExternalData["ItemQuantity"]);
            Assert.Equal("Order change", line.JsonExternalData["ItemDescription"]);
        }

        [Fact]
        public void A_positive_pooling_balance_wins_and_a_zero_one_falls_back_to_the_points_balance()
        {
            // Ben's account is read under client PNCCONSPTS, and both AccountInfo and PointBalance
            // are expected to report 8000.
            var accountInfo = Host.Call((b, d) => b.AccountInfo(d), new ParticipantIdentity { accountIdentifier = Ben }, "PNCCONSPTS");

            Assert.Equal("8000", accountInfo.participant.pointBalance.pointBalance);
            Assert.Equal("8000", Host.Balance(Ben, "PNCCONSPTS"));
            // Carla under the default TRAVEL client is expected at 1200, the value the refusal
            // test checks again afterwards.
            Assert.Equal("1200", Host.Balance(Carla));
        }

        [Fact]
        public void Only_client_PNCCONSPTS_reaches_an_RTL_PNT_member()
        {
            // Here the service refuses the request, not the plug-in's validation, so the status is
            // 400 rather than an Error status.
            var result = Host.Call((b, d) => b.AccountInfo(d), new ParticipantIdentity { accountIdentifier = Ben }, "TRAVEL");

            Assert.Equal(400, result.status.StatusCode);
            Assert.Equal("PROGRAM_MISMATCH|The profile is not in program RTL_TVL.", result.status.DisplayMessage);
        }

        [Fact]
        public void Service_refusals_come_back_as_FAIL_with_its_error_code_and_message()
        {
            var unknownAccount = Host.Call((b, d) => b.AccountInfo(d), new ParticipantIdentity { accountIdentifier = "799999999" });
            // The default redeem costs 2 × (600 + 150) = 1500 points against Carla's 1200, so the
            // service refuses it.
            var uncovered = Host.Call((b, d) => b.RedeemPoints(d), Host.Redeem(Carla));
            var unknownOrder = Host.Call((b, d) => b.CancelPoints(d), Host.Cancel(Host.Eve, "no-such-order"));

            Assert.Equal(400, unknownAccount.status.StatusCode);
            Assert.Equal("Failure", unknownAccount.status.StatusMessage);
            Assert.Equal("PROFILE_NOT_FOUND|No profile has account number 799999999.", unknownAccount.status.DisplayMessage);
            Assert.Equal(400, uncovered.status.StatusCode);
            Assert.Contains("INSUFFICIENT_POINTS", uncovered.status.DisplayMessage);
            Assert.Contains("The points balance does not cover the order.", uncovered.status.DisplayMessage);
            Assert.Null(uncovered.transactionInformation);
            Assert.Equal("ORDER_NOT_FOUND|No order no-such-order for this profile.", unknownOrder.status.DisplayMessage);
            // The refused redeem must not have debited anything, so Carla's balance is still 1200.
            Assert.Equal("1200", Host.Balance(Carla));
        }

        [Fact]
        public void A_service_that_is_not_there_gives_a_process_failure_naming_DALBEREX()
        {
            // Stopping the shared service leaves nothing listening on its port, which the plug-in
            // is expected to report as status 500.
            fixture.Service.Stop();
            try
            {
                var result = Host.Call((b, d) => b.PointBalance(d), new ParticipantIdentity { accountIdentifier = Host.Ann });

                Assert.Equal(500, result.status.StatusCode);
                Assert.Equal("500 ProcessingError in the call to DALBEREX.", result.status.DetailedMessage.Single());
            }
            finally
            {
                // Start builds a new service instance on the same port, so later tests in the
                // collection still have one.
                fixture.Start();
            }
        }
    }
}
