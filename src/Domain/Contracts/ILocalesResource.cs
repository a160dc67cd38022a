/*
 * Lookup contract for localized resources in a try-pattern: each method returns a bool and hands
 * its result back through an out parameter. The overloads come in pairs that differ only by
 * whether a componentId is passed.
 */
using System.Collections.Generic;

namespace RALLAREN.Core.Domain.Contracts
{
    public interface ILocalesResource
    {
        bool GetString(string resKey, out string value);

        bool GetObject(string resKey, out byte[] bytes);

        bool GetStringList(string componentId, out Dictionary<string, string> resxHash);

        bool GetObjectList(string componentId, out Dictionary<string, byte[]> resxHash);

        bool GetStringList(out Dictionary<string, string> resxHash);

        bool GetObjectList(out Dictionary<string, byte[]> resxHash);
    }
}
