/*
 * Message body model holding only an optional, nullable due date.
 */
using System;

namespace ObvaVan.Models
{
    public class IOTMensagem
    {
        public DateTime? DtVencimento { get; set; }
    }
}
