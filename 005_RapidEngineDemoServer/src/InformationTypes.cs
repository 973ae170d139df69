namespace RapidEngineDemo.Server
{
    /// <summary>수신할 데이터를 구분한다.</summary>
    public static class InformationTypes
    {
        /// <summary>채팅으로 판단할 때, 이용할 구분자</summary>
        public const int Chat = 100;
        /// <summary>클라이언트가 서버를 호출할 때, 이용할 구분자</summary>
        public const int ClientCallServer = 110;
        /// <summary>클라이언트가 클라이언트를 호출할 때, 이용할 구분자</summary>
        public const int ClientCallClient = 120;
        /// <summary>서버가 클라이언트를 호출할 때, 이용할 구분자.</summary>
        public const int ServerCallClient = 130;
    }
}
