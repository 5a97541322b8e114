// Starts the loyalty web service stand-in and serves until it is stopped.
using System;
using System.IO;
using System.Threading;

namespace LoyaltyStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string dataFile = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "loyalty-data.json");
            var service = new LoyaltyService(dataFile);
            service.Start();
            Console.WriteLine("Loyalty web service stand-in listening on " + service.Data.Prefix);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
