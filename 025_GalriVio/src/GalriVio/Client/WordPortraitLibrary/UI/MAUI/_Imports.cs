/*
 * These global usings make the listed System, Blazor component, JS interop, dependency injection
 * and MAUI namespaces, plus this library's own UI namespaces, available in every file of the
 * project. The _Imports class only holds an empty Execute method.
 */
global using System;
global using System.Collections.Generic;
global using System.Linq;
global using System.Threading.Tasks;
global using Microsoft.AspNetCore.Components;
global using Microsoft.AspNetCore.Components.Forms;
global using Microsoft.AspNetCore.Components.Routing;
global using Microsoft.AspNetCore.Components.Web;
global using Microsoft.AspNetCore.Components.Web.Virtualization;
global using Microsoft.Extensions.DependencyInjection;
global using Microsoft.JSInterop;
global using Microsoft.Maui.ApplicationModel;
global using Microsoft.Maui.Controls;
global using Microsoft.Maui.Graphics;
global using GalriVio.Client.WordPortraitLibrary.UI.MAUI;
global using GalriVio.Client.WordPortraitLibrary.UI.MAUI.Services;

namespace GalriVio.Client.WordPortraitLibrary.UI.MAUI;

public class _Imports
{
	protected void Execute()
	{
	}
}
