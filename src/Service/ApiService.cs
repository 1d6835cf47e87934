/*
 * Sends requests to a JSON web API through one HttpClient shared by all calls, and turns the
 * replies into typed objects with Newtonsoft.Json. The base address comes from the
 * BRARINEX_API_URL environment variable, or from a fallback when that is unset. GET returns the
 * deserialized body and logs and rethrows any failure. POST serializes the payload and
 * deserializes a success body, and it turns a 400 reply's message field into an exception.
 * Relative urls resolve against the base address, whose last segment is kept only when it ends in
 * a slash.
 */
using Brarinex.App.Cores;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace Brarinex.App.Service
{
    public static class ApiService
    {
        private static string BaseUrl;
        private static HttpClient client;

        static ApiService()
        {
            // An unset variable yields null and so the fallback. A set value must be an absolute
            // URI, or the Uri constructor throws when the class is first used.
            BaseUrl = Environment.GetEnvironmentVariable("BRARINEX_API_URL") ?? "https://api.example/WebApi/";
            client = new HttpClient
            {
                BaseAddress = new Uri(BaseUrl),
                Timeout = TimeSpan.FromSeconds(60),
            };
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        public static async Task<T> GetApiAsync<T>(string url)
        {
            string json = string.Empty;

            try
            {
                // GetStringAsync throws on any non-success status, so such replies reach the catch
                // below.
                json = await client.GetStringAsync(url);
            }
            catch (Exception ex)
            {
                // The error is logged and passed on, so the caller shows it instead of taking
                // empty data.
                Console.WriteLine(ex.Message);
                throw;
            }

            // A body that doesn't fit T throws here, outside the try, so it is not logged.
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Post: 序列化自訂EE
        /// </summary>
        public static async Task<T> PostApiAsyncObjectResponse<T>(string url, object data)
        {
            try
            {
                var stringContent = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
                var response = await client.PostAsync(url, stringContent);

                // Status codes other than success and 400 throw the app's API error message.
                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    var error = JsonConvert.DeserializeObject<BadRequestResponse>(result);
                    throw new Exception(error.message);
                }
                throw new Exception(Constants.ApiErrorMessage);
            }
            catch (Exception ex)
            {
                // Every exception from the block, including the two thrown above, is replaced by a
                // plain Exception with the same message, so callers get only the text.
                throw new Exception(ex.Message);
            }

            return default(T);
        }

        /// <summary>
        /// Shape of a 400 reply body, where only its message field is read.
        /// </summary>
        class BadRequestResponse
        {
            public string message { get; set; }
        }
    }
}
