/*
 * Data contract for the server's JSON reply. Utils.UploadFile deserializes into it and treats isok
 * false as a failure, reporting Msg.
 */
using System;
using System.Runtime.Serialization;

namespace BugReport
{
    [Serializable, DataContract(Namespace = "http://api.example")]
    public class UploadResponse
    {
        [DataMember(Order = 0)]
        public bool isok { get; set; }
        [DataMember(Order = 1)]
        public string Msg { get; set; }
        [DataMember(Order = 2)]
        public string code { get; set; }
        [DataMember(Order = 3)]
        public string dataObj { get; set; }
    }
}
