// Does the loading platform's part and no more: reads the platform request for an operation from
// a JSON file, calls PriraVikPointBankService through IPointsBankImpl and prints the result.
using System;
using System.IO;
using Maritz.MMS.Entities.Performance;
using Maritz.MMS.Entities.PointsBank;
using MarsFramework.Entities;
using MarsFramework.Interfaces;
using Newtonsoft.Json;
using PriraVik;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly two arguments are accepted, the operation name and then the request file, as
            // in PointBalance request.json; any other count prints the usage and exits with 2, the
            // same code as an unknown operation.
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Example.exe OPERATION REQUEST.json");
                return 2;
            }
            string json = File.ReadAllText(args[1]);
            // The request is wrapped as the platform would wrap it: empty application data and an
            // event that carries a new transaction id on each run.
            var data = new ImplementationDataObject
            {
                appData = new ApplicationData(),
                iEvent = new MMSEvent { TransactionID = Guid.NewGuid(), ClientName = "Example" }
            };
            object result;
            // The using block disposes the service once the single call returns.
            using (IPointsBankImpl bank = new PriraVikPointBankService())
            {
                // Each case parses the same JSON into the request type of its operation, stores it
                // as MethodData and calls the matching method; JSON of another shape still parses,
                // with unknown fields ignored and missing ones left null.
                switch (args[0])
                {
                    case "AccountInfo":
                        data.MethodData = JsonConvert.DeserializeObject<ParticipantIdentity>(json);
                        result = bank.AccountInfo(data);
                        break;
                    case "PointBalance":
                        data.MethodData = JsonConvert.DeserializeObject<ParticipantIdentity>(json);
                        result = bank.PointBalance(data);
                        break;
                    case "Demographics":
                        data.MethodData = JsonConvert.DeserializeObject<ParticipantIdentity>(json);
                        result = bank.Demographics(data);
                        break;
                    case "RedeemPoints":
                        data.MethodData = JsonConvert.DeserializeObject<RedeemPointsSearchOptions>(json);
                        result = bank.RedeemPoints(data);
                        break;
                    case "CancelPoints":
                        data.MethodData = JsonConvert.DeserializeObject<CancelPointsSearchOptions>(json);
                        result = bank.CancelPoints(data);
                        break;
                    case "ReturnPoints":
                        data.MethodData = JsonConvert.DeserializeObject<ReturnPointsSearchOptions>(json);
                        result = bank.ReturnPoints(data);
                        break;
                    // Operation names are matched case-sensitively, so anything else exits with 2
                    // and no call is made.
                    default:
                        Console.Error.WriteLine("unknown operation: " + args[0]);
                        return 2;
                }
            }
            // The whole search result, status included, goes to standard output as indented JSON.
            Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented));
            return 0;
        }
    }
}
