/*
 * Runs each operation through Host.Call, which takes a lambda that picks the IPointsBankImpl
 * method and the request to send, and then checks the status code and the fields mapped into the
 * result. Tests that change balances read them with Host.Balance before and after and compare the
 * two numbers. The redeem, cancel and return tests each use a different account, so one test's
 * balance change can't shift another test's before and after figures. The Collection attribute
 * puts these tests in one xUnit collection, so they don't run in parallel with other tests in that
 * collection.
 */
using System.Linq;
using Obvifen.MMS.Entities.Participant;
using Obvifen.MMS.Entities.PointsBank;
using Xunit;

namespace DALBEREX.Tests
{
    /// <summary>
    /// One test an operation, each through IPointsBankImpl against the service stand-in.
    /// </summary>
    [Collection("DALBEREX service")]
    public class OperationTests
    {
        /// <summary>
        /// Account identifiers have two parts separated by a colon. The tests expect AccountInfo to
        /// find the member by the first part and PointBalance to find it by the second.
        /// </summary>
        const string Finn = "700100006:2f9a5b4c-6d8e-4fa0-b1c2-3d4e5f607182";
        // A zero pooling balance, an empty points balance list and empty address, phone and email lists.
        const string Gus = "700100007:3a0b6c5d-7e9f-4ab1-c2d3-4e5f60718293";

        /// <summary>
        /// The request carries a stale second part, yet the test expects Ann's full identifier
        /// back, so the identifier is built from the profile that was found, with a single
        /// providerTransactionId parm attached.
        /// </summary>
        [Fact]
        public void AccountInfo_maps_profile_and_balance_found_by_the_reward_id()
        {
            var result = Host.Call((b, d) => b.AccountInfo(d), new ParticipantIdentity { accountIdentifier = "700100001:stale" });

            Assert.Equal(200, result.status.StatusCode);
            Assert.Equal(Host.Ann, result.participant.participantIdentity.accountIdentifier);
            Assert.Equal("5000", result.participant.pointBalance.pointBalance);
            var contact = result.participant.contactInformation.contactInformation;
            Assert.Equal("Ann", contact.contactName.firstName);
            Assert.Equal("Rivers", contact.contactName.lastName);
            Assert.Equal("12 Harbour Road", contact.addresses.Single().addressLine1);
            Assert.Equal("OR", contact.addresses.Single().stateProvince);
            Assert.Equal("5035550101", contact.contactNumbers.Single().phoneNumber);
            Assert.Equal("ann.rivers@example.com", contact.emailAddress);
            var parm = result.participant.participantIdentity.accountParms.Single();
            Assert.Equal("providerTransactionId", parm.parmName);
            Assert.False(string.IsNullOrEmpty(parm.parmValue));

            // For Gus the test expects a point balance of "0", null address and phone lists and an
            // email of "". Demographics for the same member expects a null email.
            var empty = Host.Call((b, d) => b.AccountInfo(d), new ParticipantIdentity { accountIdentifier = Gus });
            Assert.Equal(200, empty.status.StatusCode);
            Assert.Equal("0", empty.participant.pointBalance.pointBalance);
            Assert.Null(empty.participant.contactInformation.contactInformation.addresses);
            Assert.Null(empty.participant.contactInformation.contactInformation.contactNumbers);
            Assert.Equal("", empty.participant.contactInformation.contactInformation.emailAddress);
        }

        /// <summary>
        /// Demographics still creates a pointBalance object but is expected to leave its value
        /// null.
        /// </summary>
        [Fact]
        public void Demographics_maps_the_contact_details()
        {
            var result = Host.Call((b, d) => b.Demographics(d), new ParticipantIdentity { accountIdentifier = Host.Ann });

            Assert.Equal(200, result.status.StatusCode);
            var contact = result.participant.contactInformation.contactInformation;
            Assert.Equal("Ann", contact.contactName.firstName);
            Assert.Equal("Portland", contact.addresses.Single().city);
            Assert.Equal("5035550101", contact.contactNumbers.Single().phoneNumber);
            Assert.Equal("ann.rivers@example.com", contact.emailAddress);
            Assert.Null(result.participant.pointBalance.pointBalance);

            var empty = Host.Call((b, d) => b.Demographics(d), new ParticipantIdentity { accountIdentifier = Gus });
            Assert.Equal(200, empty.status.StatusCode);
            Assert.Equal("Gus", empty.participant.contactInformation.contactInformation.contactName.firstName);
            Assert.Null(empty.participant.contactInformation.contactInformation.emailAddress);
        }

        [Fact]
        public void PointBalance_reads_the_balance_by_the_profile_id()
        {
            // The first part is not a real account, yet the balance comes back as 5000, which
            // shows that only the part after the colon is used.
            Assert.Equal("5000", Host.Balance("not-an-account:2737af86-e1c6-47ac-9c73-4d510dc75fdf"));
            Assert.Equal("0", Host.Balance(Gus));
        }

        /// <summary>
        /// The request from Host.Redeem for Dev is expected to cost exactly 1500 points.
        /// </summary>
        [Fact]
        public void RedeemPoints_takes_the_order_points_off_the_balance()
        {
            decimal before = decimal.Parse(Host.Balance(Host.Dev));

            var result = Host.Call((b, d) => b.RedeemPoints(d), Host.Redeem(Host.Dev));

            Assert.Equal(200, result.status.StatusCode);
            Assert.False(string.IsNullOrEmpty(result.transactionInformation.transactionReferenceCode));
            Assert.False(string.IsNullOrEmpty(result.transactionInformation.providerTransactionId));
            Assert.Equal(before - 1500, decimal.Parse(Host.Balance(Host.Dev)));
        }

        /// <summary>
        /// The transactionReferenceCode returned by RedeemPoints serves as the order id for the
        /// cancel. The cancel is expected to echo it and restore the balance to its value before
        /// the redeem.
        /// </summary>
        [Fact]
        public void CancelPoints_puts_the_order_points_back()
        {
            decimal before = decimal.Parse(Host.Balance(Host.Eve));
            string orderId = Host.Call((b, d) => b.RedeemPoints(d), Host.Redeem(Host.Eve)).transactionInformation.transactionReferenceCode;

            var result = Host.Call((b, d) => b.CancelPoints(d), Host.Cancel(Host.Eve, orderId));

            Assert.Equal(200, result.status.StatusCode);
            Assert.Equal(orderId, result.transactionInformation.transactionReferenceCode);
            Assert.Equal(before, decimal.Parse(Host.Balance(Host.Eve)));
        }

        /// <summary>
        /// The order id from the redeem travels in originalTransactionReferenceCode. The return is
        /// expected to echo that id and restore the whole balance, just as a cancel does.
        /// </summary>
        [Fact]
        public void ReturnPoints_is_carried_out_as_a_cancel()
        {
            decimal before = decimal.Parse(Host.Balance(Finn));
            string orderId = Host.Call((b, d) => b.RedeemPoints(d), Host.Redeem(Finn)).transactionInformation.transactionReferenceCode;
            var request = new ReturnPointsSearchOptions
            {
                participantIdentity = new ParticipantIdentity { accountIdentifier = Finn },
                returnDetails = new ReturnDetails
                {
                    returnInformation = new ReturnInformation { invoiceId = "INV-2", originalTransactionReferenceCode = orderId },
                    returnOrderInformation = new OrderInformation { originalOrderId = "ORD-1", currentOrderId = "ORD-1" }
                }
            };

            var result = Host.Call((b, d) => b.ReturnPoints(d), request);

            Assert.Equal(200, result.status.StatusCode);
            Assert.Equal(orderId, result.transactionInformation.transactionReferenceCode);
            Assert.Equal(before, decimal.Parse(Host.Balance(Finn)));
        }

        /// <summary>
        /// An empty options object is enough here. The expected code and message are the first and
        /// third fields of ErrorFields.NOT_IMPLEMENTED.
        /// </summary>
        [Fact]
        public void IssuePoints_answers_not_implemented()
        {
            var result = Host.Call((b, d) => b.IssuePoints(d), new IssuePointsSearchOptions());

            Assert.Equal(501, result.status.StatusCode);
            Assert.Equal("Not Implemented", result.status.StatusMessage);
        }
    }
}
