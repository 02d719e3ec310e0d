/*
 * Declares generic CRUD calls to the web API and GetUrl. Each CRUD call takes its arguments as a
 * params object array and returns a WebApiServiceResponse, typed except for Delete.
 */
using System.Collections.Generic;
using Jalranor.SecretarySystem.Services.Common;

namespace Jalranor.SecretarySystem.Services.WebApi
{
    public interface IWebApiService
    {
        WebApiServiceResponse<List<T>> GetList<T>(params object[] parameters);

        WebApiServiceResponse<T> Get<T>(params object[] parameters);

        WebApiServiceResponse Delete<T>(params object[] parameters);

        WebApiServiceResponse<T> Put<T>(T model, params object[] parameters);

        WebApiServiceResponse<T> Post<T>(T model, params object[] parameters);

        string GetUrl<T>();
    }
}
