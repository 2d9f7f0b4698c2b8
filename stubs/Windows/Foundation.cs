// Stand-in for the Windows runtime's Windows.Foundation types that the program uses:
// a typed event handler and the ValueSet that app-service messages are made of.
using System.Collections.Generic;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.Foundation.Collections
{
    public sealed class ValueSet : Dictionary<string, object>
    {
    }
}
