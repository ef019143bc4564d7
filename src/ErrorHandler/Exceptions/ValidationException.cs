using System;
using System.Net;

namespace MidgarDL.Api.ErrorHandler.Exceptions
{
    public class ValidationException : BaseException
    {
        public ValidationException(string errorMessage = null)
        {
            string message = errorMessage ?? "Invalid input";
            Exception = new Exception(message);
            Code = HttpStatusCode.UnprocessableEntity;
        }
    }
}
