/*
 * Gives derived services a stored base address and joins it to a fixed api/ segment to build
 * request URLs.
 */
using SelveVik.Services.Helpers;
using SelveVik.Services.Models;
using Newtonsoft.Json;

namespace SelveVik.Services.Services
{
    public abstract class BaseService
    {
        private const string Prefix = "api/";
        protected string _apiUrl;
        protected BaseService(string apiUrl)
        {
            _apiUrl = apiUrl;
        }
        protected string GetApiRequestUrl(string apiMethod)
        {
            return _apiUrl + Prefix + apiMethod;
        }
    }
}
