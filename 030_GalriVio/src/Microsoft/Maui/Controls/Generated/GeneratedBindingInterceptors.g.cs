#pragma warning disable

using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Controls.Xaml.Diagnostics;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.Controls.Generated
{
	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.BindingSourceGen, Version=10.0.0.0, Culture=neutral, PublicKeyToken=null", "10.0.0.0")]
	internal static class GeneratedBindingInterceptors
	{

		static bool ShouldUseSetter(BindingMode mode, BindableProperty bindableProperty) => mode switch
		{
			BindingMode.TwoWay => true,
			BindingMode.OneWayToSource => true,
			BindingMode.Default => bindableProperty.DefaultBindingMode is BindingMode.TwoWay or BindingMode.OneWayToSource,
			_ => false
		};

		static bool ShouldUseSetter(BindingMode mode) => mode switch
		{
			BindingMode.TwoWay => true,
			BindingMode.OneWayToSource => true,
			BindingMode.Default => true,
			_ => false
		};
	}
}
#pragma warning restore
