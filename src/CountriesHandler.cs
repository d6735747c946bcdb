using System.Threading.Tasks;
using RestSharp;

namespace NorsaVo {
    public static partial class NorsaVoHandler {
        /// <summary>
        /// Handles everything countries related
        /// </summary>
        /// <remarks>
        /// Using async is adviced to not freeze the whole app
        /// </remarks>
        public class CountriesHandler {
            public const string CountriesResource = "/countries";

            /// <summary>
            /// (NOT RECOMMENDED) Gets all the countries and outputs it in a RestResponse
            /// </summary>
            /// <returns>The countries</returns>
            public IRestResponse GetCountries() => Get(CountriesResource);
            
            /// <summary>
            /// Gets all the countries and outputs it in a RestResponse
            /// </summary>
            /// <returns>The countries</returns>
            public Task<IRestResponse> GetCountriesAsync() => GetAsync(CountriesResource);
            
            /// <summary>
            /// Gets all the countries and deserializes its contents to the specified type
            /// </summary>
            /// <typeparam name="TResponse">Deserialize the response as this type</typeparam>
            public Task<TResponse> GetCountriesAsync<TResponse>() where TResponse : new() => GetAsync<TResponse>(CountriesResource);
        }
    }
}
