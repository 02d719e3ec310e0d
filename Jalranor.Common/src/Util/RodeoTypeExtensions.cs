/*
 * Reports whether a nullable rodeo type is NFR or NFSR; null and any other value give false.
 */
using Jalranor.Common.Enum;

namespace Jalranor.Common.Util
{
    public static class RodeoTypeExtensions
    {

        public static bool IsWorldStandingsFinals(this RodeoTypeIds? rodeoType)
        {
            return rodeoType == RodeoTypeIds.NFR ||
                rodeoType == RodeoTypeIds.NFSR ? true : false;
        }
    }
}
