/*
 * Wraps the authentication endpoints that are called without a session: logging in, listing
 * enabled SSO providers, requesting a password reset, checking an invitation token, and setting a
 * password from an invitation or reset token. Every request is built with WithoutAutoLogin and
 * WithoutBearerToken. Token-based calls send the given token as the Authorization header instead.
 */
using System;
using System.Threading.Tasks;
using Mosaik.Helpers;
using Mosaik.Schema;
using static H5.Core.dom;
using System.Linq;

namespace Mosaik.API
{
    public static class Login
    {
        [H5.ObjectLiteral]
        public sealed class LoginData
        {
            public string Username { get; set; }

            public string Password { get; set; }
        }

        /// <summary>
        /// Resolves to the raw response text of the login post.
        /// </summary>
        public static Task<string> DoLogin(LoginData user)
        => REQ.New("login", "create")
        // we can't send C# objects to snake case web api - see https://github.com/H5/H5-Compiler-Issues/issues/365
        .WithObjectLiteralBody(user)
        .WithoutAutoLogin()
        .WithoutBearerToken()
        .PostAsync();

        public static async Task<EnabledSsoProviders> GetEnabledSsoProviders()
        {
            return await REQ
            .New("login", "list-sso-providers")
            .WithoutBearerToken()
            .WithoutAutoLogin()
            .GetAsync<EnabledSsoProviders>();
        }

        /// <summary>
        /// appUrl is the current page address cut at the first '#'. For example, a location ending
        /// in /app#/login is sent as ending in /app, and an address without '#' is sent whole.
        /// </summary>
        public static Task RequestPasswordReset(string userNameOrEmail)
        => REQ.New("login", "password", "reset")
        .WithParameter("userNameOrEmail", userNameOrEmail)
        .WithParameter("appUrl", window.location.href.Split('#').First())
        .WithoutAutoLogin()
        .WithoutBearerToken()
        .PostAsync();

        /// <summary>
        /// Resolves to the raw response text; the token is sent unchanged as the Authorization
        /// header.
        /// </summary>
        public static Task<string> CheckInvitationToken(string token)
            => REQ.New("login", "check-invitation")
                .WithHeader("Authorization", token)
                .WithoutAutoLogin()
                .WithoutBearerToken()
                .PostAsync();

        [H5.ObjectLiteral]
        public sealed class ChangePassword
        {
            public string NewPassword { get; set; }
        }

        /// <summary>
        /// The new password travels in a ChangePassword object-literal body; ResetPassword below
        /// differs only in its route.
        /// </summary>
        public static Task<string> AcceptInvitationAndSetPassword(string token, string password)
    => REQ.New("login", "accept-invitation")
    .WithHeader("Authorization", token)
    .WithObjectLiteralBody(new ChangePassword { NewPassword = password })
    .WithoutAutoLogin()
    .WithoutBearerToken()
    .PostAsync();

        public static Task<string> ResetPassword(string token, string password)
    => REQ.New("login", "reset-password")
    .WithHeader("Authorization", token)
    .WithObjectLiteralBody(new ChangePassword { NewPassword = password })
    .WithoutAutoLogin()
    .WithoutBearerToken()
    .PostAsync();
    }
}
