using static Norvelia.Accounts;

namespace Norvelia.Core.Client.Modules.Accounts
{
	/// <summary>
	/// Configuration of account modules, must be loaded manually (if desired) recommended to do in "initialization" script
	/// </summary>
	public class AccountsSettings : ModuleSettings
	{

	}
}
