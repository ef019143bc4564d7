/*
 * Row kept in the MessageHistories set, holding one message and its response for a chat ID.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MidgarDL.Api.Models
{
    public class MessageHistory
    {
        public long Id { get; set; }

        public long ChatId { get; set; }

        /// <summary>
        /// Both texts are limited to 1000 characters.
        /// </summary>
        [StringLength(1000)]
        public string Message { get; set; }

        [StringLength(1000)]
        public string Response { get; set; }

        public bool AppliedCredit { get; set; }

        public DateTime Timestamp { get; set; }
    }
}
