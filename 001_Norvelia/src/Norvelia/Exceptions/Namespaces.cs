// Namespaces that the account modules import and use nothing from.
namespace Norvelia.Exceptions
{
}

namespace Stores
{
}
