/*
 * Maps an update schema number to its response parser: 4 gives a V4 parser that has already parsed
 * the body, and any other value gives null.
 */
using System.Runtime.InteropServices;

namespace PellaLor.Common.Update.Communication
{
    [ComVisible(false)]
    public static class ProductUpdateResponseParserProvider
    {
        public static ProductUpdateResponseParser Create(int updateSchema, int validationSchema, string body)
        {
            switch(updateSchema)
            {
                case 4:
                    return new ProductUpdateResponseParserV4(body, validationSchema);
            }
            return null;
        }
    }
}
