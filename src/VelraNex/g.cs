/*
 * Holds process names, the version file's name with a leading backslash for appending to a folder,
 * that file's key, and the patch API base address.
 */
namespace VelraNex
{
    /// <summary>
    /// 전역 상수
    /// </summary>
    public static class g
    {
        public const string PROCESS_NAME = "VelraNex";
        public const string GAME_PROCESS_NAME = "SyraVo";
        public const string VERSION_PATH = "\\version.ini";
        public const string VERSION_TEXT = "VERSION";
        public const string PATCHAPI_URL = "http://localhost:5080";
    }
}
