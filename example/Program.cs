// Collects three sweeps in one band and prints them: dotnet run --project example -- 2.4|5|6|dual
using TelriNia;

// Exactly one argument selects the start method; no argument, extra arguments or an unknown band
// give null and lead to the usage exit.
Action<WiPryClarityCli> startCollecting = (args.Length == 1 ? args[0] : null) switch {
    "2.4" => cli => cli.StartCollect2_4GHzData(),
    "5" => cli => cli.StartCollect5GHzData(),
    "6" => cli => cli.StartCollect6GHzData(),
    "dual" => cli => cli.StartCollectDualBandData(),
    _ => null,
};
if (startCollecting == null) {
    Console.Error.WriteLine("usage: dotnet run --project example -- 2.4|5|6|dual");
    return 1;
}
using ManualResetEventSlim connected = new ManualResetEventSlim();
using CountdownEvent sweepsLeft = new CountdownEvent(3);
using WiPryClarityCli analyser = new WiPryClarityCli();
analyser.WiPryDidConnectedCallbackHandlerOut += () => connected.Set();
// Sweeps can keep arriving after the third, and signalling a CountdownEvent that is already at
// zero throws, so the IsSet check and Signal run together under the lock.
analyser.WiPryDataReceivedCallbackHandlerOut += (data, band) => {
    lock (sweepsLeft) {
        if (!sweepsLeft.IsSet) {
            Console.WriteLine($"{band}: {data.Count} readings, strongest {data.Max():F1} dBm");
            sweepsLeft.Signal();
        }
    }
};
// Both handlers are attached before communication starts, so a connect event raised during the
// call is caught; a failed start skips the ten-second wait.
if (!analyser.DidStartCommunication() || !connected.Wait(TimeSpan.FromSeconds(10))) {
    Console.Error.WriteLine("no analyser connected");
    return 1;
}
startCollecting(analyser);
sweepsLeft.Wait();
Console.WriteLine($"StopDataCollection: {analyser.StopDataCollection()}");
Console.WriteLine($"EndCommunication: {analyser.EndCommunication()}");
return 0;
