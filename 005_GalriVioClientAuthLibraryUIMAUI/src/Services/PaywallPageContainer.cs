/*
 * Stores the paywall page type given at construction and returns it on request.
 */
namespace GalriVio.Client.AuthLibrary.UI.MAUI.Services
{
    public class PaywallPageContainer(System.Type paywall) : GalriVio.Client.AuthLibrary.UI.MAUI.Interfaces.IPaywallPageContainer
    {
        /// <summary>
        /// Reassigning this changes later GetPaywallPageType results.
        /// </summary>
        public System.Type PaywallView { get; set; } = paywall;

        public System.Type GetPaywallPageType()
        {
            return PaywallView;
        }
    }
}
