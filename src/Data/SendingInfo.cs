/*
 * Carries the SaveERP request body as four serialized string members. The service decodes Info as
 * the Base64 identifier and Info2 as the Base64 telephone number. Info3 and Info4 are serialized
 * but the service does not read them.
 */
using System.Runtime.Serialization;
using System.Web;
using System.Data.SqlClient;

namespace LORBEREN.PharmacyReservation.Data
{
    [DataContract]
    public class SendingInfo
    {
        string _Info;
        [DataMember]
        public string Info
        {
            get { return _Info; }
            set { _Info = value; }
        }

        string _Info2;
        [DataMember]
        public string Info2
        {
            get { return _Info2; }
            set { _Info2 = value; }
        }

        string _Info3;
        [DataMember]
        public string Info3
        {
            get { return _Info3; }
            set { _Info3 = value; }
        }

        string _Info4;
        [DataMember]
        public string Info4
        {
            get { return _Info4; }
            set { _Info4 = value; }
        }
    }
}
