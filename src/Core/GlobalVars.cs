/*
 * A configuration object for the core that exposes one AppDirectory, created in the constructor.
 */
using UTBase;
using RALLAREN.Core.Domain.Common;

namespace RALLAREN.Core.Core
{
    public class GlobalVars : AppConfigObject, IGlobalVars
    {
        public AppDirectory AppDirs { get; private set; }

        public GlobalVars()
        {
            AppDirs = new AppDirectory();
        }
    }
}
