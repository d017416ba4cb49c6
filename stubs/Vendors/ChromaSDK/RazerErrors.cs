// Stand-in for the Razer Chroma SDK's Unity plugin (namespace ChromaSDK): the result codes the SDK returns.
namespace ChromaSDK
{
    public static class RazerErrors
    {
        public const int RZRESULT_SUCCESS = 0;
        public const int RZRESULT_DLL_NOT_FOUND = 6023;
        public const int RZRESULT_DLL_INVALID_SIGNATURE = 6033;

        public static string GetResultString(int result)
        {
            switch (result)
            {
                case RZRESULT_SUCCESS: return "RZRESULT_SUCCESS";
                case RZRESULT_DLL_NOT_FOUND: return "RZRESULT_DLL_NOT_FOUND";
                case RZRESULT_DLL_INVALID_SIGNATURE: return "RZRESULT_DLL_INVALID_SIGNATURE";
                default: return "RZRESULT " + result;
            }
        }
    }
}
