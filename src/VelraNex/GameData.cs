namespace VelraNex
{
    /// <summary>
    /// 게임 설치 정보, path는 레지스트리에 값이 있을 때까지 null
    /// </summary>
    public class GameData
    {
        public string path;
        public string file;
        public string curVersion;
        public string lastVersion;
    }
}
