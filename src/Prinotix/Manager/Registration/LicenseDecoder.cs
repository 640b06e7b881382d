using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Prinotix.Manager.Registration.LicenseDecoder
{
    /// <summary>
    /// Reads the registration server's JSON reply to an activation upload (RegistrationForm).
    /// </summary>
    public static class LicenseDecoder
    {
        public static LicenseResponse Decode(string reply)
        {
            var serializer = new DataContractJsonSerializer(typeof(LicenseResponse));
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(reply)))
            {
                return (LicenseResponse)serializer.ReadObject(stream);
            }
        }
    }

    /// <summary>
    /// The reply: the licence text when it was granted, else the reason and its message.
    /// </summary>
    [DataContract]
    public class LicenseResponse
    {
        [DataMember] public bool success;
        [DataMember] public LicenseData data;

        [DataContract]
        public class LicenseData
        {
            [DataMember] public string license;
            [DataMember] public string reason;
            [DataMember] public string reason_message;
        }
    }
}
