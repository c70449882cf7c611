/*
 * Activation error types, each a subclass of TurboActivateException with a fixed message. Callers
 * can catch one specific condition, or catch the base type to handle any of them.
 */
using System;
namespace wyDay.TurboActivate
{
    public class PkeyRevokedException : TurboActivateException
    {
        public PkeyRevokedException()
            : base("The product key has been revoked.")
        { }
    }

    public class NotActivatedException : TurboActivateException
    {
        public NotActivatedException()
            : base("The product needs to be activated.")
        { }
    }

    public class TrialExtUsedException : TurboActivateException
    {
        public TrialExtUsedException()
            : base("The trial extension has already been used.")
        { }
    }

    public class TrialExtExpiredException : TurboActivateException
    {
        public TrialExtExpiredException()
            : base("The trial extension has expired.")
        { }
    }

    public class AccountCanceledException : TurboActivateException
    {
        public AccountCanceledException()
            : base("Can't activate because the LimeLM account is cancelled.")
        { }
    }

    /// <summary>
    /// Base of all five types above; it only passes the message on to Exception.
    /// </summary>
    public class TurboActivateException : Exception
    {
        public TurboActivateException(string message) : base(message) { }
    }
}
