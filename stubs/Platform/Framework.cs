// Stand-in for the host platform's assembly, which loads this plug-in and can't be had here.
// It holds only the framework types and members that PriraVikPointBankService uses.
using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using Maritz.MMS.Entities.Performance;
using Maritz.MMS.Entities.Performance.Interfaces;
using Maritz.MMS.Entities.PointsBank;

namespace MarsFramework.Entities
{
    public class ApplicationData
    {
    }

    public class ImplementationDataObject
    {
        public object MethodData { get; set; }
        public ApplicationData appData { get; set; }
        public IEvent iEvent { get; set; }
    }
}

namespace MarsFramework.Interfaces
{
    using MarsFramework.Entities;

    public interface IPointsBankImpl : IDisposable
    {
        AccountInfoSearchResult AccountInfo(ImplementationDataObject data);
        PointBalanceSearchResult PointBalance(ImplementationDataObject data);
        DemographicsSearchResult Demographics(ImplementationDataObject data);
        RedeemPointsSearchResult RedeemPoints(ImplementationDataObject data);
        CancelPointsSearchResult CancelPoints(ImplementationDataObject data);
        ReturnPointsSearchResult ReturnPoints(ImplementationDataObject data);
    }
}

namespace MarsFramework.API
{
    /// <summary>
    /// Status strings in the form "code|detailed message|status message".
    /// </summary>
    public static class ErrorFields
    {
        public const string SUCCESS = "100|The request was processed|Success";
        public const string FAIL = "200|The partner service refused the request|Failure";
        public const string TIMEOUT = "300|The partner service did not answer in time|Timeout";
        public const string SUBSYTEM_EXCEPTION = "400|The reply of the partner service could not be processed|Error";
        public const string PROCESS_FAILURE = "500|{ExternalServiceCallName} failed with {ErrorCode}: {ErrorDescription}|Error";
    }
}

namespace MarsFramework.Helpers
{
    /// <summary>
    /// Writes each log entry and each event as one line to standard error.
    /// </summary>
    public static class EventServiceHelper
    {
        public static void MakeLogEntry(string title, IEvent iEvent, string source, string message, Severity severity)
        {
            Console.Error.WriteLine("LOG {0} {1} [{2}] {3}: {4}", severity, iEvent == null ? "" : iEvent.TransactionID.ToString(), source, title, message);
        }

        public static void MakeLogEntry(string title, IEvent iEvent, Exception exception, string source, Severity severity)
        {
            MakeLogEntry(title, iEvent, source, exception.ToString(), severity);
        }

        public static void CreateEvent(MMSEvent mmsEvent)
        {
            Console.Error.WriteLine("EVENT {0} {1} service {2} {3} {4:o} {5:o}", mmsEvent.TransactionID, mmsEvent.EventID, mmsEvent.ServiceID, mmsEvent.Mode, mmsEvent.StartDateTime, mmsEvent.EndDateTime);
        }

        public static int GetServiceIdFromServiceCode(string serviceCode)
        {
            return StringComparer.Ordinal.GetHashCode(serviceCode) & 0x7FFFFFFF;
        }
    }
}

namespace MarsFramework.Cryptography
{
    /// <summary>
    /// AES (CBC, PKCS7) with the key and IV read as Base64 from the AesKey and AesIV app settings.
    /// </summary>
    public static class AESEncryptionDecryption
    {
        public static string DecryptStringFromBytes_Aes(byte[] cipherText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Convert.FromBase64String(ConfigurationManager.AppSettings["AesKey"]);
                aes.IV = Convert.FromBase64String(ConfigurationManager.AppSettings["AesIV"]);
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                using (var reader = new StreamReader(new CryptoStream(new MemoryStream(cipherText), decryptor, CryptoStreamMode.Read)))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
