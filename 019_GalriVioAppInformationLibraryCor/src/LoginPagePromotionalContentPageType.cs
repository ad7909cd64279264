/*
 * Login-flow pages that a promotional item can target, each with a fixed number.
 */
namespace GalriVio.AppInformationLibrary.Core.Models;

public enum LoginPagePromotionalContentPageType
{
    Login = 0,
    StartTrial = 1,
    ForgotPassword = 2
}
