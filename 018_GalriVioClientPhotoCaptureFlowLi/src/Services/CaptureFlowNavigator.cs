using GalriVio.Client.InAppLibrary.Interfaces;
using GalriVio.Client.PaymentLibrary.Models;
using GalriVio.Client.PhotoCaptureFlowLibrary.Interfaces;
using GalriVio.Client.PhotoCaptureFlowLibrary.Models;
using GalriVio.Client.SessionManagementLibrary.Services;
using GalriVio.Client.TemplateManagementLibrary.Models;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace GalriVio.Client.PhotoCaptureFlowLibrary.UI.MAUI.Services;

/// <summary>
/// Capture akisinin "durum makinesi + sayfa gezgini".
///   "Hangi faz = hangi route" -> bir tabloda, her yerde ayni.
///   "Evaluate: hangi faz lazim" -> tabloda hazir olanin ilkine zipla.
/// Sayfalar sadece "bitti" der; orkestrasyon burada.
/// </summary>
public sealed class CaptureFlowNavigator : ICaptureFlowNavigator, ISharingNavigator, INotifyPropertyChanged
{
	private readonly IReadOnlyList<CaptureFlowStepInfo> _steps;
	private readonly Dictionary<string, CaptureFlowStepInfo> _byId;
	private readonly ICaptureFlowPolicy _policy;
	private readonly IServiceProvider _services;

	public event EventHandler<string>? RouteChanged;
	public event PropertyChangedEventHandler? PropertyChanged;

	public CaptureFlowNavigator(
		IEnumerable<CaptureFlowStepInfo> steps,
		IEnumerable<PaymentFlowStep> paymentSteps,
		IEnumerable<TemplateFlowStep> templateSteps,
		ICaptureFlowPolicy policy,
		IServiceProvider services)
	{
		_policy = policy;
		_services = services;
		// Each Id keeps only its last occurrence, and that copy is then filtered on Enabled, so a
		// later disabled duplicate removes the step entirely. OrderBy is stable, so steps with
		// equal Order keep their merged order.
		_steps = BuildSteps(CaptureFlowStepSources.Merge(steps, paymentSteps, templateSteps));
		// Ids are unique after grouping, so ToDictionary cannot hit a duplicate key here.
		_byId = _steps.ToDictionary(s => s.Id, StringComparer.Ordinal);
		// Set through the field, so no events fire at construction. CurrentStep stays null if the
		// home route is not a step Id.
		_currentRoute = _policy.GetHomeRoute();
		DumpRegistry();
	}

	private void DumpRegistry()
	{
		foreach (CaptureFlowStepInfo s in _steps)
		{
			bool needed = s.IsNeeded != null;
			string extra =
				(s.IsModal ? " modal" : "") +
				(s.RefreshOnReentry ? " refresh" : "");
		}
	}

	private static IReadOnlyList<CaptureFlowStepInfo> BuildSteps(IEnumerable<CaptureFlowStepInfo> steps)
	{
		IList<CaptureFlowStepInfo> list =
			steps as IList<CaptureFlowStepInfo> ?? steps.ToList();

		// Duplicate IDs: the last occurrence always wins.
		foreach (IGrouping<string, CaptureFlowStepInfo> duplicatedId
			in list.GroupBy(s => s.Id, StringComparer.Ordinal).Where(g => g.Count() > 1))
		{
			_ = duplicatedId.Last();
		}

		return list
			.GroupBy(s => s.Id, StringComparer.Ordinal)
			.Select(g => g.Last())
			.Where(s => s.Enabled)
			.OrderBy(s => s.Order)
			.ToList();
	}

	private string _currentRoute;
	public string CurrentRoute
	{
		get => _currentRoute;
		private set
		{
			// An identical route raises nothing here, which is why NavigateTo handles the
			// same-route case itself.
			if (_currentRoute == value) return;
			_currentRoute = value;
			OnPropertyChanged(nameof(CurrentRoute));
			OnPropertyChanged(nameof(CurrentStep));
			RouteChanged?.Invoke(this, value);
		}
	}

	public CaptureFlowStepInfo? CurrentStep =>
		_byId.TryGetValue(_currentRoute, out CaptureFlowStepInfo? s) ? s : null;

	private int _navEpoch;
	public int NavEpoch => _navEpoch;

	public bool CanNavigateTo(string route) => _byId.ContainsKey(route);

	public void NavigateTo(string route)
	{
		// The fallback route is used as given and is not checked against the table.
		if (!_byId.ContainsKey(route)) route = _policy.GetFallbackRoute();
		// Counted on every call, but a NavEpoch change is only announced in the same-route branch.
		_navEpoch++;

		if (_currentRoute == route)
		{
			// Ayni rota: NavEpoch ve RouteChanged ile sayfa yeniden bildirilir.
			OnPropertyChanged(nameof(NavEpoch));
			RouteChanged?.Invoke(this, route);
		}
		else
		{
			CurrentRoute = route;
		}
	}

	public void Evaluate()
	{
		if (_policy.ShouldSuppressEvaluation()) return;
		// Modal faz (lead/rating) ekranda aktifken baska bir faz onu ezmesin.
		if (CurrentStep?.IsModal == true) return;

		// Tabloda sira = ONCELIK: hazir olan ILK faza gidilir.
		// fail-safe: tek bir IsNeeded patlarsa o eleman atlanir.
		foreach (CaptureFlowStepInfo s in _steps)
		{
			// Steps without a predicate are never chosen here and are reached only through
			// NavigateTo.
			if (s.IsNeeded == null) continue;
			bool need;
			try { need = s.IsNeeded(); }
			catch (System.Exception) { continue; }
			// The first true step wins. With Orders 1, 2 and 3 where 2 and 3 are needed, step 2 is
			// chosen.
			if (need) { NavigateTo(s.Id); return; }
		}
		// Hicbir faz gerekli degilse guvenli ilk rotaya (karsilama) don.
		string fallback = _policy.GetFallbackRoute();
		NavigateTo(fallback);
	}

	// Diagnostics: her fazin IsNeeded sonucunu tek satirda ozetler.
	private string DescribeAllPredicates()
	{
		List<string> parts = new();
		foreach (CaptureFlowStepInfo s in _steps)
		{
			if (s.IsNeeded == null) continue;
			string v;
			try { v = s.IsNeeded() ? "1" : "0"; }
			catch (System.Exception ex) { v = "HATA:" + ex.GetType().Name; }
			parts.Add(s.Id + "=" + v);
		}
		return "yuklemler{" + string.Join(", ", parts) + "}";
	}

	public void NavigateToHome()
	{
		NavigateTo(_policy.GetHomeRoute());
	}

	public void CancelSession()
	{
		// Does nothing when no SessionManagerService is registered.
		if (_services.GetService(typeof(SessionManagerService)) is SessionManagerService session)
			session.ClearSession(true, false);
	}

	private void OnPropertyChanged([CallerMemberName] string? name = null) =>
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

}
