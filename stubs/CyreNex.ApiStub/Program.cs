// Stand-in for the CyreNex API server, which this repository does not hold: the desktop client (003)
// and the mobile app (005) talk to it. In-memory data, camelCase JSON, French { "error": "…" } bodies.
// As a program: dotnet run --project stubs/CyreNex.ApiStub -- --urls http://127.0.0.1:5080
// In-process (tests): await ApiStubHost.StartAsync() starts it on http://127.0.0.1:0 and returns its address.
// The licence check of the login always refuses; billing answers unpaid unless a test sets it in C#.
using CyreNex.ApiStub;

var app = ApiStubHost.Build(args, new StubState());
app.Run();
