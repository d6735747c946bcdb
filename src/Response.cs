/*
 * Wraps each typed reply in a success flag and a data payload. ToString renders it with
 * RestSharp's JsonSerializer rather than CustomSerializer, and the subclasses fix the payload
 * type.
 */
using RestSharp.Serialization.Json;

namespace NorsaVo {
    public static partial class NorsaVoHandler {
        public class Response<T> {
            public bool success { get; set; }
            public T data { get; set; }

            public override string ToString() {
                return new JsonSerializer().Serialize(this);
            }
        }

        public class BoolResponse : Response<bool> { }

        public class StringResponse : Response<string> { }
        
        public class EmptyResponse : Response<object> { }
    }
}
