using System.Linq;
using Maritz.MMS.Entities.Core;
using Maritz.MMS.Entities.Participant;
using Maritz.MMS.Entities.PointsBank;
using MarsFramework.Interfaces;
using Xunit;
using static PriraVik.Tests.LoyaltyServiceFixture;

namespace PriraVik.Tests
{
    [Collection("loyalty service")]
    public class LookupTests
    {
        private readonly LoyaltyServiceFixture fixture;
        /// <summary>
        /// xUnit creates a new instance of the test class for each test, so each test gets its own
        /// service object.
        /// </summary>
        private readonly IPointsBankImpl bank = new PriraVikPointBankService();

        public LookupTests(LoyaltyServiceFixture fixture)
        {
            this.fixture = fixture;
        }

        private static ParticipantIdentity Account(string accountIdentifier)
        {
            return new ParticipantIdentity { accountIdentifier = accountIdentifier };
        }

        [Fact]
        public void AccountInfoMapsTheProfileAndBalance()
        {
            AccountInfoSearchResult result = bank.AccountInfo(Call(Account("6001000012345678")));

            Assert.Equal(100, result.status.StatusCode);
            Participant participant = result.participant;
            // The identifier comes back as the card number and the profile id joined by a colon, a
            // form that PointBalance also accepts below.
            Assert.Equal("6001000012345678:P1001", participant.participantIdentity.accountIdentifier);
            Assert.Equal("1250", participant.pointBalance.pointBalance);
            Assert.Equal("ann.lee@example.com", participant.contactInformation.contactInformation.emailAddress);
            Address address = participant.contactInformation.contactInformation.addresses.Single();
            Assert.Equal("12 Elm Street", address.addressLine1);
            Assert.Equal("Northwind Traders International Holdings", address.addressLine3);
            Assert.Equal("2175550101", participant.contactInformation.contactInformation.contactNumbers.Single().phoneNumber);
            // The two segment parameters are expected first and the passthroughs after them, in
            // this order; the next assertion matches them by position, with an empty group name
            // for the segments and PASSTHROUGH for the rest.
            Assert.Equal(new[] { "ProductSubSegment=Gold", "ProductSegment=GR", "SecondaryContactEmail=sam.lee@example.com", "SecondaryContactName=Sam", "TIER=GOLD" },
                participant.participantIdentity.accountParms.Select(p => p.parmName + "=" + p.parmValue));
            Assert.Equal(new[] { "", "", "PASSTHROUGH", "PASSTHROUGH", "PASSTHROUGH" },
                participant.participantIdentity.accountParms.Select(p => p.parmGroupName));
        }

        /// <summary>
        /// The combined card-and-profile identifier and the bare profile id are both expected to
        /// reach the same balance of 1250.
        /// </summary>
        [Theory]
        [InlineData("6001000012345678:P1001")]
        [InlineData("P1001")]
        public void PointBalanceReadsThePointsOfTheProfile(string accountIdentifier)
        {
            PointBalanceSearchResult result = bank.PointBalance(Call(Account(accountIdentifier)));

            Assert.Equal(100, result.status.StatusCode);
            Assert.Equal("1250", result.participant.pointBalance.pointBalance);
        }

        [Fact]
        public void DemographicsMapsTheContact()
        {
            DemographicsSearchResult result = bank.Demographics(Call(Account("6001000087654321:P1002")));

            Assert.Equal(100, result.status.StatusCode);
            var contact = result.participant.contactInformation.contactInformation;
            Assert.Equal("Bo", contact.contactName.firstName);
            Assert.Equal("Chen", contact.contactName.lastName);
            Assert.Equal("bo.chen@example.com", contact.emailAddress);
            Assert.Equal("Chen Bakery", contact.addresses.Single().addressLine3);
            Assert.Equal("Austin", contact.addresses.Single().city);
            Assert.Equal("5125550102", contact.contactNumbers.Single().phoneNumber);
            // Demographics is expected to leave the account identifier unset, even though the
            // request sent one.
            Assert.Null(result.participant.participantIdentity.accountIdentifier);
        }

        /// <summary>
        /// Two cards with different tiers, each expected to give its tier name as ProductSubSegment
        /// and its own ProductSegment code.
        /// </summary>
        [Theory]
        [InlineData("6001000087654321", "Platinum", "PNR")]
        [InlineData("6001000055550000", "Silver", "SC")]
        public void ProductSegmentComesFromTheCatalogSegmentElseTheTier(string card, string tierName, string segment)
        {
            AccountInfoSearchResult result = bank.AccountInfo(Call(Account(card)));

            var parms = result.participant.participantIdentity.accountParms;
            Assert.Equal(tierName, parms.Single(p => p.parmName == "ProductSubSegment").parmValue);
            Assert.Equal(segment, parms.Single(p => p.parmName == "ProductSegment").parmValue);
        }

        [Fact]
        public void AProfileWithoutEmailsOrSegmentKeepsItsNameAndPassthroughs()
        {
            AccountInfoSearchResult account = bank.AccountInfo(Call(Account("6001000044440000")));
            DemographicsSearchResult demographics = bank.Demographics(Call(Account("6001000044440000")));

            Assert.Equal(100, account.status.StatusCode);
            // Only the two passthrough parameters are expected, with no ProductSubSegment or
            // ProductSegment entries, while the last name is kept and the email stays null in both
            // results.
            Assert.Equal(new[] { "SecondaryContactEmail=max.egan@example.com", "TIER=BRONZE" },
                account.participant.participantIdentity.accountParms.Select(p => p.parmName + "=" + p.parmValue));
            Assert.Equal(100, demographics.status.StatusCode);
            foreach (Participant participant in new[] { account.participant, demographics.participant })
            {
                Assert.Equal("Egan", participant.contactInformation.contactInformation.contactName.lastName);
                Assert.Null(participant.contactInformation.contactInformation.emailAddress);
            }
        }

        [Fact]
        public void AnErrorBodyBecomesTheDisplayMessageOfAFailure()
        {
            AccountInfoSearchResult result = bank.AccountInfo(Call(Account("404")));

            Assert.Equal(200, result.status.StatusCode);
            Assert.Equal("Failure", result.status.StatusMessage);
            Assert.Equal("PROFILE_NOT_FOUND|No profile has card number 404.", result.status.DisplayMessage);
            Assert.Null(result.participant);
        }

        [Fact]
        public void AnUnreachableServiceIsAFailureWithTheErrorMessage()
        {
            // Stopping the listener makes the HTTP call fail, and the finally block starts it
            // again because every later test in the collection uses the same service.
            fixture.Service.Stop();
            try
            {
                PointBalanceSearchResult result = bank.PointBalance(Call(Account("P1001")));

                Assert.Equal(200, result.status.StatusCode);
                // The exact text is not asserted, only that some message is present.
                Assert.False(string.IsNullOrEmpty(result.status.DisplayMessage));
            }
            finally
            {
                fixture.Service.Start();
            }
        }

        [Fact]
        public void LookupsWithoutAnAccountIdentifierAreRejected()
        {
            // An empty identifier, a null request and a null identifier are each expected to give
            // the same required-field error, with Error as the status message.
            ServiceStatus[] statuses =
            {
                bank.AccountInfo(Call(Account(""))).status,
                bank.PointBalance(Call(null)).status,
                bank.Demographics(Call(Account(null))).status
            };

            foreach (ServiceStatus status in statuses)
            {
                Assert.Equal("Error", status.StatusMessage);
                Assert.Equal("RequiredFieldName accountIdentifier is missing", status.DetailedMessage.Single());
            }
        }
    }
}
