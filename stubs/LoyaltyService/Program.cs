// Starts the loyalty web service stand-in and serves until it is stopped.
using System;
using System.IO;
using System.Threading;

namespace LoyaltyStandIn
{
    public static class Program
    {
        public static void Main()
        {
            var service = new LoyaltyService(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "loyalty-data.json"));
            service.Start();
            Console.WriteLine("Loyalty web service stand-in listening on " + service.Data.Prefix);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
