using System;

namespace Exceptions
{
    /// <summary>The logged-on user is not authenticated.</summary>
    public class AuthenticationException : Exception
    {
        public AuthenticationException(string message)
            : base(message)
        {
        }
    }

    /// <summary>The user could not be logged on.</summary>
    public class LoginException : Exception
    {
        public LoginException(string message)
            : base(message)
        {
        }
    }

    /// <summary>The user is not allowed to use NORRATRA.</summary>
    public class AuthorizationException : Exception
    {
        public AuthorizationException(string message)
            : base(message)
        {
        }
    }
}
