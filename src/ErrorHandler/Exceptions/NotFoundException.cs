/*
 * BaseException for missing records, with default text "Record not found" and code 404.
 */
using System;
using System.Net;

namespace MidgarDL.Api.ErrorHandler.Exceptions
{
    public class NotFoundException : BaseException
    {
        public NotFoundException(string errorMessage = null)
        {
            Exception = new Exception(errorMessage ?? "Record not found");
            Code = HttpStatusCode.NotFound;
        }
    }
}
