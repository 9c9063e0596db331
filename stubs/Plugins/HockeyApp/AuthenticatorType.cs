// Stand-in for the HockeyApp SDK's AuthenticatorType: how the app authenticates its users.
namespace HockeyApp
{
    public enum AuthenticatorType
    {
        Anonymous,
        HockeyAppEmail,
        HockeyAppUser,
        Validate
    }
}
