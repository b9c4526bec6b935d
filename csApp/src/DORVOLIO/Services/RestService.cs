/*
 * Fetches a URI with GET and parses the JSON body as HomeService. It returns null when the status
 * is not a success or when any exception occurs, since the catch swallows it.
 */
using DORVOLIO.Models;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace DORVOLIO.Services
{
    public class RestService
    {
        /// <summary>
        /// One client, made in the constructor, is reused for every request this instance makes.
        /// </summary>
        HttpClient _client;

        public RestService()
        {
            _client = new HttpClient();
        }

        public async Task<HomeService> GetHomeServiceAsync(string uri)
        {
            HomeService HomeService = null;
            try
            {
                HttpResponseMessage response = await _client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    string content = await response.Content.ReadAsStringAsync();
                    HomeService = JsonConvert.DeserializeObject<HomeService>(content);
                }
            }
            catch (Exception)
            {
            }

            return HomeService;
        }
    }
}
