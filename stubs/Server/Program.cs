// Stand-in for the game's servers: the configuration API, the event log API and the CDN.
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:PORT --content DIR --data DIR
StubServer.Servers.Create(args).Run();
