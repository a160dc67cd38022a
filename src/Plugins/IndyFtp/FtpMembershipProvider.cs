/*
 * Checks FTP logins against one user name and password fixed at construction, and on a match
 * returns an authenticated principal whose name claim is the supplied user name.
 */
using System.Security.Claims;
using System.Threading.Tasks;
using FubarDev.FtpServer.AccountManagement;

namespace RALLAREN.Core.Plugins.IndyFtp
{
    /// <summary>
    /// 以配置的用户名和密码校验FTP登录
    /// </summary>
    internal class FtpMembershipProvider : IMembershipProvider
    {
        private readonly string _userName;
        private readonly string _password;

        public FtpMembershipProvider(string userName, string password)
        {
            _userName = userName;
            _password = password;
        }

        public Task<MemberValidationResult> ValidateUserAsync(string username, string password)
        {
            // Both fields are compared with ordinal, case-sensitive string equality, so "Admin"
            // does not match "admin"; a null configured value only matches a null input.
            if (username != _userName || password != _password)
            {
                return System.Threading.Tasks.Task.FromResult(new MemberValidationResult(MemberValidationStatus.InvalidLogin));
            }
            // A non-empty authentication type ("IndyFtp") is what makes the identity report
            // IsAuthenticated as true.
            var identity = new ClaimsIdentity(new[] { new Claim(ClaimsIdentity.DefaultNameClaimType, username) }, "IndyFtp");
            return System.Threading.Tasks.Task.FromResult(new MemberValidationResult(MemberValidationStatus.AuthenticatedUser, new ClaimsPrincipal(identity)));
        }
    }
}
