/*
 * Exercises the points bank's order operations against the shared loyalty service fixture:
 * redeeming points to place an order, cancelling it and returning it. Helpers build request
 * objects, pass them through the fixture's static Call and read results back from the bank or from
 * the orders the fixture's service recorded. Balances are read before and after each operation, so
 * the tests compare deltas rather than absolute values.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Maritz.MMS.Entities.Billing;
using Maritz.MMS.Entities.Participant;
using Maritz.MMS.Entities.PointsBank;
using MarsFramework.Interfaces;
using Newtonsoft.Json.Linq;
using Xunit;
using static PriraVik.Tests.LoyaltyServiceFixture;

namespace PriraVik.Tests
{
    /// <summary>
    /// xUnit shares one fixture instance across every class in this collection and runs them one
    /// after another, so recorded orders and balances persist between tests.
    /// </summary>
    [Collection("loyalty service")]
    public class OrderTests
    {
        /// <summary>
        /// The redeem and cancel helpers and the balance checks target this account; the return
        /// test uses a different one.
        /// </summary>
        private const string Account = "6001000055550000:P1003";
        private readonly LoyaltyServiceFixture fixture;
        private readonly IPointsBankImpl bank = new PriraVikPointBankService();

        public OrderTests(LoyaltyServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>An item line; each component is given as "name=value".</summary>
        private static Item Line(string sku, string quantity, params string[] components)
        {
            // Each component is split on '=' and the first two parts become name and value, so
            // "P_BASE=140" gives name P_BASE and value 140. A component without '=' throws when
            // c[1] is read.
            return new Item
            {
                catalogInformation = new CatalogInformation { catalogItemNumber = sku, catalogItemDescription = "Reward " + sku },
                itemInformation = new ItemInformation { quantity = quantity },
                pricingInformation = new PricingInformation
                {
                    billableComponents = new Collection<BillableComponent>(components.Select(c => c.Split('='))
                        .Select(c => new BillableComponent { componentName = c[0], componentValue = c[1] }).ToList())
                },
                shipToInformation = new ParticipantDemographics
                {
                    emailAddress = "cy.diaz@example.com",
                    contactName = new ContactName { firstName = "Cy", lastName = "Diaz" },
                    addresses = new Collection<Address> { new Address { addressLine1 = "77 Pine Avenue", city = "Denver", stateProvince = "CO", postalCode = "80201", countryCode = "usa" } },
                    contactNumbers = new Collection<ContactNumber> { new ContactNumber { phoneNumber = "3035550103" } }
                }
            };
        }

        /// <summary>
        /// With no items the collection is empty rather than null, which the "no items" validation
        /// case depends on.
        /// </summary>
        private static RedeemPointsSearchOptions Redemption(string accountIdentifier, string currentOrderId, params Item[] items)
        {
            return new RedeemPointsSearchOptions
            {
                participantIdentity = new ParticipantIdentity { accountIdentifier = accountIdentifier },
                redemptionDetails = new RedemptionDetails
                {
                    orderInformation = new OrderInformation { currentOrderId = currentOrderId },
                    redemptionInformation = new RedemptionInformation { pointAmount = 0 },
                    items = new Collection<Item>(items)
                }
            };
        }

        /// <summary>
        /// Cancellation always uses the default account; only the order reference varies.
        /// </summary>
        private static CancelPointsSearchOptions Cancellation(string orderId)
        {
            return new CancelPointsSearchOptions
            {
                participantIdentity = new ParticipantIdentity { accountIdentifier = Account },
                cancelDetails = new CancelDetails { cancelInformation = new CancelInformation { originalTransactionReferenceCode = orderId } }
            };
        }

        /// <summary>
        /// The balance comes back as a string and is parsed with int.Parse, so a non-integer
        /// balance throws here.
        /// </summary>
        private int Balance(string accountIdentifier)
        {
            return int.Parse(bank.PointBalance(Call(new ParticipantIdentity { accountIdentifier = accountIdentifier })).participant.pointBalance.pointBalance);
        }

        [Fact]
        public void RedeemPointsPlacesTheOrderAndTakesThePoints()
        {
            // The before-and-after comparison makes the test independent of what earlier tests in
            // the shared fixture spent.
            int before = Balance(Account);

            RedeemPointsSearchResult result = bank.RedeemPoints(Call(Redemption(Account, "WEB-1", Line("MUG-01", "2", "P_BASE=140"))));

            Assert.Equal(100, result.status.StatusCode);
            Assert.Equal(fixture.Service.Data.Orders.Last().OrderId, result.transactionInformation.transactionReferenceCode);
            // Two MUGs at 140 points each cost 2 × 140 = 280 points.
            Assert.Equal(before - 280, Balance(Account));
        }

        [Fact]
        public void LinesThatShareASkuBecomeOneOrderDetailPricedByTheFirstLine()
        {
            // The expected merge works as follows: both GC-25 lines combine to quantity 2 + 1 = 3.
            // The price comes from the first line's P_BASE 100 plus P_SHIP 20, which gives 120,
            // with CASH_TAX left out. The total is 3 × 120 = 360, and the third line's P_BASE 999
            // is ignored.
            bank.RedeemPoints(Call(Redemption(Account, "WEB-2",
                Line("GC-25", "2", "P_BASE=100", "CASH_TAX=5", "P_SHIP=20"),
                Line("MUG-01", "1", "P_BASE=140"),
                Line("GC-25", "1", "P_BASE=999"))));

            JObject received = fixture.Service.Data.Orders.Last().Request;
            Assert.Equal(new[] { "GC-25 3 120 360", "MUG-01 1 140 140" }, received["OrderDetails"].Select(d =>
                d["RewardCode"] + " " + d["Quantity"] + " " + (decimal)d["PriceInPoints"] + " " + (decimal)d["TotalPointsPaid"]));
            // The item address carries country "usa", and the request is expected to carry "US".
            Assert.Equal("US", (string)received["CountryCode"]);
            Assert.Equal("Cy Diaz", (string)received["ShipToName"]);
            Assert.Equal("WEB-2", (string)received["JsonExternalData"]["VendorOrderId"]);
        }

        [Fact]
        public void RedemptionChecksReportTheFirstFailingRule()
        {
            int orders = fixture.Service.Data.Orders.Count;
            // Each case removes one more field than the one before it, so the expected message
            // shows the order of the checks. Account identifier is checked first, then order id,
            // then item quantity, with an empty item list caught last. A quantity of "2.0" fails
            // the integer check.
            var cases = new[]
            {
                new { Request = Redemption(Account, "WEB-3"), Message = "There are no items in redemptionDetails" },
                new { Request = Redemption(Account, "WEB-3", Line("GC-25", "2.0", "P_BASE=100")), Message = "Item Reward GC-25 has invalid int value for quantity." },
                new { Request = Redemption(Account, "", Line("GC-25", "2.0", "P_BASE=100")), Message = "RequiredFieldName currentOrderId is missing" },
                new { Request = Redemption("", "", Line("GC-25", "2.0", "P_BASE=100")), Message = "RequiredFieldName accountIdentifier is missing" }
            };

            foreach (var c in cases)
            {
                RedeemPointsSearchResult result = bank.RedeemPoints(Call(c.Request));

                Assert.Equal("Error", result.status.StatusMessage);
                Assert.Equal(c.Message, result.status.DetailedMessage.Single());
            }
            // A failed validation must not record any order with the service.
            Assert.Equal(orders, fixture.Service.Data.Orders.Count);
        }

        [Fact]
        public void AnOrderAboveTheBalanceFailsWithTheServiceMessage()
        {
            RedeemPointsSearchResult result = bank.RedeemPoints(Call(Redemption(Account, "WEB-4", Line("TV-01", "1", "P_BASE=9999999"))));

            // A service-side failure reports status 200, not 100. Its display message takes the
            // form "CODE|text".
            Assert.Equal(200, result.status.StatusCode);
            Assert.StartsWith("INSUFFICIENT_POINTS|The order needs 9999999 points", result.status.DisplayMessage);
            // No transaction reference is returned when the order is refused.
            Assert.Null(result.transactionInformation);
        }

        [Fact]
        public void CancelPointsGivesThePointsBack()
        {
            int before = Balance(Account);
            string orderId = bank.RedeemPoints(Call(Redemption(Account, "WEB-5", Line("MUG-01", "1", "P_BASE=140")))).transactionInformation.transactionReferenceCode;

            CancelPointsSearchResult result = bank.CancelPoints(Call(Cancellation(orderId)));

            Assert.Equal(100, result.status.StatusCode);
            Assert.Equal(orderId, result.transactionInformation.transactionReferenceCode);
            // Cancelling restores the balance exactly, so the redeem-then-cancel pair leaves the
            // net change at zero.
            Assert.Equal(before, Balance(Account));
        }

        [Fact]
        public void ReturnPointsCancelsTheOrder()
        {
            // The balance lookup is given the bare "P1002", while the return request uses the full
            // identifier containing it. ORD-1002 must already exist in the fixture data, and it is
            // expected to refund 300 points.
            int before = Balance("P1002");

            ReturnPointsSearchResult result = bank.ReturnPoints(Call(new ReturnPointsSearchOptions
            {
                participantIdentity = new ParticipantIdentity { accountIdentifier = "6001000087654321:P1002" },
                returnDetails = new ReturnDetails { returnInformation = new ReturnInformation { originalTransactionReferenceCode = "ORD-1002" } }
            }));

            Assert.Equal(100, result.status.StatusCode);
            Assert.Equal(before + 300, Balance("P1002"));
        }

        [Fact]
        public void CancelOfAnUnknownOrderFailsWithTheServiceMessage()
        {
            // The message names the profile part of the account, P1003, not the full identifier.
            CancelPointsSearchResult result = bank.CancelPoints(Call(Cancellation("ORD-0")));

            Assert.Equal(200, result.status.StatusCode);
            Assert.Equal("ORDER_NOT_FOUND|Profile P1003 has no order ORD-0.", result.status.DisplayMessage);
        }
    }
}
