/*
 * Response types that add an automatic-login-refused flag for initialization and a list of loaded
 * achievement records.
 */
using ZALVETIA.Essentials;
using System.Collections.Generic;

namespace ZALVETIA.GamersNetwork
{
    public class Response_Initialize : Response
    {
        public bool AutomaticLoginRefused { get; set; }
    }

    public class Response_Achievements : Response
    {
        public List<AchievementRemoteData> Data { get; set; }
    }
}
