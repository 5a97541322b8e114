using MarsFramework.Entities;
using MarsFramework.Interfaces;
using Maritz.MMS.Entities.Performance;
using Maritz.MMS.Entities.PointsBank;
using PriraVik;
using Xunit;

namespace PriraVik.Tests
{
    public class AccountInfoTests
    {
        [Fact]
        public void EmptyAccountIdentifierIsRejected()
        {
            using (IPointsBankImpl bank = new PriraVikPointBankService())
            {
                var result = bank.AccountInfo(new ImplementationDataObject
                {
                    MethodData = new ParticipantIdentity { accountIdentifier = "" },
                    iEvent = new MMSEvent { ClientName = "tests" }
                });

                Assert.Contains("RequiredFieldName accountIdentifier is missing", result.status.DetailedMessage);
            }
        }
    }
}
