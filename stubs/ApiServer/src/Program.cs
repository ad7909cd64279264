// The API stand-in's start (ApiStandIn.cs says what it stands in for). Settings, environment variables:
// STUB_API_PORT the loopback port (5080), STUB_API_DATA its data folder (galrivio-api-stand-in in the
// temporary folder), STUB_API_MIN_VERSION the minimum supported version app/getappinfo answers (none).
using ApiServer;

string port = Environment.GetEnvironmentVariable("STUB_API_PORT") is { Length: > 0 } p ? p : "5080";
string data = Environment.GetEnvironmentVariable("STUB_API_DATA") is { Length: > 0 } d ? d : Path.Combine(Path.GetTempPath(), "galrivio-api-stand-in");
var app = ApiStandIn.Create($"http://127.0.0.1:{port}", data, Environment.GetEnvironmentVariable("STUB_API_MIN_VERSION"));
Console.WriteLine($"API stand-in at http://127.0.0.1:{port}/, data in {Path.GetFullPath(data)}");
app.Run();
