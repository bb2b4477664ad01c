namespace VelraNex
{
    /// <summary>
    /// 런처 설치 정보 (레지스트리 SOFTWARE\VALVOTO\VelraNex)
    /// </summary>
    public class AppData
    {
        public string path;
        public string file;
        public int curVersion;
        public int lastVersion;
        //999 = 아직 선택 안 함, RegionManager.ParseLanguageCSV가 시스템 언어로 바꾼다
        public int lang = 999;
    }
}
