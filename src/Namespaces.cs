// Namespaces that the using lines of src/ name and that hold no class that src/ calls.
namespace BelvaTro.BusinessObjects.Util
{
}

namespace BelvaTro.Common.Utilities
{
}
