// The GoPro stand-in's start (GoProStandIn.cs says what it stands in for). Settings, environment variables:
// STUB_GOPRO_PORT the loopback port (8089), STUB_GOPRO_FOLDER its folder: the pictures the camera sees, its card
// under DCIM (required). The program reaches it with GALRIVIO_GOPRO_ADDRESS=127.0.0.1:<port>.
using GoPro;

string port = Environment.GetEnvironmentVariable("STUB_GOPRO_PORT") is { Length: > 0 } p ? p : "8089";
string folder = Environment.GetEnvironmentVariable(GoProStandIn.FolderSetting) is { Length: > 0 } f ? f
    : throw new InvalidOperationException(GoProStandIn.FolderSetting + " must name the folder of pictures the camera sees.");
var app = GoProStandIn.Create($"http://127.0.0.1:{port}", folder);
Console.WriteLine($"GoPro stand-in at http://127.0.0.1:{port}/, pictures and card in {Path.GetFullPath(folder)}");
app.Run();
