// Stand-in for the outside processing system (the "Enterprise" process service reached on the routes of
// EnterpriseRouteConstants): it takes process, reprocess, bulk, export and delete-by-group requests, hands
// out process ids and keeps what it was sent in memory, answering get-by-id/get-all from that. It processes
// nothing. Own code written from the callers; not the vendor's code.
// Start: dotnet run --project stubs/ProcessingServer -- --urls http://127.0.0.1:5080

Brateria.Stubs.ProcessingServer.ProcessingServerApp.Build(args).Run();
