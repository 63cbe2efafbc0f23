/*
 * WCF service implementation that hands the base-path request to MainMod.
 */
using VerbaPadWinSrv;

namespace VerbaPadService
{
    public class VerbaPadSrv : IVerbaPadService
    {
        public string GetServerBasePath()
        {
            return MainMod.GetServerBasePath();
        }
    }
}
