// Stand-in for the Calrezo commerce API, which can't be had here. A small in-memory ASP.NET Core
// minimal API that answers from what it was sent and what it stores; it is not the real service.
// Start: dotnet run --project stubs/CalrezoServer -- --urls http://127.0.0.1:5080
CalrezoServer.StandIn.Build(args).Run();
