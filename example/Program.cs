// The host's part: creates the plug-in and calls one operation through IPointsBankImpl.
// Usage: Example.exe <Operation> <ClientIdentifier> <request.json>
using System;
using System.Collections.Generic;
using System.IO;
using DALBEREX;
using MarsFramework.Entities;
using MarsFramework.Interfaces;
using Newtonsoft.Json;
using Obvifen.MMS.Entities.Core;
using Obvifen.MMS.Entities.Participant;
using Obvifen.MMS.Entities.Performance;
using Obvifen.MMS.Entities.PointsBank;

static class Program
{
    /// <summary>
    /// Maps each operation name accepted on the command line to the type that its request JSON is
    /// deserialized into. Main also uses each key as a method name on IPointsBankImpl, so a key
    /// with no method of that name fails at the reflection call. AccountInfo, Demographics,
    /// PointBalance and AccountBalances all take a ParticipantIdentity.
    /// </summary>
    static readonly Dictionary<string, Type> MethodDataTypes = new Dictionary<string, Type>
    {
        { "AccountInfo", typeof(ParticipantIdentity) },
        { "Demographics", typeof(ParticipantIdentity) },
        { "PointBalance", typeof(ParticipantIdentity) },
        { "AccountBalances", typeof(ParticipantIdentity) },
        { "RedeemPoints", typeof(RedeemPointsSearchOptions) },
        { "CancelPoints", typeof(CancelPointsSearchOptions) },
        { "ReturnPoints", typeof(ReturnPointsSearchOptions) },
        { "IssuePoints", typeof(IssuePointsSearchOptions) },
        { "ReversePoints", typeof(ReversePointsSearchOptions) },
        { "TransactionHistory", typeof(TransactionSearchOptions) },
        { "HoldPoints", typeof(HoldPointsSearchOptions) },
        { "ServiceStatusCheck", typeof(ServiceStatusCheckSearchOptions) },
        { "TransactionHistoryExtended", typeof(TransactionExtendedSearchOptions) },
        { "AccountBalancesByDescription", typeof(AccountBalancesByDescriptionSearchOptions) },
    };

    /// <summary>
    /// Returns 2 on a usage error and 0 once the result is printed; it catches nothing, so a
    /// missing file, bad JSON or a failing operation ends the run with an unhandled exception.
    /// </summary>
    static int Main(string[] args)
    {
        // The dictionary uses the default ordinal comparer, so "accountinfo" is refused with the
        // usage text, the same as a missing argument.
        if (args.Length != 3 || !MethodDataTypes.ContainsKey(args[0]))
        {
            Console.Error.WriteLine("Usage: Example.exe <" + string.Join("|", MethodDataTypes.Keys) + "> <ClientIdentifier> <request.json>");
            return 2;
        }
        // The client identifier fills both ApplicationData.ClientIdentifier and the event's
        // ClientName, and each run gets a new TransactionID. A request file holding just null
        // gives a null MethodData.
        var data = new ImplementationDataObject
        {
            MethodData = JsonConvert.DeserializeObject(File.ReadAllText(args[2]), MethodDataTypes[args[0]]),
            appData = new ApplicationData { ClientIdentifier = args[1] },
            iEvent = new MMSEvent { TransactionID = Guid.NewGuid(), ClientName = args[1] }
        };
        // The result is serialized inside the using block, before the service is disposed.
        using (var service = new DALBEREXPointBankService())
        {
            // The interface's MethodInfo is invoked on the service object, so the call reaches
            // that object's implementation of the named member. An exception thrown inside the
            // operation arrives wrapped in a TargetInvocationException.
            object result = typeof(IPointsBankImpl).GetMethod(args[0]).Invoke(service, new object[] { data });
            // Serialization follows the runtime type of the result, so fields of the concrete
            // result class, such as participant, are written out.
            Console.WriteLine(JsonConvert.SerializeObject(result, Formatting.Indented));
        }
        return 0;
    }
}
