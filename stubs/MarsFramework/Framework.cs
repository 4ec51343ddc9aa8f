// Stand-in for the host platform's framework (MarsFramework.*): the plug-in interface, the data the
// host hands to each call, the status texts, the event log and the settings decryption. Only the
// members that the DALBEREX plug-in uses are here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using Obvifen.MMS.Entities.Core;
using Obvifen.MMS.Entities.Performance;
using Obvifen.MMS.Entities.Performance.Interfaces;
using Obvifen.MMS.Entities.PointsBank;

namespace MarsFramework
{
    /// <summary>
    /// Status texts in the form "code|detail|message". Words in braces in a detail are filled in
    /// by the caller.
    /// </summary>
    public static class ErrorFields
    {
        public const string SUCCESS = "200|The request was processed successfully.|Success";
        public const string FAIL = "400|The external service refused the request.|Failure";
        public const string PROCESS_FAILURE = "500|{ErrorCode} {ErrorDescription} in the call to {ExternalServiceCallName}.|Process Failure";
        public const string NOT_IMPLEMENTED = "501|The operation is not implemented by this provider.|Not Implemented";
        public const string SUBSYTEM_EXCEPTION = "502|The reply of the external service could not be processed.|Subsystem Exception";
        public const string TIMEOUT = "504|The external service did not answer in time.|Timeout";
    }

    public enum Severity
    {
        Trace,
        Error
    }
}

namespace MarsFramework.Entities
{
    /// <summary>
    /// What the host hands to each operation: its options, the calling application and the event.
    /// </summary>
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

    public interface IPointsBankImpl
    {
        AccountInfoSearchResult AccountInfo(ImplementationDataObject data);
        DemographicsSearchResult Demographics(ImplementationDataObject data);
        PointBalanceSearchResult PointBalance(ImplementationDataObject data);
        RedeemPointsSearchResult RedeemPoints(ImplementationDataObject data);
        CancelPointsSearchResult CancelPoints(ImplementationDataObject data);
        ReturnPointsSearchResult ReturnPoints(ImplementationDataObject data);
        IssuePointsSearchResult IssuePoints(ImplementationDataObject data);
        ReversePointsSearchResult ReversePoints(ImplementationDataObject data);
        TransactionSearchResult TransactionHistory(ImplementationDataObject data);
        HoldPointsSearchResult HoldPoints(ImplementationDataObject data);
        ServiceStausSearchResult ServiceStatusCheck(ImplementationDataObject data);
        AccountBalancesSearchResult AccountBalances(ImplementationDataObject data);
        TransactionExtendedSearchResult TransactionHistoryExtended(ImplementationDataObject data);
        AccountBalancesByDescriptionSearchResult AccountBalancesByDescription(ImplementationDataObject data);
    }
}

namespace MarsFramework.Helpers
{
    /// <summary>
    /// The platform's event log, written out through System.Diagnostics.Trace. An event may be null.
    /// </summary>
    public static class EventServiceHelper
    {
        private static readonly Dictionary<string, int> serviceIds = new Dictionary<string, int>();

        public static void MakeLogEntry(string title, IEvent evt, string source, object message, Severity severity)
        {
            Trace.WriteLine(string.Format("{0} {1} [{2}] {3}: {4}", severity, evt?.TransactionID, source, title, message));
        }

        public static void MakeLogEntry(string title, IEvent evt, Exception exception, string source, Severity severity)
        {
            MakeLogEntry(title, evt, source, exception, severity);
        }

        public static void CreateEvent(MMSEvent evt)
        {
            Trace.WriteLine(string.Format("Event {0} of {1}: service {2}, {3}", evt.EventID, evt.TransactionID, evt.ServiceID, evt.Mode));
        }

        public static int GetServiceIdFromServiceCode(string serviceCode)
        {
            lock (serviceIds)
            {
                if (!serviceIds.ContainsKey(serviceCode))
                    serviceIds[serviceCode] = serviceIds.Count + 1;
                return serviceIds[serviceCode];
            }
        }
    }
}

namespace MarsFramework.Cryptography
{
    /// <summary>
    /// Decrypts settings values kept as AES ciphertext (CBC, PKCS7) under this stand-in's own key
    /// and IV.
    /// </summary>
    public static class AESEncryptionDecryption
    {
        private static readonly byte[] Key = Convert.FromBase64String("q9bqKJb7Q2V3dXh6AbCdEfGhIjKlMnOpQrStUvWxYz0=");
        private static readonly byte[] IV = Convert.FromBase64String("Zm9yLXRoZS1zdGFuZC1pbg==");

        public static string DecryptStringFromBytes_Aes(byte[] cipherText)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(Key, IV))
            using (var stream = new CryptoStream(new MemoryStream(cipherText), decryptor, CryptoStreamMode.Read))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
