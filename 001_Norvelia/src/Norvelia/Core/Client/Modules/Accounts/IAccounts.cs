/*
 * Contract for one authentication method's account module. Each call reports through its handler
 * rather than a return value; Type says which method the module serves.
 */
using System;
using Norvelia.Core.Shared.Models;
using Norvelia.Core.Shared.Models.Client;
using static Norvelia.Accounts;
using static Norvelia.Manager;

namespace Norvelia.Core.Client.Modules.Accounts
{
    /// <summary>
    /// An account module: one authentication method's create, login, bind, unbind and logout.
    /// </summary>
    public interface IAccounts
    {
        AuthenticationMethods Type { get; }

        void Create(CreateUserModel info, Action<AuthenticationResponseModel> responseHandler);

        void Login(AuthenticationModel info, Action<AuthenticationResponseModel> responseHandler);

        void Bind(AuthenticationModel info, Action<AuthenticationResponseModel> responseHandler);

        void Unbind(AuthenticationModel info, Action<AuthenticationResponseModel> responseHandler);

        /// <summary>
        /// Logout answers with a bare ResponseTypes, since signing out yields no session to
        /// describe.
        /// </summary>
        void Logout(Action<ResponseTypes> responseHandler);
    }
}
