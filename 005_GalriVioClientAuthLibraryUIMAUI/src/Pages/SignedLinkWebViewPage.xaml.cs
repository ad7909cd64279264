/*
 * Keeps the older page type usable by deriving from InAppWebViewPage and passing the URL and title
 * straight to its constructor. It adds no behaviour of its own, and the title defaults to
 * "GalriVio".
 */
using System;
using GalriVio.Client.AppInformationLibrary.Interfaces;
using GalriVio.Client.AuthLibrary.Interfaces;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Pages;

/// <summary>
/// Generic signed-link in-app web view page — Deprecated. Use
/// <see cref="InAppWebViewPage"/>; this class is kept as a backward-compatible
/// alias for older callers.
/// </summary>
[Obsolete("InAppWebViewPage kullanin (#1151).")]
public class SignedLinkWebViewPage : InAppWebViewPage
{
    public SignedLinkWebViewPage(string url, string title = "GalriVio")
        : base(url, title) { }
}
