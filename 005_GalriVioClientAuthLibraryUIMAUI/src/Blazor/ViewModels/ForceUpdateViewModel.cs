using GalriVio.Client.AppInformationLibrary.Helpers;
using GalriVio.Client.AppInformationLibrary.Services;
using GalriVio.Client.AuthLibrary.Enums;
using GalriVio.Client.AuthLibrary.Interfaces;
using GalriVio.Client.FoundationLibrary.UI.MAUI.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using System;
using System.Threading.Tasks;

namespace GalriVio.Client.AuthLibrary.UI.MAUI.Blazor.ViewModels;

/// <summary>
/// Zorunlu güncelleme ekranı: bu cihazdaki sürüm, sunucunun istediği en düşük sürüm ve
/// indirme sayfasını açan "Update Now" düğmesi.
/// </summary>
public class ForceUpdateViewModel
{
	private readonly AppUpdateService _appUpdate;
	private readonly ApplicationInformationService? _appInfo;
	private readonly IBrandingHelper? _branding;

	/// <summary>
	/// The registered AppUpdateService is used when there is one; otherwise the screen keeps its
	/// own, reading the same application information.
	/// </summary>
	public ForceUpdateViewModel(IServiceProvider services, IBrandingHelper? branding = null)
	{
		_appInfo = services.GetService<ApplicationInformationService>();
		_appUpdate = services.GetService<AppUpdateService>() ?? new AppUpdateService(services);
		_branding = branding;
	}

	/// <summary>Giriş ekranıyla aynı marka logosu (yatay); marka yoksa uygulama ikonu.</summary>
	public string LogoSrc => _branding?.ResolveLogoSrc(LogoUsage.Login, LogoOrientation.Wide, null) ?? "img/app_icon_aking.png";

	/// <summary>Markaya özel buton arka planı; yoksa null (CSS varsayılanı).</summary>
	public string? BrandedButtonBg => _branding?.GetButtonBackgroundColor();

	/// <summary>Markaya özel buton yazı rengi; yoksa null (CSS varsayılanı).</summary>
	public string? BrandedButtonText => _branding?.GetButtonTextColor();

	/// <summary>Sunucunun istediği en düşük sürüm (x.y.z); bilinmiyorsa null.</summary>
	public string? MinimumSupportedVersion
	{
		get
		{
			string? min = _appInfo?.Current?.MinimumSupportedVersion;
			return string.IsNullOrWhiteSpace(min) ? null : AppVersionFormat.ToThreeOctets(min);
		}
	}

	/// <summary>Bu cihazdaki sürüm (x.y.z): uygulama kimliğinden, yoksa AppInfo'dan.</summary>
	public string? CurrentAppVersion
	{
		get
		{
			string? current = _appUpdate.CurrentVersion;
			if (!string.IsNullOrWhiteSpace(current))
				return current;
			try
			{
				return AppVersionFormat.ToThreeOctets(AppInfo.Current.VersionString);
			}
			catch
			{
				return null;
			}
		}
	}

	/// <summary>İndirme sayfası açılırken true; düğme bu sürede devre dışı.</summary>
	public bool IsOpening { get; private set; }

	/// <summary>Son açma denemesinin hatası; başarıda boş.</summary>
	public string? ErrorMessage { get; private set; }

	/// <summary>
	/// Opens the download page of the required version in the browser. A tap while an open is
	/// still pending does nothing.
	/// </summary>
	public async Task OpenUpdateAsync()
	{
		if (IsOpening)
			return;

		IsOpening = true;
		ErrorMessage = null;
		try
		{
			AppUpdateOpenResult result = await _appUpdate.OpenUpdateAsync();
			ErrorMessage = result switch
			{
				AppUpdateOpenResult.Opened or AppUpdateOpenResult.AlreadyOpening => null,
				AppUpdateOpenResult.NoDownloadLink => "No download link is available yet. Please try again later.",
				_ => "The download page could not be opened. Please try again."
			};
		}
		finally
		{
			IsOpening = false;
		}
	}
}
