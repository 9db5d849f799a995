/*
 * Defines the option sets used by the sign-on code: the chosen action, the form context, the
 * authentication type and the failure kind.
 */
namespace MilleSSO
{


    public enum SelectedAction
    {
        Login,
        ChangePassword,
        ResetPassword,
        Signup,
        HelpDesk,
        ActivationCodes,
        Abort
    }

    public enum FormContext
    {
        NewCredentials,
        ResetPassword
    }

    public enum AuthType
    {
        Local,
        Cloud
    }


    public enum FailType
    {
        NoError = 0,
        ServerUnreachable = 1,
        UserNotFound = 2
    }
}
