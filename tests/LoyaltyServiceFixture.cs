using System;
using System.IO;
using LoyaltyStandIn;
using Maritz.MMS.Entities.Performance;
using MarsFramework.Entities;
using Xunit;

namespace PriraVik.Tests
{
    /// <summary>
    /// Runs the loyalty web service stand-in, with its shipped data, at the address App.config names.
    /// </summary>
    public class LoyaltyServiceFixture : IDisposable
    {
        public LoyaltyServiceFixture()
        {
            Service = new LoyaltyService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "loyalty-data.json"));
            Service.Start();
        }

        public LoyaltyService Service { get; private set; }

        public void Dispose()
        {
            Service.Stop();
        }

        /// <summary>The platform's call data around a request.</summary>
        public static ImplementationDataObject Call(object methodData)
        {
            return new ImplementationDataObject
            {
                MethodData = methodData,
                appData = new ApplicationData(),
                iEvent = new MMSEvent { TransactionID = Guid.NewGuid(), ClientName = "tests" }
            };
        }
    }

    [CollectionDefinition("loyalty service")]
    public class LoyaltyServiceCollection : ICollectionFixture<LoyaltyServiceFixture>
    {
    }
}
