/*
 * BaseException for rejected input, with default text "Invalid input" and code 422.
 */
using System;
using System.Net;

namespace MidgarDL.Api.ErrorHandler.Exceptions
{
    public class ValidationException : BaseException
    {
        public ValidationException(string errorMessage = null)
        {
            Exception = new Exception(errorMessage ?? "Invalid input");
            Code = HttpStatusCode.UnprocessableEntity;
        }
    }
}
