/*
 * Exception type whose single constructor passes its message string unchanged to the base
 * Exception.
 */
using System;

namespace LorroRo
{
    public class ErrorCfdiException : Exception
    {
        public ErrorCfdiException(string mensaje)
            : base(mensaje)
        {

        
        }
    }
}
