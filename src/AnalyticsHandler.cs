/*
 * Builds analytics event bodies and posts them to the analytics endpoint through the shared
 * PostAsync wrapper. Each body copies the topic and project id from the handler's static state
 * when it is constructed. SetEventData then fills a message with the user, session, platform and
 * account reference kept there, so Init must have run first. The account reference is only set
 * once ValidateTokenAsync has found an active token. The generic overload wraps the payload in a
 * one-item array whose JSON key is the payload's type name.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;

namespace NorsaVo {
    public static partial class NorsaVoHandler {
        /// <summary>
        /// Handles analytics events
        /// </summary>
        public class AnalyticsHandler {
            public const string AnalyticsResource = "/analytics";
            
            /// <summary>
            /// Sends an analytics event
            /// </summary>
            /// <param name="eventType">An event type as seen in the docs</param>
            /// <param name="eventData">Additional data sent with the event.
            /// Leave blank if not needed, or don't specify the parameter.</param>
            /// <typeparam name="T">The data type, to form an array containing it.</typeparam>
            public Task<IRestResponse> SendEventAsync<T>(string eventType, T eventData) {
                // The body is built before PostAsync checks initialization, so a call before Init
                // still throws InvalidOperationException, just after the body has been filled with
                // empty strings and a null account reference.
                var body = new SendEventBody().SetEventData(eventType, eventData);

                return PostAsync(AnalyticsResource, body);
            }
            
            /// <summary>
            /// Without a payload the message is the base MessageData, so its JSON has no EVENT_DATA
            /// key at all.
            /// </summary>
            public Task<IRestResponse> SendEventAsync(string eventType) {
                var body = new SendEventBody().SetEventData(eventType);

                return PostAsync(AnalyticsResource, body);
            }
            
            public class SendEventBody {
                public SendEventBody() {
                    // Copied once per body, so a body built before Init keeps empty values even if
                    // it were sent later.
                    topic = _topic;
                    projectId = _projectId;
                }
    
                public string topic;
                public string projectId;
                public MessageData messageData;

                public SendEventBody SetEventData<T>(string eventType, T data) {
                    // The field is typed as the base class, but Newtonsoft writes the runtime
                    // MessageData<T>, so EVENT_DATA is emitted. The timestamp is UTC shifted by
                    // one hour, the same shift Init uses for the session id.
                    messageData = new MessageData<T>() {
                        USER_ID = _userId,
                        SESSION_ID = _sessionId,
                        EVENT_DATETIME = DateTime.UtcNow.AddHours(1),
                        PLATFORM = _platform,
                        EVENT_TYPE = eventType,
                        DORVOLIA_USER_ID = _dorvoliaUserId,
                        EVENT_DATA = new [] { data }
                    };
                    
                    return this;
                }
                
                public SendEventBody SetEventData(string eventType) {
                    messageData = new MessageData() {
                        USER_ID = _userId,
                        SESSION_ID = _sessionId,
                        EVENT_DATETIME = DateTime.UtcNow.AddHours(1),
                        PLATFORM = _platform,
                        EVENT_TYPE = eventType,
                        DORVOLIA_USER_ID = _dorvoliaUserId,
                    };
                    
                    return this;
                }
                
                /// <summary>
                /// ItemNullValueHandling on the class makes null members like DORVOLIA_USER_ID skip
                /// serialization.
                /// </summary>
                [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
                public class MessageData {
                    public string USER_ID;
                    public string SESSION_ID;
                    public DateTime EVENT_DATETIME;
                    public string PLATFORM;
                    public string EVENT_TYPE;
                    public string DORVOLIA_USER_ID;
                }
                
                public class MessageData<T> : MessageData {
                    [JsonPropertyTypeAsName]
                    public T[] EVENT_DATA;
                }
            }
        }
    }
}
