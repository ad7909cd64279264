// Part of the API stand-in (ApiStandIn.cs): the pages of the product's web site that the API hands out
// links to (paywall, browser sign-in, checkout, guest and operator pages). The stand-in serves one
// plain page for each, saying what it stands in for; nothing can be bought or signed into on them.
using System.Net;

namespace ApiServer;

internal static class Pages
{
    public static string For(string what)
    {
        string first = what.Split('/')[0];
        string text = first switch
        {
            "paywall" => "Plans and credits are sold on the product's web site, which is not on this machine: no plan can be had here.",
            "sign-in" => "The browser sign-in is not available on this machine: sign in with an e-mail code.",
            "checkout" => "No payment processor is on this machine: this checkout stays awaiting payment.",
            "stripe-connect" => "Stripe Connect is not available on this machine.",
            _ => "This page of the product's web site is not on this machine.",
        };
        return $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>API stand-in</title></head>"
            + $"<body><h1>API stand-in</h1><p>{WebUtility.HtmlEncode(text)}</p><p><code>{WebUtility.HtmlEncode(what)}</code></p></body></html>";
    }
}
