using System;
using System.Net;

namespace MidgarDL.Api.ErrorHandler.Exceptions
{
    public class NotFoundException : BaseException
    {
        public NotFoundException(string errorMessage = null)
        {
            string message = errorMessage ?? "Record not found";
            Exception = new Exception(message);
            Code = HttpStatusCode.NotFound;
        }
    }
}
